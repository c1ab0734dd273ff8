/*
 * A persistent singleton that starts a Flurry analytics session with the Android key set in the
 * inspector and forwards named events with string parameters. Both LogEvent overloads end in the
 * array form, which unpacks the name and the parameters by position.
 */
using Prime31;
using System.Collections.Generic;
using UnityEngine;


public class FlurryReporter : MonoBehaviour
{
	static string _androidApiKey;
	static string _iosApiKey;

	public static FlurryReporter Instance;

	private bool isDebuging;

	#region private Serialized vars

	[Header("Flurry Settings")]
	[SerializeField]
	private string _iosApiKeyForInspector = string.Empty;

	[SerializeField]
	private string _androidApiKeyForInspector = string.Empty;

	[SerializeField]
	private string _amazonApiKeyForInspector = string.Empty;

	#endregion

	void setupFlurry(string androidApiKey, string amazonApiKey, string iosApiKey)
	{
		_androidApiKey = androidApiKey;
		_iosApiKey = iosApiKey;
	}

	private void Awake()
	{
		// A second copy destroys itself, so the kept instance survives scene loads and starts the
		// session only once.
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			Instance = this;

			setupFlurry(_androidApiKeyForInspector, _amazonApiKeyForInspector, _iosApiKeyForInspector);

			FlurryAnalytics.startSession(_androidApiKey, isDebuging);
		}
	}



	public void LogEvent(string name, Dictionary<string, string> Params)
	{
		LogEvent(new object[] { name, Params });
	}

	public void LogEvent(object[] customEvent)
	{
        // Element 0 must be the event name and element 1 the parameter dictionary; a value of the
        // wrong type becomes null through as.
        string eventName = customEvent[0] as string;
        Dictionary<string, string> Params = customEvent[1] as Dictionary<string, string>;

        FlurryAnalytics.logEvent(eventName, Params);
    }
}
