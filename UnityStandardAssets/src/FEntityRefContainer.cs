/*
 * Wraps an entity reference for saving in one of three forms: a saveable reference, a node known
 * by name, or nothing. Save writes the kind and the identifier, and adds the reference only for
 * the Ref kind; Load reads them back in that order.
 */
using System;

// ALWAYS NEEDS TO BE A STRUCT
[SaveVersion(0)]
public struct FEntityRefContainer : ISaveNonRef
{
	[SaveEnum]
	public enum ContainedType
	{
		Unknown,
		Ref,
		Node
	}
	
	public ContainedType Containing;
	public ISaveRef Ref;
	public string Identifier;
	
	public IEntity Entity
	{
		get
		{
			if (Containing == ContainedType.Ref)
				return Ref as IEntity;
			// Node and Unknown give null, since no object is kept for them.
			return null;
		}
	}
	public FEntityRefContainer(IEntity entity)
	{
		if (entity is ISaveRef)
		{
			Containing = ContainedType.Ref;
			Ref = entity as ISaveRef;
			Identifier = entity.GetType().FullName;
		}
		else if (entity is FNode)
		{
			FNode node = entity as FNode;
			Containing = ContainedType.Node;
			Ref = null;
			Identifier = node.Name;
		}
		else
		{
			Containing = ContainedType.Unknown;
			Ref = null;
			Identifier = null;
		}
	}
	
	public void Save(FSavegameWriter writer)
	{
		writer.WriteEnum(Containing);
		writer.WriteNullableString(Identifier);

		if (Containing == ContainedType.Ref)
			FSaveRef.WriteRef(writer, Ref);
	}
	
	public void Load(FSavegameReader reader)
	{
		Containing = reader.ReadEnum(ContainedType.Unknown);
		Identifier = reader.ReadNullableString();

		if (Containing == ContainedType.Ref)
		{
			// The stored full type name picks the type the reference is read as.
			Type t = Type.GetType(Identifier);
			Ref = FSaveRef.ReadRefOfType(reader, t);
		}
	}
}
