/*
 * A named loot table whose evaluation runs an AND root node over a context and random source and
 * collects the resulting strings.
 */
using System.Collections.Generic;
using System.Xml;

//----------------------------------------------------
public abstract class FVisLootNode : FLootNode<FContext, string> {
    private FVisLootNode(FVisLootTableManager manager) : base(manager) {
    }
}

//----------------------------------------------------
public class FVisLootTable {

	//-------------------------------------------------------------
	// Vars
	//-------------------------------------------------------------
	public string Name;
    /// <summary>
    /// Each table reads FApp.VisLootTableManager when it is constructed, to build its root node.
    /// </summary>
    public FLootNode<FContext, string> Root = new FLootNodeAnd<FContext, string>(FApp.VisLootTableManager);

	//-------------------------------------------------------------
	// Funcs
	//-------------------------------------------------------------
    public List<string> Evaluate(FContext context, FRandom random) {
		List<string> spawns = new List<string>();
		Root.Evaluate(context, spawns, random);

        return spawns;
	}

    public void Evaluate(FContext context, FRandom random, List<string> results) {
        // The caller's list is emptied first, so results from an earlier call never mix in.
        results.Clear();
		Root.Evaluate(context, results, random);
	}

    public bool LoadXml(XmlElement xmlRoot) {
        // A missing Name attribute yields an empty string.
        Name = xmlRoot.GetAttribute("Name");
		return Root.LoadXml(xmlRoot);
    }
}
