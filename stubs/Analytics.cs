// Stand-ins for two services that cannot be had here, Flurry analytics (Prime31.FlurryAnalytics) and
// Crashlytics crash reports (Fabric.Crashlytics): they log what they receive.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey, bool enableLogging)
		{
			UnityEngine.Debug.Log("Flurry session started with key '" + apiKey + "'");
		}

		public static void logEvent(string eventName, Dictionary<string, string> parameters)
		{
			UnityEngine.Debug.Log("Flurry event " + eventName + " " + string.Join(", ", (parameters ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)));
		}
	}
}

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
		{
			UnityEngine.Debug.Log("Crashlytics " + name + ": " + reason);
		}
	}
}
