/*
 * Custom attribute holding one Type, set by its constructor and read through CreatesType.
 */
using System;

public class CreatesAttribute : Attribute
{
	protected Type mCreatesType;
	public Type CreatesType
	{
		get { return mCreatesType; }
	}

	public CreatesAttribute(Type createsType)
	{
		mCreatesType = createsType;
	}
}
