/*
 * Plays UI sound effects and looping music through one shared singleton component that keeps its
 * own AudioSources and saves mute and volume settings in PlayerPrefs. Callers reach it through
 * Instance, which finds or creates it; Awake then runs Setup, which must run before any other
 * member touches the sources. Short undelayed clips go through the shared effects source, while
 * longer or delayed clips and looped sources get their own AudioSource, tracked in lists. Update
 * deletes finished tracked one-shots, and the mute, volume and pause methods walk these same
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIAudioManager")]
public class tk2dUIAudioManager : MonoBehaviour
{
	/// <summary>
	/// Clips longer than this many seconds get their own AudioSource so that Update can track and
	/// delete them.
	/// </summary>
	private const float MaxLengthToIgnoreOneShot = 1.0f;
	public Action<float, float> onMasterMusicVolumeChanged;
    public Action<float, float> onMasterSFXVolumeChanged;

	static tk2dUIAudioManager mInstance = null;
	
	AudioSource mAudioSrc;
	AudioSource mMusicSrc;
	
	List<AudioSource> mOneShotSources;
	List<AudioSource> mLoopedSources;
	
	float mMasterSFXVolume;
	float mMasterMusicVolume;

	AudioSource[] mPausedSounds;

	/// <summary>
	/// Attempts to find an existing instance of the tk2dUIAudioManager. DOES NOT CREATE
	/// </summary>
	public static tk2dUIAudioManager TryGetInstance()
	{
		if (mInstance == null)
		{
			return null;
		}
		return mInstance;
	}

	public static tk2dUIAudioManager Instance
	{
		get
		{
			// A component added here runs Awake during AddComponent, so it registers itself and
			// runs Setup before it is returned.
			if (mInstance == null)
			{
				mInstance = FindObjectOfType(typeof(tk2dUIAudioManager)) as tk2dUIAudioManager;
				
				if (mInstance == null)
				{
					mInstance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
				}
			}
			return mInstance;
		}
	}
	
	void Awake()
	{
        // The first instance to wake becomes the singleton and is set up. Any later instance
        // destroys its own GameObject.
        if( mInstance == null ) {
            mInstance = this;
            StandardUtils.dontDestroyOnLoad( gameObject );
            Setup();
        }
        else if( mInstance != this ) {
            Destroy( gameObject );
        }
	}

	void OnDestroy()
	{
		mInstance = null;
	}

	void Setup()
	{
		mOneShotSources = new List<AudioSource>();
		mLoopedSources = new List<AudioSource>();
		
		mAudioSrc = gameObject.AddComponent<AudioSource>();
        mAudioSrc.playOnAwake = false;
        
		mMusicSrc = gameObject.AddComponent<AudioSource>();
		mMusicSrc.loop = true;
        mMusicSrc.playOnAwake = false;

		// A missing key reads as 0, so both channels start unmuted and volumes default to 1.
		mAudioSrc.mute = PlayerPrefs.GetInt( "sfx_mute" ) != 0;
		mMusicSrc.mute = PlayerPrefs.GetInt( "music_mute" ) != 0;

		mMasterSFXVolume = PlayerPrefs.GetFloat( "sfx_volume", 1.0f );
		mMasterMusicVolume = PlayerPrefs.GetFloat( "music_volume", 1.0f );
		mAudioSrc.volume = mMasterSFXVolume;
		mMusicSrc.volume = mMasterMusicVolume;
	}

	void Update()
	{
		// remove one-shot objects at end of life
		for (int i=mOneShotSources.Count - 1; i >= 0; --i)
		{
			if (!mOneShotSources[i].isPlaying || mOneShotSources[i].time >= mOneShotSources[i].clip.length)
			{
				AudioSource src = mOneShotSources[i];
				mOneShotSources.RemoveAt(i);
				
				src.Stop();
				Destroy(src);
			}
		}
	}
	
	
	public void PlayOneShot(AudioClip clip)
	{
		// A delay of -1 fails the delay > 0 test, so the clip plays at once.
		PlayOneShot(clip, -1.0f);
	}

	public void PlayOneShot(AudioClip clip, float delay)
	{
		// For example, a 0.5 s clip with no delay goes through the shared source's PlayOneShot,
		// while a 2 s clip, or any clip with a delay, gets a new tracked source.
		if (clip.length > MaxLengthToIgnoreOneShot || delay > 0.0f)
		{
			AudioSource src = gameObject.AddComponent<AudioSource>();
			src.mute = IsSFXMuted();
			src.volume = mMasterSFXVolume;
			src.loop = false;
			src.clip = clip;

			if (delay > 0.0f) 
			{
				src.PlayDelayed(delay);
			}
			else 
			{
				src.Play();
			}

			mOneShotSources.Add(src);
		}
		else
		{
			mAudioSrc.PlayOneShot(clip);
		}
	}
	
	
	
	public void PlayMusic(AudioClip clip)
	{
		// don't re-play if already playing the same clip
		if (mMusicSrc.clip == clip)
		{
			if (!mMusicSrc.isPlaying)
			{
				mMusicSrc.Play();
			}
			return;
		}
		
		mMusicSrc.clip = clip;
		mMusicSrc.Play();
	}
	
	public void StopMusic()
	{
		mMusicSrc.Stop();
	}
	
	
	public void SetSFXMute(bool mute)
	{
		PlayerPrefs.SetInt( "sfx_mute", mute ? 1 : 0 );
		PlayerPrefs.Save();

		mAudioSrc.mute = mute;
		
		// Sources created later copy the state through IsSFXMuted, so this loop only has to update
		// the sources that already exist.
		foreach (AudioSource src in mOneShotSources)
		{
			src.mute = mute;
		}
		foreach (AudioSource src in mLoopedSources)
		{
			src.mute = mute;
		}
	}
	
	public void SetMusicMute(bool mute)
	{
		PlayerPrefs.SetInt( "music_mute", mute ? 1 : 0 );
		PlayerPrefs.Save();
		
		mMusicSrc.mute = mute;
	}
	
	public bool IsSFXMuted()
	{
		return mAudioSrc.mute;
	}
	
	public bool IsMusicMuted()
	{
		return mMusicSrc.mute;
	}
	
	
	public float MasterSFXVolume
	{
		get
		{
			return mMasterSFXVolume;
		}
		
		set
		{
			float oldVol = mMasterSFXVolume;
			mMasterSFXVolume = value;
			mAudioSrc.volume = mMasterSFXVolume;
			
			// scale any existing one-shot sources
			foreach (AudioSource src in mOneShotSources)
			{
				// For example, when the old master is 1.0 and the new one is 0.5, a source at 1.0
				// drops to 0.5 but a source set to 0.3 stays as it is.
				if (Mathf.Approximately(src.volume, oldVol))   // if approxiamtely matches our expected volume, adjust it
				{
					src.volume = mMasterSFXVolume;
				}
			}
			
			// scale any existing looped sources
			foreach (AudioSource src in mLoopedSources)
			{
				// only adjust if matches our expected volume (don't stomp on sources with distance-scaled volumes)
				if (Mathf.Approximately(src.volume, oldVol))
				{
					src.volume = mMasterSFXVolume;
				}
			}
        
			if( onMasterSFXVolumeChanged != null ) {
                // Listeners receive the old and then the new master volume.
                onMasterSFXVolumeChanged( oldVol, mMasterSFXVolume );
            }
            
            PlayerPrefs.SetFloat( "sfx_volume", mMasterSFXVolume );
            PlayerPrefs.Save();
        }
	}


	public float MasterMusicVolume
	{
		get
		{
			return mMasterMusicVolume;
		}
		
		set
		{
			float oldVol = mMasterMusicVolume;
			mMasterMusicVolume = value;
			mMusicSrc.volume = mMasterMusicVolume;
			
			if( onMasterMusicVolumeChanged != null ) {
                onMasterMusicVolumeChanged( oldVol, mMasterMusicVolume );
            }
            
            PlayerPrefs.SetFloat( "music_volume", mMasterMusicVolume );
            PlayerPrefs.Save();
		}
	}

	
	/// <summary>
	/// Update does not remove looped sources, so the caller keeps the returned source until it
	/// passes it to DestroyLoopedSource.
	/// </summary>
	public AudioSource CreateLoopedSource(AudioClip clip)
	{
		AudioSource src = gameObject.AddComponent<AudioSource>();
		src.mute = IsSFXMuted();
		src.volume = mMasterSFXVolume;
		src.loop = true;
		src.clip = clip;
		
		// remember our loop sources so we can do things like update volume
		mLoopedSources.Add(src);
		
		return src;
	}
	
	public void DestroyLoopedSource(AudioSource src)
	{
		if (src != null)
		{
			src.Stop();
			mLoopedSources.Remove(src);
			Destroy(src);
		}
	}
	
	public void PauseAllSounds()
	{
		// Any earlier pause set is resumed first so it is not overwritten. The sounds that are
		// playing after that are paused and recorded together. The music source is not paused.
		UnpauseAllSounds();
		
		List<AudioSource> playingSounds = new List<AudioSource>();
		
		if( mAudioSrc.isPlaying ) {
			mAudioSrc.Pause();
			playingSounds.Add( mAudioSrc );
		}
		
		foreach (AudioSource src in mOneShotSources)
		{
			if (src != null && src.isPlaying)
			{
				src.Pause();
				playingSounds.Add(src);
			}
		}
		
		foreach (AudioSource src in mLoopedSources)
		{
			if (src != null && src.isPlaying)
			{
				src.Pause();
				playingSounds.Add(src);
			}
		}
		
		mPausedSounds = playingSounds.ToArray();
	}
	
	public void UnpauseAllSounds()
	{
		if (mPausedSounds == null)
		{
			return;
		}
		
		foreach (AudioSource src in mPausedSounds)
		{
			// The null check skips sources that were destroyed while paused.
			if (src != null)
			{
				src.Play();
			}
		}
		
		mPausedSounds = null;
	}

	public void ClearPausedSounds()
	{
		// The recorded sources are forgotten without being resumed, so they stay paused.
		mPausedSounds = null;
	}

}
