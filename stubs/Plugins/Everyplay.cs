// Stand-in for the Everyplay gameplay-recording service: recording is reported as supported and
// its state (recording, paused, a finished recording) is kept, but with no device nothing is
// captured; playing and sharing the last recording only log. The state clears on Engine.Reset.
using UnityEngine;

public static class Everyplay
{
	static bool recording, paused, hasRecording;

	static Everyplay() { Engine.OnReset += () => recording = paused = hasRecording = false; }

	public static bool IsRecordingSupported() { return true; }
	public static bool IsRecording() { return recording; }
	public static bool IsPaused() { return recording && paused; }

	public static void StartRecording()
	{
		recording = true;
		paused = false;
	}

	public static void StopRecording()
	{
		if (!recording) return;
		recording = paused = false;
		hasRecording = true;
	}

	public static void PauseRecording() { if (recording) paused = true; }
	public static void ResumeRecording() { paused = false; }

	public static void PlayLastRecording()
	{
		Debug.Log(hasRecording ? "Everyplay: playing the last recording" : "Everyplay: no recording to play");
	}

	public static void ShowSharingModal()
	{
		Debug.Log(hasRecording ? "Everyplay: sharing the last recording" : "Everyplay: no recording to share");
	}
}
