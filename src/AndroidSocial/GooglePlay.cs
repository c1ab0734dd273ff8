/*
 * Asks a native Android plugin whether the user is signed in to Google Play, and disposes the Java
 * object after the call.
 */
using UnityEngine;

namespace AndroidSocial
{
	public class GooglePlay
	{
		public GooglePlay()
		{
		}

		public static bool IsUserLoginedInGP()
		{
			using (AndroidJavaObject _plugin = new AndroidJavaObject("com.usergpstatus.UserStatusInGP")) {
				return _plugin.Call<bool>("isUserLoginedToGP", AndroidActivity.getCurrentActivity());
			}
		}
	}
}
