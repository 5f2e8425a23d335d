// Stand-in for Facepunch.Steamworks' Steamworks.Data.Achievement: one achievement of the app.
// Unlocking needs the Steam client, so Trigger refuses.
namespace Steamworks.Data
{
	public struct Achievement
	{
		public string Identifier { get; }
		public bool State { get; }

		public bool Trigger(bool apply = true)
		{
			return false;
		}
	}
}
