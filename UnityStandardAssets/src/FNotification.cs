using UnityEngine;

public class FNotification
{
	/// <summary>
	/// Body is empty, so no notification is scheduled on any platform.
	/// </summary>
	public static void Create
	(
		string message, 			// the message to send
		float secondsFromNow, 		// how far from now to send it (6 hours = 6*60*60)
		int badgeNumber 			// badge number (0 = don't modify badge, -1 = remove badge)
	)
	{}

	public static void ClearAll()
	{}

	public static void SetBadgeNumber(int badgeNumber)
	{}
}
