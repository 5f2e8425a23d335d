/*
 * Loads named UI effects from an XML asset into a static registry and instantiates them on scene
 * nodes. Each effect element lists Spawn children, and each child becomes a spawn record with a
 * prefab name, timing, scale, offset and rotation. SpawnOnNode clones every prefab under one new
 * root object and hands that root to the target node, while SaveRef and LoadRef persist an effect
 * as its name, resolved back through the registry.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class FUIEffectSpawn {
	public string PrefabName {get;protected set;}
	public float Delay {get;protected set;}
	public float FadeOut {get;protected set;}
	public float Lifespan {get;protected set;}
	public Vector2 Scale {get;protected set;}
	public Vector2 Offset {get;protected set;}
	public float Rotation {get;protected set;}

	public FUIEffectSpawn() {
		this.PrefabName = "";
		this.Delay = 0;
		this.FadeOut = 0;
		this.Lifespan = 1;
		// Default scale is one, so a Spawn element without a Scale attribute keeps the
		// prefab's size.
		this.Scale = Vector2.one;
		this.Offset = Vector2.zero;
		this.Rotation = 0;
	}

	public bool LoadXml(XmlElement root) {
		// Each attribute falls back to the value already set, so missing attributes keep the
		// constructor defaults; the method reports success in every case.
		this.PrefabName = root.GetAttrib("Prefab", this.PrefabName);
		this.Delay = root.GetAttrib("Delay", this.Delay);
		this.FadeOut = root.GetAttrib("FadeOut", this.FadeOut);
		this.Lifespan = root.GetAttrib("Lifespan", this.Lifespan);
		this.Scale = root.GetAttrib("Scale", this.Scale);
		this.Offset = root.GetAttrib("Offset", this.Offset);
		this.Rotation = root.GetAttrib("Rotation", this.Rotation);
		return true;
	}
}
public class FUIEffect {
	protected string mName;
	protected string mSoundSet;
	protected List<FUIEffectSpawn> mSpawnEffects;

	public string Name {
		get {
			return this.mName;
		}
	}
	public string SoundSet {
		get {
			return this.mSoundSet;
		}
	}

	public bool LoadXml(XmlElement root) {
		this.mName = root.GetAttrib("Name");
		this.mSoundSet = root.GetAttrib("SoundSet");

		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			XmlElement element = node as XmlElement;
			// Only Spawn elements are read and other child elements are ignored. The list is made
			// on the first Spawn, so an effect without any keeps a null list.
			if(node.Name == "Spawn") {
				if(this.mSpawnEffects == null) {
					this.mSpawnEffects = new List<FUIEffectSpawn>();
				}
				FUIEffectSpawn spawn = new FUIEffectSpawn();
				if(spawn.LoadXml(element)) {
					this.mSpawnEffects.Add(spawn);
				}
			}
		}	

		return true;
	}

	public void SpawnOnNode(FGameObjectNode targetNode) {
		// The root is created even when there are no spawns, so the node receives an object either
		// way.
		GameObject targetRoot = new GameObject("FUIEffect");
		if(this.mSpawnEffects != null) {
			foreach(FUIEffectSpawn spawner in this.mSpawnEffects) {
				Vector3 localPos = new Vector3(
					spawner.Offset.x,
					spawner.Offset.y,
					0
				);
				Quaternion localRot = Quaternion.Euler(0, 0, spawner.Rotation);
				GameObject spawnGO = FUtil.ClonePrefab(spawner.PrefabName, localPos, localRot);
				// A fade component is added only for a positive lifespan; zero or less leaves the
				// clone without one.
				if(spawner.Lifespan > 0) {
					FFadeLifespanGame fade = spawnGO.AddComponent<FFadeLifespanGame>();
					fade.Linger = spawner.Lifespan;
					fade.FadeDelay = spawner.Delay;
					fade.FadeTime = spawner.FadeOut;
				}
				spawnGO.transform.localScale = spawner.Scale;
				spawnGO.transform.parent = targetRoot.transform;
			}
		}
		// After attaching, the anchor transform is reset to unit scale, zero position and no
		// rotation.
		targetNode.SetGameObject(targetRoot, false);
		targetNode.AnchorObject.transform.localScale = new Vector3(1,1,1);
		targetNode.AnchorObject.transform.localPosition = Vector3.zero;
		targetNode.AnchorObject.transform.localRotation = Quaternion.identity;
	}

	public static void SaveRef(FBinWriter writer, FUIEffect impactEffect) {
		// A null effect is written as a null name, which LoadRef reads back as no effect.
		writer.Write(impactEffect != null ? impactEffect.Name : null);
	}

	public static FUIEffect LoadRef(FBinReader reader) {
		string name = reader.ReadString();
		if(string.IsNullOrEmpty(name)) {
			return null;
		}
		// The registry must already be loaded, or this lookup returns null.
		return FUIEffectManager.GetUIEffect(name);
	}
}
public class FUIEffectManager {
	protected static Dictionary<string, FUIEffect> mUIEffects = new Dictionary<string, FUIEffect>();

	public static bool AddUIEffects(string filename) {
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null) {
			return false;
		}
		return LoadXml(root);
	}
	public static bool LoadXml(XmlElement root) {
		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			FUIEffect effect = new FUIEffect();
			if(effect == null) {
				return false;
			}
			if(effect.LoadXml(node as XmlElement)) {
				// Dictionary.Add throws on a name already registered, which stops loading the
				// remaining elements of this file.
				mUIEffects.Add(effect.Name, effect);
			}
		}
		return true;
	}

	/// <summary>
	/// Null or unregistered names give null rather than throwing.
	/// </summary>
	public static FUIEffect GetUIEffect(string name) {
		if(name == null) {
			return null;
		}
		FUIEffect value;
		if(!mUIEffects.TryGetValue(name, out value)) {
			return null;
		}
		return value;
	}
}
