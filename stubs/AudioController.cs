// Stand-in for the AudioController plug-in and the sound device: it says what it plays and the
// volumes it is set to.
using UnityEngine;

public static class AudioController
{
	public static void Play(string audioID) { Debug.Log("AudioController: play " + audioID); }

	public static void SetGlobalVolume(float volume) { Debug.Log("AudioController: global volume " + volume); }

	public static void SetCategoryVolume(string category, float volume) { Debug.Log("AudioController: " + category + " volume " + volume); }
}
