// Stand-in for Rewired.Dev.PlayerIdFieldInfoAttribute: marks a generated player id constant with
// its descriptive name. The stand-in reads these to learn the game's players.
using System;

namespace Rewired.Dev
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class PlayerIdFieldInfoAttribute : Attribute
	{
		public string friendlyName;
	}
}
