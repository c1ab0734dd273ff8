/*
 * Reports the internet as available unless the engine reports it unreachable.
 */
using UnityEngine;

public static class InternetStatus
{
	public static bool IsInternetAvailable {
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}
}
