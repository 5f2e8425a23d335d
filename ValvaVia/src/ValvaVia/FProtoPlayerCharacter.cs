/*
 * Describes a playable character loaded from XML: its name, proto unit, unlock state, initial
 * player index, locked and unlocked icons, unlock requirements and the effects applied on unlock.
 * LoadXml reads the attributes, then creates empty Requirements and UnlockEffects before checking
 * the name, so both are non-null even after a failed load. CheckRequirements passes only if every
 * loaded requirement evaluates true.
 */
using System.Collections.Generic;

namespace ValvaVia {

	public class FProtoPlayerCharacter {

		//
		// PROPERTIES
		//

		public string Name {
			get { return this.mName; }
		}
		public bool Unlocked {
			get; protected set;
		}
		public string ProtoUnitName {
			get; protected set;
		} = string.Empty;
		public List<FRequirement<FContext>> Requirements {
			get; protected set;
		}
		public int InitialPlayer {
			get; protected set;
		} = -1;
		public FEffectList UnlockEffects {
			get; protected set;
		}
		public string LockedIcon {
			get; protected set;
		} = string.Empty;
		public string UnlockedIcon {
			get; protected set;
		} = string.Empty;

		public bool LoadXml(System.Xml.XmlElement root) 
		{
			mName = root.GetAttrib ("Name", string.Empty);
			ProtoUnitName = root.GetAttrib ("ProtoUnit", string.Empty);
			Unlocked = root.GetAttrib ("Unlocked", false);
			InitialPlayer = root.GetAttrib ("InitialPlayer", -1);

			LockedIcon = root.GetAttrib ("LockedIcon", LockedIcon);
			if (string.IsNullOrEmpty (LockedIcon) == false) {
				// ".png" is appended only when it appears nowhere in the name: "hero" becomes
				// "hero.png", while "hero.png" is left as is. An empty name stays empty.
				if (LockedIcon.Contains (".png") == false) {
					LockedIcon = LockedIcon + ".png";
				}
			}
			UnlockedIcon = root.GetAttrib ("UnlockedIcon", UnlockedIcon);
			if (string.IsNullOrEmpty (UnlockedIcon) == false) {
				if (UnlockedIcon.Contains (".png") == false) {
					UnlockedIcon = UnlockedIcon + ".png";
				}
			}

			Requirements = new List<FRequirement<FContext>>();
			UnlockEffects = new FEffectList ();

			if (this.Name.Valid () == false) {
				FCoreUtil.Error ("Proto Player Character has an invalid Name");
				return false;
			}


			System.Xml.XmlNodeList nodes = root.ChildNodes;
			for (int i = 0; i < nodes.Count; i++) {
				System.Xml.XmlNode curNode = nodes [i];
				if (System.Xml.XmlNodeType.Element != curNode.NodeType) {
					continue;
				}

				System.Xml.XmlElement curElement = curNode as System.Xml.XmlElement;
				if (curElement == null) {
					continue;
				}

				if (curNode.Name == "Require")
				{
					FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml (curElement);
					// A Require element that the factory rejects, or whose LoadXml fails, is
					// dropped without an error.
					if (req != null) {
						req.Init ();
						if (req.LoadXml (curElement)) {
							Requirements.Add (req);
						}
					}

				}
				else if (curNode.Name == "UnlockEffects") {
					// The result is ignored, and each UnlockEffects element loads into the same
					// FEffectList.
					UnlockEffects.LoadXml (curElement);
				}
			}

			return true;
		}

		public void SetInitialPlayer(int id)
		{
			// Overrides the value read from the InitialPlayer attribute.
			InitialPlayer = id;
		}

		public bool CheckRequirements (FContext data)
		{
			// Requirements is null only before LoadXml, and in that case the character passes.
			if (Requirements != null) {
				int numRequirements = Requirements.Count;
				for (int i = 0; i < numRequirements; ++i) {
					if (Requirements [i].Evaluate (data) == false) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Backing field for Name, assigned only by LoadXml.
		/// </summary>
		protected string mName = string.Empty;
	}
}
