/*
 * Describes world map locations loaded from XML. Each has a world, spawn zone, image, random
 * encounter settings, position, visibility requirements, and alternate maps that can replace its
 * destination. GetWorldMapInfo first checks the location's own requirements. It then fills its out
 * values from the location and lets the first alternate map whose requirements pass override the
 * world, spawn zone and image name. An alternate map with no loaded requirement fails its own load
 * and the owning location's load.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace ValvaVia {

	public class FProtoAlternateMap  {

		//
		// PROPERTIES
		//

		public string WorldName {
			get; protected set;
		} = string.Empty;
		public string SpawnZone {
			get; protected set;
		} = string.Empty;
		public string ImageName {
			get; protected set;
		} = string.Empty;
		public List<FRequirement<FContext>> Requirements {
			get; protected set;
		}

		public bool LoadXml(System.Xml.XmlElement root) {
			// Grab attributes ...
			this.WorldName = root.GetAttrib ("WorldName", string.Empty);
			this.SpawnZone = root.GetAttrib ("SpawnZone", string.Empty);
			this.ImageName = root.GetAttrib ("ImageName", string.Empty);
			
			// Grab nodes ....
			this.Requirements = new List<FRequirement<FContext>> ();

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
				
				if (curNode.Name == "Require") {
					FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml (curElement);
					if (req != null) {
						req.Init ();
						if (req.LoadXml (curElement)) {
							// Only requirements that load successfully are counted by the check
							// below, so a map whose Require elements all fail is rejected too.
							Requirements.Add (req);
						}
					}
					
				}
			}

			// minimal data check
			if (this.Requirements == null || this.Requirements.Count <= 0) {
				FCoreUtil.Error ("Alternate map has no requirements");
				return false;
			}

			return true;
		}

		public bool CheckRequirements (FContext data) {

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
	}

	public class FProtoWorldMapLocation {

		//
		// PROPERTIES
		//

		public string Name {
			get; protected set;
		} = string.Empty;
		public string WorldName {
			get; protected set;
		} = string.Empty;
		public string SpawnZone {
			get; protected set;
		} = string.Empty;
		public string ImageName {
			get; protected set;
		} = string.Empty;
		public string RandomEncounterLootTable {
			get; protected set;
		} = string.Empty;
		public int RandomEncounterMinimumChapter {
			get; protected set;
		}
		public Vector2 Position {
			// Vector2.negativeInfinity is both the initial value and the value passed for a
			// missing Position attribute.
			get; protected set;
		} = Vector2.negativeInfinity;
		public Vector2 ImageSize {
			get; protected set;
		}
		public List<FProtoAlternateMap> AlternateMaps {
			get; protected set;
		} = new List<FProtoAlternateMap>();
		public List<FRequirement<FContext>> Requirements {
			get; protected set;
		}

		public bool LoadXml(System.Xml.XmlElement root) {
			// Grab attributes ...
			this.Name = root.GetAttrib ("Name", string.Empty);
			this.WorldName = root.GetAttrib ("WorldName", string.Empty);
			this.SpawnZone = root.GetAttrib ("SpawnZone", string.Empty);
			this.ImageName = root.GetAttrib ("ImageName", string.Empty);
			this.RandomEncounterLootTable = root.GetAttrib ("RandomEncounterLootTable", string.Empty);
			this.RandomEncounterMinimumChapter = root.GetAttrib ("RandomEncounterMinimumChapter", 0);
			this.Position = root.GetAttrib("Position", Vector2.negativeInfinity);
			// 256 by 256 is passed as the value for a missing ImageSize attribute.
			this.ImageSize = root.GetAttrib("ImageSize", new Vector2(256f, 256f));

			// Grab nodes ....
			this.Requirements = new List<FRequirement<FContext>>();

			// Requirements is created before this check, so a failed load still leaves an empty
			// list behind.
			if (this.Name.Valid () == false) {
				FCoreUtil.Error ("Proto World Map has an invalid Name");
				return false;
			}

			System.Xml.XmlNodeList nodes = root.ChildNodes;
			for (int i = 0; i < nodes.Count; i++)
			{
				System.Xml.XmlNode curNode = nodes [i];
				if (System.Xml.XmlNodeType.Element != curNode.NodeType) {
					continue;
				}

				System.Xml.XmlElement curElement = curNode as System.Xml.XmlElement;
				if (curElement == null) {
					continue;
				}

				// A bad alternate map fails the whole location load, and the alternates loaded
				// before it stay in the list.
				if (curNode.Name == "AlternateMap") {
					FProtoAlternateMap alt = new FProtoAlternateMap();
					if (alt.LoadXml (curElement)) {
						this.AlternateMaps.Add (alt);
						continue;
					} 

					FCoreUtil.Error ("ProtoWorld <" + this.Name + ">  Alternate map not set up correctly");
					return false;
				}
				else if (curNode.Name == "Require") {
					FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml (curElement);
					if (req != null) {
						req.Init ();
						if (req.LoadXml (curElement)) {
							this.Requirements.Add (req);
						}
					}
				}
			}
			
			return true;
		}

		public bool GetWorldMapInfo(FContext data, out string worldName, out string spawnZone, out string imageName, out Vector2 imageSize) {

			worldName = string.Empty;
			spawnZone = string.Empty;;
			imageName = string.Empty;
			imageSize = Vector2.one;
			// When the location's own requirements fail, the outputs keep the empty strings and
			// Vector2.one, and false is returned.
			if (this.CheckRequirements (data) == false) {
				return false;
			}

			worldName = this.WorldName;
			spawnZone = this.SpawnZone;
			imageName = this.ImageName;
			// imageSize always comes from the location because alternates have no size of their
			// own. For example, a 512-wide location with a passing alternate gets the alternate's
			// world and image but keeps the 512 size.
			imageSize = this.ImageSize;

			if (this.AlternateMaps != null) {
				// Alternates are tried in XML order, and the first one whose requirements pass
				// wins.
				for (int i = 0; i < this.AlternateMaps.Count; ++i) {
					FProtoAlternateMap alt = this.AlternateMaps [i];
					if (alt.CheckRequirements (data)) {
						worldName = alt.WorldName;
						spawnZone = alt.SpawnZone;
						imageName = alt.ImageName;
						return true;
					}
				}
			}

			// location should be visible
			return true;
		}

		public bool CheckRequirements (FContext data) {

			// Requirements is null only before LoadXml, and in that case the location counts as
			// visible.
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
	}
}
