using UnityEngine;

/// <summary>
/// The player's settings in PlayerPrefs; a flag is kept as 1 or 0 and reads false while absent.
/// </summary>
public static class SettingsManager
{
	public const string isMusicMuted = "is_music_muted";

	public static bool GetBoolean(string key)
	{
		return PlayerPrefs.GetInt(key) == 1;
	}

	public static void SetBoolean(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}
}
