/*
 * Describes a crafting recipe read from an XML element: a name, a quest flag, up to six
 * ingredients and a list of requirements. LoadXml builds the Requirements list that
 * CheckRequirements reads, and CheckRequirements evaluates each requirement in order.
 * GetCanCraftCount calls HasIngredients, which checks the player's shared inventory, with growing
 * multiples to count how many crafts the inventory covers.
 */
using System.Collections.Generic;
using System.Xml;

namespace ValvaVia {

	public class FCraft {

		//
		// PROPERTIES
		//

		public string Name {
			get; protected set;
		} = string.Empty;
		public List<FIngredient> Ingredients {
			get; protected set;
		} = new List<FIngredient>();
		public List<FRequirement<FContext>> Requirements {
			get; protected set;
		}

		public bool QuestItem {
			get; protected set;
		}

		public bool LoadXml( System.Xml.XmlElement root ) {

			// Grab attributes ...

			Name = root.GetAttrib( "Name", string.Empty );
			QuestItem = root.GetAttrib("QuestItem", QuestItem);


			// The name is checked before Requirements is created, so a failed load leaves it null
			// on a fresh instance, which CheckRequirements treats as passing.
			if(!Name.Valid()) {
				FCoreUtil.Error("Craft has an invalid Name");
				return false;
			}

			// Grab nodes ....

			Requirements = new List<FRequirement<FContext>>();

			XmlNodeList nodes = root.ChildNodes;
			for(int i = 0; i < nodes.Count; i++) {
				XmlNode childNode = nodes[i];

				if(XmlNodeType.Element != childNode.NodeType) {
					continue;
				}

				XmlElement curElement = childNode as XmlElement;
				if(curElement == null) {
					continue;
				}
				
				if (childNode.Name == "Ingredient") {
					
					// Ingredient elements past the sixth are logged and skipped without failing
					// the load.
					if (Ingredients.Count >= 6) {
						FCoreUtil.Error("Craft <" + Name + "> has an ingredient that is over the limit of 6 ingredients");
						continue;
					}

					var ingredient = new FIngredient ();
					// A bad ingredient fails the whole load, and the ingredients added before it
					// stay in the list.
					if (ingredient.LoadXml (curElement)) {
						Ingredients.Add (ingredient);
					} else {
						FCoreUtil.Error ("Ingredient <" + Name + ">  not set up correctly");
						return false;
					}
				}
				else if (childNode.Name == "Require") {
					// A Require element that the factory rejects, or whose LoadXml fails, is
					// dropped without an error and loading goes on.
					FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml(curElement);
					if (req != null) {
						req.Init ();
						if (req.LoadXml (curElement)) {
							Requirements.Add (req);
							continue;
						}
					}
				}
			}

			return true;
		}

		public bool CheckRequirements(FContext data) 
		{
			if (Requirements != null) {
				int numRequirements = Requirements.Count;
				for (int i = 0; i < numRequirements; ++i) 
				{
					if(Requirements[i].Evaluate(data) == false)
					{
						return false;
					}
				}
			}

			return true;
		}
		
		public bool HasIngredients(int multiple = 1)
		{
			FPlayerMeta playerMeta = FApp.PlayerMeta;
			if (playerMeta == null) 
			{
				return false;
			}

			FInventory currentSharedInventory = playerMeta.SharedInventory;
			if (currentSharedInventory == null) 
			{
				return false;
			}

			// check for needed inventory ...
			foreach (FIngredient ingredient in Ingredients) 
			{
				// Each count is scaled by the multiple: with Count 2 and multiple 3, at least 6 of
				// that tag are needed. An empty ingredient list always passes.
				if (currentSharedInventory.GetQuantity (ingredient.Tag) < ingredient.Count * multiple) 
				{
					return false;
				}
			}
			return true;
		}

		public int GetCanCraftCount ()
		{
			// 10 is the cap when no proto unit matches Name; otherwise the unit's MaxStackSize
			// caps the result.
			int maxCraftCount = 10;
			FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit (Name);
			if (protoUnit != null) 
			{
				maxCraftCount = protoUnit.MaxStackSize;
			}

			int simulatedMultiple = 0;

			// check for needed inventory ...
			for (int m = 0; m < maxCraftCount; ++m) {

				// Multiples 1, 2, 3 and so on are tried up to the cap. With one ingredient of
				// Count 2 and 5 held, multiples 1 and 2 pass and 3 needs 6, so 2 is returned. A
				// cap of zero or less skips the loop and is returned unchanged.
				if (HasIngredients (simulatedMultiple + 1) == false) 
				{
					return simulatedMultiple;
				}

				simulatedMultiple++;
			}
			return maxCraftCount;
		}
	}
}
