/*
 * Plays background music chosen per level from named music lists, using a singleton created from a
 * Resources prefab that survives scene loads. Each of three tracks keeps one current AudioSource
 * that fades up to the master music volume, plus earlier sources that fade out and are destroyed,
 * which gives crossfades; Update advances all tracks every frame. The chosen list and the last
 * level's music name are saved, so the choice carries across sessions, and master volume changes
 * are applied to all tracks at once.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Selbevio.Core
{
	public class MusicManager : MonoBehaviour
	{
        [Serializable]
        public class MapInfo
        {
            public string name;
            public AudioClip clip;
            public bool forceCrossFade = false;
        }

        [Serializable]
        public class MusicInfo
        {
            public string name;
            public MapInfo[] maps;
        }

        private class MusicTrack
        {
            public AudioSource current;
            public List<AudioSource> previous = new List<AudioSource>();
            public float volumeSpeed = 2.0f;

            public float maxVolume = 1.0f;

            public void pause()
            {
                foreach (var audioSource in previous)
                {
                    audioSource.Pause();
                }
                if (current != null)
                {
                    current.Pause();
                }
            }

            public void resume()
            {
                foreach (var audioSource in previous)
                {
                    audioSource.Play();
                }
                if (current != null)
                {
                    current.Play();
                }
            }

            /// <summary>
            /// With crossfade, the new source starts silent so update fades it in while earlier
            /// sources fade out. Without it, earlier sources are silenced at once and removed on
            /// the next update, and the new source starts at full volume.
            /// </summary>
            public void add(AudioSource music, bool crossfade)
            {
                if (current != null)
                {
                    previous.Add(current);
                }
                if (crossfade)
                {
                    music.volume = 0.0f;
                }
                else
                {
                    foreach (var audioSource in previous)
                    {
                        audioSource.volume = 0.0f;
                    }
                    music.volume = maxVolume;
                }

                current = music;
            }

            public void update()
            {
                // volumeSpeed is MusicCrossfadeSpeed times the master volume, so a full fade takes
                // about 1 / MusicCrossfadeSpeed seconds, which is 0.5 s at speed 2.
                float delta = volumeSpeed * tk2dUITime.deltaTime;

                // Iterates backwards so that RemoveAt does not skip the next source.
                for (int i = previous.Count - 1; i >= 0; i--)
                {
                    previous[i].volume = Mathf.Max(0.0f, previous[i].volume - delta);
                    if (previous[i].volume <= 0.0f)
                    {
                        // Destroys the faded AudioSource component on the manager's GameObject.
                        UnityEngine.Object.Destroy(previous[i]);
                        previous.RemoveAt(i);
                    }
                }

                if (current != null)
                {
                    current.volume = Mathf.Min(maxVolume, current.volume + delta);
                }
            }
        }

        [SerializeField]
        public MusicInfo[] _musics;

        private MusicTrack[] mTracks;

        private string mCurrMusicList;
        private string mCurrMapMusic;
        private int mCurrMusicListIndex;
        private AudioClip mCurrMusic;
        public float MusicCrossfadeSpeed = 2.0f;

		private static MusicManager mInstance = null;
		public static MusicManager getInstance()
		{
            if (mInstance == null)
            {
                // The prefab must carry a MusicManager, and setup runs once here before the
                // instance is returned.
                GameObject go = Instantiate(Resources.Load<GameObject>("music_manager_vertical_slice"));
                mInstance = go.GetComponent<MusicManager>();
                StandardUtils.dontDestroyOnLoad(go);
                mInstance.setup();
            }

			return mInstance;
		}

        private void setup()
        {
            tk2dUIAudioManager audioManager = tk2dUIAudioManager.Instance;
            float volumeMaster = audioManager.MasterMusicVolume;
            // Creates three independent tracks; onLevelLoaded uses track 0, and playMusic callers
            // may use the others.
            mTracks = new MusicTrack[3];
            for (int i = mTracks.Length - 1; i >= 0; i--)
            {
                mTracks[i] = new MusicTrack();
                mTracks[i].maxVolume = volumeMaster;
                mTracks[i].volumeSpeed = MusicCrossfadeSpeed * volumeMaster;
            }

            SaveManager saveManager = SaveManager.getInstance();
            // The defaults are the first list and its first map, so _musics needs at least one
            // entry with at least one map.
            mCurrMusicList = saveManager.getString("saved_music_list", _musics[0].name);
            mCurrMapMusic = saveManager.getString("saved_map_music", _musics[0].maps[0].name);
            mCurrMusicListIndex = getMusicListIndex(mCurrMusicList);

            audioManager.onMasterMusicVolumeChanged += onMusicVolumeChanged;
        }

        private void onMusicVolumeChanged(float oldVolume, float volume)
        {
            for (int i = mTracks.Length - 1; i >= 0; i--)
            {
                mTracks[i].maxVolume = volume;
                mTracks[i].volumeSpeed = MusicCrossfadeSpeed * volume;
                // Running update right away applies the new ceiling: a lowered volume clamps the
                // current source down at once, while a raised one is reached through the fade.
                mTracks[i].update();
            }
        }

        private int getMusicListIndex(string name)
        {
            for (int i = 0, n = _musics.Length; i < n; i++)
            {
                if (_musics[i].name == name)
                {
                    return i;
                }
            }
            return 0; //defaults to 0 in case there's no musiclist with that name
        }

        public void onLevelLoaded(string levelName)
        {
            bool mapMusicFound = false;
            bool crossFade = true;

            // The first music ever played starts at full volume without a fade.
            if (mCurrMusic == null)
            {
                crossFade = false;
            }
            
            foreach (MapInfo mapInfo in _musics[mCurrMusicListIndex].maps)
            {
                if (mapInfo.name == levelName)
                {
                    mCurrMapMusic = mapInfo.name;
                    mCurrMusic = mapInfo.clip;

                    SaveManager saveManager = SaveManager.getInstance();
                    saveManager.setString("saved_map_music", mCurrMapMusic);
                    saveManager.save();

                    if (mapInfo.forceCrossFade)
                    {
                        crossFade = true;
                    }

                    mapMusicFound = true;
                    break;
                }
            }

            // When the level has no music of its own and nothing has played yet, the music saved
            // for the last map is used. When music is already playing, the same clip is passed
            // again and playMusic leaves it running.
            if (!mapMusicFound && mCurrMusic == null) //Load from save
            {
                foreach (MapInfo mapInfo in _musics[mCurrMusicListIndex].maps)
                {
                    if (mapInfo.name == mCurrMapMusic)
                    {
                        mCurrMusic = mapInfo.clip;
                        break;
                    }
                }
            }

            // Music from level loads always loops on track 0.
            playMusic(mCurrMusic, true, crossFade, 0);
        }

        private void Update()
        {
            foreach (MusicTrack track in mTracks)
            {
                track.update();
            }
        }

        public void setMusicList(string name)
        {
            mCurrMusicList = name;
            // Only the list selection changes here; its music starts on the next onLevelLoaded.
            mCurrMusicListIndex = getMusicListIndex(name);

            SaveManager saveManager = SaveManager.getInstance();
            saveManager.setString("saved_music_list", name);
            saveManager.save();
        }

		public void playMusic(AudioClip clip, bool loop, bool crossfade, int trackIndex)
		{
            // Requesting the clip already current on that track is ignored, so reloading a level
            // with the same music does not restart it.
            if (mTracks[trackIndex].current != null && mTracks[trackIndex].current.clip == clip)
            {
                return;
            }

			// Each clip gets a new AudioSource on this GameObject; MusicTrack destroys it once it
			// has faded out.
			AudioSource music = gameObject.AddComponent<AudioSource>();
			music.loop = loop;
			music.clip = clip;
			music.Play();

            mTracks[trackIndex].add(music, crossfade);
		}
	}
}
