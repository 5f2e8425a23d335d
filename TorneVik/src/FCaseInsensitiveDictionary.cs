/*
 * A Dictionary whose string keys are compared ordinally, ignoring case.
 */
using System;
using System.Collections.Generic;

public class FCaseInsensitiveDictionary<TValue> : Dictionary<string, TValue>
{
	public FCaseInsensitiveDictionary()
		:
		base( StringComparer.OrdinalIgnoreCase )
		{

	}

}
