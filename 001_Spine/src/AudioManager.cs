/*
 * Plays one-shot sounds through the tk2d audio manager and limits how often the same clip repeats.
 * A lazily created singleton keeps the last play time of each clip. Each play first drops expired
 * entries, then rejects a clip that played too recently, and otherwise records the time and plays
 * it. The positional overload also skips sounds outside the game camera's view plus a margin.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager 
{
	private AudioManager()
	{
		mClips = new Dictionary<AudioClip, float>();
	}

	private static AudioManager mInstance;
	private Dictionary<AudioClip, float> mClips;
	/// <summary>
	/// This is the viewport fraction allowed past each edge, so sounds just off-screen still play.
	/// </summary>
	private static float CameraMargin = 0.1f;
	private static float MinTimeBetweenPlays = 0.05f;

	private static AudioManager getInstance()
	{
		if (mInstance == null)
		{
			mInstance = new AudioManager();
		}
		return mInstance;
	}

	public static void playDelayed(AudioClip clip, float delay)
	{
		tk2dUIAudioManager.Instance.PlayOneShot(clip, delay);
	}

	public static void playOneShot(AudioClip clip, bool limitPlay = true)
	{
		var manager = getInstance();
		manager.updateClips();
		if (limitPlay && !manager.canPlay(clip))
		{
			return;
		}
		manager.addClip(clip);
		tk2dUIAudioManager.Instance.PlayOneShot(clip);
	}

	public static void playOneShot(AudioClip clip, Vector2 position, bool limitPlay = true)
	{
		var manager = getInstance();
		manager.updateClips();
		if (limitPlay && !manager.canPlay(clip))
		{
			return;
		}
		// The time is recorded before the visibility check, so an off-screen play still holds back
		// the clip.
		manager.addClip(clip);

		Camera camera = GameController.getInstance()._gameCamera;
		if (camera != null)
		{
			var viewportPoint = camera.WorldToViewportPoint(position);
			if (viewportPoint.x >= 0 - CameraMargin && viewportPoint.x <= 1 + CameraMargin &&
			    viewportPoint.y >= 0 - CameraMargin && viewportPoint.y <= 1 + CameraMargin)
			{
				tk2dUIAudioManager.Instance.PlayOneShot(clip);
			}
		}
	}

	public static AudioSource createLoopedSource(AudioClip clip)
	{
		return tk2dUIAudioManager.Instance.CreateLoopedSource(clip);
	}

	public static void destroyLoopedSource(AudioSource source)
	{
		var manager = tk2dUIAudioManager.TryGetInstance();
		if (manager != null && source != null)
		{
			manager.DestroyLoopedSource(source);
		}
	}

	private void updateClips()
	{
		var keys = mClips.Keys;
		// The keys are copied first because removing from the dictionary while enumerating its
		// Keys would throw.
		List<AudioClip> clipsToRemove = new List<AudioClip>();
		foreach (var key in keys)
		{
			clipsToRemove.Add(key);
		}
		foreach (var clip in clipsToRemove)
		{
			// The wait is the shorter of 0.05 s and the clip's length, so a 0.02 s clip may repeat
			// after 0.02 s.
			if (Time.realtimeSinceStartup - mClips[clip] >= Mathf.Min(MinTimeBetweenPlays, clip.length))
			{
				mClips.Remove(clip);
			}
		}
	}

	private bool canPlay(AudioClip clip)
	{
		if (clip == null)
		{
			return false;
		}

		float startTime;
		if (mClips.TryGetValue(clip, out startTime))
		{
			return Time.realtimeSinceStartup - startTime >= Mathf.Min(MinTimeBetweenPlays, clip.length);
		}
		return true;
	}

	private void addClip(AudioClip clip)
	{
		mClips[clip] = Time.realtimeSinceStartup;
	}
}
