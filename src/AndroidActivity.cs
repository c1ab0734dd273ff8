using UnityEngine;

public static class AndroidActivity
{
	/// <summary>
	/// The running Android activity, as the engine's player class holds it; native plug-ins need it.
	/// </summary>
	public static AndroidJavaObject getCurrentActivity()
	{
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
}
