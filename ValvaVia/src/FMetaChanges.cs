using System;
using System.Security.Cryptography;

[AttributeUsage(AttributeTargets.Class)]
public class MetaChangeAttribute : Attribute
{
	public readonly MetaChangeEntity Entity;
	public MetaChangeAttribute(MetaChangeEntity entity)
	{
		Entity = entity;
	}
}

// the verb specifies what ACTION we are performing on a change
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ChangeVerbHandlerAttribute : Attribute
{
	public readonly MetaChangeVerb Verb;
	public ChangeVerbHandlerAttribute(MetaChangeVerb verb)
	{
		Verb = verb;
	}
}
