/*
 * Central store of particle prefabs and sound clips for hits, deaths and tile impacts, created on
 * demand from a Resources prefab and kept across scene loads. Impact angles are snapped to the
 * nearest of four directions to choose a tile particle prefab and a sound. It also drives a
 * two-part health recovery sound: a start clip followed by a loop. The sound keeps playing only
 * while playHealthRecoverSound is called again within HealthRecoverLoopCheckTime.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectsPrefabsManager : MonoBehaviour
{
	[System.Serializable] 
	public class TileParticlesInfo {
		public string name;
		public GameObject[] tileParticles;
	};
	
	public GameObject SmallEnemyDeathParticles;
	public GameObject BigEnemyDeathParticles;
	public GameObject EnemyHitParticles;
	
	public TileParticlesInfo[] TileParticles;
	
	public AudioClip[] DirtSounds;
	public AudioClip[] GrassSounds;
	public AudioClip[] EnemyHitSounds;
	public AudioClip InvulnerableHitSound;
	
	// Health recovery
	public AudioClip HealthRecoverStartSound;
	public AudioClip HealthRecoverLoopSound;
	public float HealthRecoverLoopCheckTime;
	
	private AudioSource mHealthRecoverStartSource;
	private AudioSource mHealthRecoverLoopSource;
	private float mHealthRecoverLastTimestamp = 0;
	
	// internal data
	
	private static EffectsPrefabsManager mInstance = null;
	
	private Dictionary<string, GameObject[]> mTileParticlesPerCollection;
	
	void OnDestroy ()
	{
		AudioManager.destroyLoopedSource(mHealthRecoverStartSource);
		AudioManager.destroyLoopedSource(mHealthRecoverLoopSource);
		
		mHealthRecoverStartSource = null;
		mHealthRecoverLoopSource = null;
		
		mInstance = null;
	}
	
	/// <summary>
	/// Instantiating and destroying each prefab once in Awake loads its assets up front.
	/// </summary>
	void prewarm(GameObject prefab)
	{
		GameObject temp = (GameObject) Instantiate(prefab);
		Destroy(temp);
	}
	
	void Awake()
	{
		prewarm(SmallEnemyDeathParticles);
		prewarm(BigEnemyDeathParticles);
		prewarm(EnemyHitParticles);
		
		mTileParticlesPerCollection = new Dictionary<string, GameObject[]>();
		foreach (TileParticlesInfo info in TileParticles) {
			foreach (GameObject prefab in info.tileParticles) {
				prewarm(prefab);
			}
			// Keyed by collection name; Dictionary.Add throws on a repeated name.
			mTileParticlesPerCollection.Add(info.name, info.tileParticles);
		}
		
		// For health.
		mHealthRecoverLastTimestamp = 0;
		mHealthRecoverStartSource = AudioManager.createLoopedSource(HealthRecoverStartSound);
		mHealthRecoverLoopSource = AudioManager.createLoopedSource(HealthRecoverLoopSound);
		// Both sources start stopped; playHealthRecoverSound starts them.
		mHealthRecoverStartSource.Stop();
		mHealthRecoverLoopSource.Stop();
	}
	
	void Update()
	{
		// Uses real time, so pausing or scaling game time does not change when the sound stops
		// after calls cease.
		if (isPlayingHealthRecoverSound() && Time.realtimeSinceStartup - mHealthRecoverLastTimestamp > HealthRecoverLoopCheckTime) {
			mHealthRecoverStartSource.Stop();
			mHealthRecoverLoopSource.Stop();
		}
	}
	
	public static EffectsPrefabsManager getInstance()
	{
		if (mInstance == null) {
			GameObject prefab = (GameObject)Instantiate(Resources.Load("EffectsPrefabsManager"));
			StandardUtils.dontDestroyOnLoad(prefab);
			mInstance = prefab.GetComponent<EffectsPrefabsManager>();
		}
		
		return mInstance;
	}
	
	/// <summary>
	/// Directions in degrees. The index chosen from this array selects the entry in each
	/// tileParticles array, so each array needs at least four entries in this order.
	/// </summary>
	float[] Angles = new float[]{ 90, 270, 180, 0 };
	
	public GameObject getTilePrefabForAngle(float angle)
	{
		int diri = -1;
		float mindif = float.MaxValue;
		int dirs = Angles.Length;
		for (int i = 0; i < dirs; i++) {
			// DeltaAngle handles wrap-around. For angle 100 the differences are 10, 170, 80 and
			// 100, so index 0 (90) wins. For -80 the difference to 270 is 10. On ties the earlier
			// index is kept.
			float dif = Mathf.Abs(Mathf.DeltaAngle(Angles[i], angle));
			if (dif < mindif) {
				mindif = dif;
				diri = i;
			}
		}
		
		string tileMapName = TileMapManager.getInstance().getTilemapSpriteCollectionName();
		GameObject[] tileParticles;
		if (!mTileParticlesPerCollection.TryGetValue(tileMapName, out tileParticles)) {
			// An unknown sprite collection falls back to the first configured set.
			tileParticles = TileParticles[0].tileParticles;
		}
		return tileParticles[diri];
	}
	
	public AudioClip getSoundForAngle(float angle)
	{
		int diri = -1;
		float mindif = float.MaxValue;
		int dirs = Angles.Length;
		for (int i = 0; i < dirs; i++) {
			float dif = Mathf.Abs(Mathf.DeltaAngle(Angles[i], angle));
			if (dif < mindif) {
				mindif = dif;
				diri = i;
			}
		}
		
		// Only the direction nearest 90 degrees plays a grass clip; the other three play a dirt
		// clip.
		if (diri == 0) {
			return GrassSounds[Random.Range(0, GrassSounds.Length)];
		}
		
		return getDirtSound();
	}
	
	public GameObject getSmallEnemyDeathPrefab()
	{
		return SmallEnemyDeathParticles;
	}
	
	public GameObject getBigEnemyDeathPrefab()
	{
		return BigEnemyDeathParticles;
	}

	public GameObject getEnemyHitPrefab()
	{
		return EnemyHitParticles;
	}
	
	public AudioClip getEnemyHitSound()
	{
		return EnemyHitSounds[Random.Range(0, EnemyHitSounds.Length)];
	}
	
	public AudioClip getInvulnerableHitSound()
	{
		return InvulnerableHitSound;
	}
	
	public AudioClip getDirtSound()
	{
		return DirtSounds[Random.Range(0, DirtSounds.Length)];
	}
	
	private bool isPlayingHealthRecoverSound()
	{
		return mHealthRecoverStartSource != null && (mHealthRecoverStartSource.isPlaying || mHealthRecoverLoopSource.isPlaying);
	}
	
	public void playHealthRecoverSound()
	{
		if (mHealthRecoverStartSource == null) {
			return;
		}
		
		if (!isPlayingHealthRecoverSound()) {
			mHealthRecoverStartSource.Play();
			// The loop is scheduled to start when the start clip ends. If either source is already
			// playing, only the timestamp is refreshed.
			mHealthRecoverLoopSource.PlayDelayed(HealthRecoverStartSound.length);
		}
			
		mHealthRecoverLastTimestamp = Time.realtimeSinceStartup;
	}
}
