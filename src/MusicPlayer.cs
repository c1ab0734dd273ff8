using UnityEngine;

/// <summary>
/// The scene's music player; muting silences the engine's audio output.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
	public static MusicPlayer Instance;

	private void Awake()
	{
		Instance = this;
	}

	public void Mute(bool mute)
	{
		AudioListener.volume = mute ? 0 : 1;
		Debug.Log("music muted: " + mute);
	}
}
