using System.Collections.Generic;
using System.Xml;
using Xunit;

public class LootContext
{
	public bool Flag;
}

/// <summary>
/// &lt;Require Type="Flag"/&gt; passes when the context's flag is set.
/// </summary>
public class FRequirementFlag : FRequirement<LootContext>
{
	public override EvaluateReturnCode EvaluateCore(LootContext context)
	{
		return EvaluateCore(context.Flag);
	}
}

public class LootManager : ILootTableManager<LootContext, string>
{
	public Dictionary<string, FLootNode<LootContext, string>> Tables = new Dictionary<string, FLootNode<LootContext, string>>();

	public void Load(string name, string xml)
	{
		FLootNode<LootContext, string> root = new FLootNodeAnd<LootContext, string>(this);
		root.LoadXml(FCoreUtil.LoadXmlString(xml));
		Tables[name] = root;
	}

	public FLootNode<LootContext, string> GetRootNode(string name) { return Tables.Get(name); }
	public FLootNode<LootContext, string> AllocateNodeForXmlElement(XmlElement xmlNode) { return FLootNode<LootContext, string>.AllocateNodeForXmlElement(xmlNode, this); }
	public string GetResultForXmlElement(XmlElement xmlNode) { return xmlNode.GetAttrib("Name"); }
	public FRequirement<LootContext> AllocateRequirementForXmlElement(XmlElement element) { return FRequirement<LootContext>.CreateFromXml(element); }
}

public class LootTableTests
{
	[Fact]
	public void RollsFollowCountsWeightsIncludesAndRequirements()
	{
		LootManager manager = new LootManager();
		manager.Load("Main",
			"<Loot>" +
			"<Result Name=\"Gold\" Count=\"3\"/>" +
			"<Or>" +
			"<Result Name=\"A\" Weight=\"3\"/>" +
			"<Result Name=\"B\"/>" +
			"<Result Name=\"Never\" Weight=\"0\"/>" +
			"<Result Name=\"Flagged\" Weight=\"100\"><Require Type=\"Flag\"/></Result>" +
			"</Or>" +
			"<Include LootTable=\"Bonus\"/>" +
			"<Result Name=\"Plain\"><Require Type=\"Flag\" Negate=\"true\"/></Result>" +
			"</Loot>");
		manager.Load("Bonus", "<Loot><Result Name=\"Gem\" MinCount=\"2\" MaxCount=\"1\"/></Loot>");

		FRandom random = new FRandom(1234);
		LootContext context = new LootContext();
		int aCount = 0;
		HashSet<int> gemCounts = new HashSet<int>();
		for (int i = 0; i < 400; i++)
		{
			List<string> results = new List<string>();
			manager.GetRootNode("Main").Evaluate(context, results, random);

			Assert.Equal(3, results.FindAll(r => r == "Gold").Count);
			Assert.Single(results, r => r == "A" || r == "B");
			Assert.DoesNotContain("Never", results);
			Assert.DoesNotContain("Flagged", results);
			Assert.Contains("Plain", results);
			aCount += results.Contains("A") ? 1 : 0;
			gemCounts.Add(results.FindAll(r => r == "Gem").Count);
		}
		Assert.InRange(aCount, 260, 340);
		Assert.Equal(new HashSet<int> { 1, 2 }, gemCounts);

		context.Flag = true;
		List<string> flagged = new List<string>();
		manager.GetRootNode("Main").Evaluate(context, flagged, random);
		Assert.DoesNotContain("Plain", flagged);
	}
}
