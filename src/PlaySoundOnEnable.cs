/*
 * Plays its clip 0.1 seconds after the object is enabled, faded in at volume 0.2 unless it is
 * already playing, and stops it on disable.
 */
using UnityEngine;

public class PlaySoundOnEnable : MonoBehaviour {
	public SoundClip Clip;

	void OnEnable()
	{
		Invoke ("StartPlaying", 0.1f);
	}

	void OnDisable()
	{
		SoundManager.StopSound (Clip);
	}

	void StartPlaying()
	{
		if (SoundManager.IsSoundPlaying (Clip) == true) {
			return;
		}
		SoundManager.PlaySound (Clip, fade: true, volume:0.2f);
	}
}
