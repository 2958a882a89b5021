using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sound effects registered by clip name and played through the engine.
/// </summary>
public static class Audio
{
	private static Dictionary<string, AudioClip> soundEffects = new Dictionary<string, AudioClip>();

	public static void RegisterSoundEffect(AudioClip clip)
	{
		if (clip != null)
		{
			soundEffects[clip.name] = clip;
		}
	}

	public static void PlaySoundEffect(string clipName)
	{
		AudioClip clip;
		if (soundEffects.TryGetValue(clipName, out clip))
		{
			AudioSource.PlayClipAtPoint(clip, Vector3.zero);
		}
		else
		{
			Debug.LogWarning("No sound effect registered as " + clipName);
		}
	}
}
