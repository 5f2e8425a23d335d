// Stand-in for Rewired.Dev.ActionIdFieldInfoAttribute: marks a generated action id constant with
// its category and descriptive name. The stand-in reads these to learn the game's actions.
using System;

namespace Rewired.Dev
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ActionIdFieldInfoAttribute : Attribute
	{
		public string categoryName;
		public string friendlyName;
	}
}
