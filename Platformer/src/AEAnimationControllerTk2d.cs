using UnityEngine;

/// <summary>
/// Chooses the character's animation clip: which clip plays, whether it is paused, and which clip
/// is queued to follow. The sprite renderer that shows the frames is not part of it.
/// </summary>
public class AEAnimationControllerTk2d : MonoBehaviour
{
	public bool returnToDefault = true;

	private string currentClip = string.Empty;
	private bool paused;
	private bool looping;
	private string queuedClip = string.Empty;
	private bool queuedLoop;

	public string CurrentClip { get { return currentClip; } }
	public string QueuedClip { get { return queuedClip; } }
	public bool IsPaused { get { return paused; } }

	/// <summary>
	/// Asking again for the clip that is playing keeps it running unless restart is set.
	/// </summary>
	public void Play(string clipName, bool restart, bool clearQueue, bool loop)
	{
		if (clearQueue)
		{
			queuedClip = string.Empty;
		}
		if (clipName == currentClip && !paused && !restart)
		{
			return;
		}
		currentClip = clipName;
		looping = loop;
		paused = false;
	}

	/// <summary>
	/// With nothing playing the clip starts at once; otherwise it follows the current one.
	/// </summary>
	public void AddToQueue(string clipName, bool restart, bool loop)
	{
		if (currentClip == string.Empty)
		{
			Play(clipName, restart, false, loop);
			return;
		}
		queuedClip = clipName;
		queuedLoop = loop;
	}

	public bool IsClipPlaying(string clipName)
	{
		return currentClip == clipName && !paused;
	}

	public void Pause() { paused = true; }

	public void Resume() { paused = false; }

	/// <summary>
	/// Ends the current clip; a queued clip starts in its place.
	/// </summary>
	public void Stop()
	{
		currentClip = string.Empty;
		paused = false;
		if (queuedClip != string.Empty)
		{
			string next = queuedClip;
			queuedClip = string.Empty;
			Play(next, true, false, queuedLoop);
		}
	}
}
