/*
 * Reads fast-forward data for a chapter from XML: an ID, quests to complete, characters to unlock,
 * loot tables to ensure, and effects. FProtoFastForwardData.LoadXml dispatches each child element
 * by name to a small loader and collects the results in its lists. The quest and loot loaders
 * always succeed, so only a negative ID or a failing UnlockCharacter loader stops the load.
 */
using System.Xml;
using System.Collections.Generic;

namespace ValvaVia {

	public class FProtoFastForwardQuestData {

		//
		// PROPERTIES
		//

		public string Name {
			get; protected set;
		} = string.Empty;

		public string QuestChain {
			get; protected set;
		} = string.Empty;

		public bool LoadXml( XmlElement root ) 
		{
			// Grab attributes ...
			this.Name = root.GetAttrib ("Name", string.Empty);
			// Neither attribute is checked, so an element without them still loads with empty
			// strings.
			this.QuestChain = root.GetAttrib ("QuestChain", string.Empty);
			return true;
		}
	}

	public class FProtoFastForwardLootData {

		//
		// PROPERTIES
		//

		public string LootTable {
			get; protected set;
		} = string.Empty;

		public bool LoadXml( XmlElement root ) 
		{
			// Grab attributes ...
			this.LootTable = root.GetAttrib ("LootTable", string.Empty);
			return true;
		}
	}

	public class FProtoFastForwardData  {

		//
		// PROPERTIES
		//

		public int ID {
			get; protected set;
		} = -1;
		public List<FProtoFastForwardQuestData> Quests {
			get; protected set;
		} = new List<FProtoFastForwardQuestData> ();
		public List<FProtoFastForwardCharacterData> Characters {
			get; protected set;
		} = new List<FProtoFastForwardCharacterData> ();
		public List<FProtoFastForwardLootData> Loot {
			get; protected set;
		} = new List<FProtoFastForwardLootData> ();
		public List<FEffect<FContext>> Effects {
			get; protected set;
		} = new List<FEffect<FContext>>();

		public bool LoadXml( XmlElement root )
		{
			// Grab attributes ...
			this.ID = root.GetAttrib ("ID", this.ID);

			// An ID below zero, including the initial -1, fails the load before any child is read.
			if (this.ID < 0) {
				FCoreUtil.Error("Fast Forward data has an invalid Chapter ID");
				return false;
			}
			
			// Grab nodes ....
			XmlNodeList nodes = root.ChildNodes;
			// The lists are never cleared here, so loading twice into the same instance appends to
			// them.
			for (int i = 0; i < nodes.Count; i++) {
				XmlNode childNode = nodes [i];

				if (XmlNodeType.Element != childNode.NodeType) {
					continue;
				}

				XmlElement curElement = childNode as XmlElement;
				if (curElement == null) {
					continue;
				}

				if (childNode.Name == "CompleteQuest")
				{
					FProtoFastForwardQuestData data = new FProtoFastForwardQuestData();
					if(data.LoadXml(curElement))
					{
						this.Quests.Add(data);
					}
					else
					{
						// A failing child ends the load with false, and the entries added before
						// it stay in their lists.
						FCoreUtil.Error("CompleteQuest not set up correctly");
						return false;
					}
				}
				else if (childNode.Name == "UnlockCharacter")
				{
					FProtoFastForwardCharacterData data = new FProtoFastForwardCharacterData();
					if(data.LoadXml(curElement))
					{
						this.Characters.Add(data);
					}
					else
					{
						FCoreUtil.Error("UnlockCharacter not set up correctly");
						return false;
					}
				}
				else if (childNode.Name == "EnsureLoot")
				{
					FProtoFastForwardLootData data = new FProtoFastForwardLootData();
					if(data.LoadXml(curElement))
					{
						this.Loot.Add(data);
					}
					else
					{
						FCoreUtil.Error("LootTable not set up correctly");
						return false;
					}
				}
				else if (childNode.Name == "Effects")
				{
					// Effect failures do not stop the load, because LoadEffects reports no result.
					LoadEffects(curElement);
				}
			}
			return true;                    
		}

		/// <summary>
		/// Only Effect elements are read, and the factory chooses each effect's type. A null result
		/// is skipped without an error, and several Effects blocks all append to the same list.
		/// </summary>
		protected void LoadEffects(System.Xml.XmlElement root) {

			// Grab nodes ....
			System.Xml.XmlNodeList nodes = root.ChildNodes;
			for(int i = 0; i < nodes.Count; i++) {
				System.Xml.XmlNode listNode = nodes[i];
				
				if(System.Xml.XmlNodeType.Element != listNode.NodeType) {
					continue;
				}

				System.Xml.XmlElement element = listNode as System.Xml.XmlElement;
				if(element == null) {
					continue;
				}

				// read effect's type
				if (element.Name == "Effect") {

					FEffect<FContext> effect = FEffect<FContext>.CreateFromXmlNode(element);
					if (effect != null) {
						if (this.Effects == null) {
							this.Effects = new System.Collections.Generic.List<FEffect<FContext>>();
						}
						this.Effects.Add(effect);
					}
				}
			}
		}
	}
}
