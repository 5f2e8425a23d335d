using System;
using System.Collections.Generic;
using Xunit;

public class SaveNode : ISaveRef
{
	public string Name;
	public SaveNode Other;
	public List<SaveNode> Children;
	public Dictionary<string, SaveNode> ByName;
	public MathOperator Op;
	public int? Maybe;
	public Action<int> OnChange;
	public int LastChange;

	public void Changed(int value)
	{
		LastChange = value;
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(Name);
		writer.WriteRef(Other);
		writer.WriteRefList(Children);
		writer.WriteStringRefDict(ByName);
		writer.WriteEnum(Op);
		writer.Write(Maybe);
		writer.WriteDelegate(OnChange);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		Name = reader.ReadString();
		Other = reader.ReadRef<SaveNode>();
		Children = reader.ReadRefList<SaveNode>();
		ByName = reader.ReadStringRefDict<SaveNode>();
		Op = reader.ReadEnum(MathOperator.None);
		Maybe = reader.ReadNullableInt();
		OnChange = (Action<int>)reader.ReadDelegate<Action<int>>();
	}
}

public class SavegameTests
{
	static byte[] Save(SaveNode root, FSavegameCompressionMode mode)
	{
		using (FBinWriter binWriter = new FBinWriter())
		{
			using (FSavegameWriter writer = new FSavegameWriter(binWriter, false, "save", mode))
			{
				writer.WriteRef(root);
			}
			return binWriter.GetBytes();
		}
	}

	static SaveNode Load(byte[] bytes, string fileTag, int minVersion)
	{
		using (FSavegameReader reader = new FSavegameReader(new FBinReader(bytes), true, fileTag, minVersion))
		{
			return reader.ReadRef<SaveNode>();
		}
	}

	[Theory]
	[InlineData(FSavegameCompressionMode.LZMA)]
	[InlineData(FSavegameCompressionMode.LZ4)]
	[InlineData(FSavegameCompressionMode.None)]
	public void SavegameRoundTripsWithSharedObjectsKeptShared(FSavegameCompressionMode mode)
	{
		SaveNode shared = new SaveNode { Name = new string('s', 5000) };
		SaveNode root = new SaveNode { Name = "root", Other = shared, Op = MathOperator.GTE, Maybe = 7 };
		root.Children = new List<SaveNode> { shared, null, new SaveNode { Name = "leaf" } };
		root.ByName = new Dictionary<string, SaveNode> { { "s", shared } };

		SaveNode loaded = Load(Save(root, mode), "save", 20);

		Assert.Equal("root", loaded.Name);
		Assert.Equal(5000, loaded.Other.Name.Length);
		Assert.Same(loaded.Other, loaded.Children[0]);
		Assert.Same(loaded.Other, loaded.ByName["s"]);
		Assert.Null(loaded.Children[1]);
		Assert.Equal("leaf", loaded.Children[2].Name);
		Assert.Equal(MathOperator.GTE, loaded.Op);
		Assert.Equal(7, loaded.Maybe);
		Assert.Null(loaded.Other.Maybe);
	}

	[Fact]
	public void DelegateToASavedObjectComesBackBoundToTheLoadedObject()
	{
		SaveNode owner = new SaveNode { Name = "owner" };
		SaveNode root = new SaveNode { Name = "root", Other = owner };
		root.OnChange = owner.Changed;

		SaveNode loaded = Load(Save(root, FSavegameCompressionMode.None), "save", 0);
		loaded.OnChange(5);

		Assert.Equal(5, loaded.Other.LastChange);
	}

	[Fact]
	public void ReadingRejectsAWrongFileTagOrAnOldVersion()
	{
		byte[] bytes = Save(new SaveNode { Name = "x" }, FSavegameCompressionMode.None);

		Assert.Throws<FSavegameLoadException>(() => Load(bytes, "world", 0));
		Assert.Throws<FSavegameLoadVersionUnsupportedException>(() => Load(bytes, "save", 21));
	}

	[Fact]
	public void ChunkWithAnotherTagOrNotReadToItsEndThrows()
	{
		FBinWriter writer = new FBinWriter();
		writer.BeginChunk("A");
		writer.Write(1);
		writer.Write(2);
		writer.EndChunk("A");
		writer.Write(3);
		byte[] bytes = writer.GetBytes();

		Assert.Throws<FChunkException>(() => new FBinReader(bytes).BeginChunk("B"));

		FBinReader reader = new FBinReader(bytes);
		reader.BeginChunk("A");
		Assert.Equal(1, reader.ReadInt());
		Assert.Throws<FChunkException>(() => reader.EndChunk("A"));

		reader = new FBinReader(bytes);
		Assert.True(reader.SkipChunk("A"));
		Assert.Equal(3, reader.ReadInt());
	}
}
