/*
 * Fires a scripted bullet pattern as a chain of lines: BulletWave walks `_wavesConfig` in order
 * and runs each entry as a BulletWaveLine. The owner supplies prefab, damage, owner, fire position
 * and direction, then calls restart() to begin, since Awake leaves it Waiting. Each line turns its
 * config's bitmask into lane indexes and puts them in order, shuffled or reversed as set. It then
 * spawns one bullet per lane, spread sideways across `fireWidth` and angled between `startAngle`
 * and `endAngle`. Every spawned bullet is reported back through onBulletWaveShot to
 * `OnBulletFired`. When the last line has spawned all its bullets the wave becomes Done.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BulletWave : UpdatableObject
{
	public System.Action<Bullet> OnBulletFired;

	/// These values are set by the parent

	[HideInInspector]
	public GameObject _bulletPrefab;
	[HideInInspector]
	public int _bulletDamage;
	[HideInInspector]
	public GameObject _bulletOwner;

	/// <summary>
	/// Number of lanes across the fire width; it also bounds which bits of each config's mask are
	/// read.
	/// </summary>
	public int _bulletCount;
	
	[HideInInspector][SerializeField]
	public BulletWaveLine.BulletWaveConfig[] _wavesConfig;

	enum WaveState
	{
		Waiting,
		Spawning,
		Done
	};

	WaveState mWaveState;
	BulletWaveLine mCurrWave;
	float mTimeForNextWave;
	int mCurrWaveIndex;
	Vector3 mFirePos;
	Vector2 mDirection = Vector2.right;
	bool mInvertAngle;

	/// <summary>
	/// Lines that were replaced by a newer one; they keep being updated until they report all
	/// bullets spawned, then they are dropped.
	/// </summary>
	List<BulletWaveLine> mPastWaves;

	protected override void Awake()
	{
		base.Awake();
		mWaveState = WaveState.Waiting;
	}

	public void setFirePos(Vector3 pos)
	{
		mFirePos = pos;
	}

	public Vector2 getMainDirection()
	{
		return mDirection;
	}

	public void setMainDirection(Vector2 dir)
	{
		mDirection = dir;
	}

	public void setInvertAngle(bool invert)
	{
		mInvertAngle = invert;
	}

	public void restart()
	{
		mPastWaves = new List<BulletWaveLine>();
		// Set to -1 so the first advanceWaveIndex call moves to config 0.
		mCurrWaveIndex = -1;
		mTimeForNextWave = 0;
		mWaveState = WaveState.Spawning;
	}

	public void stop()
	{
		mWaveState = WaveState.Done;
	}
	
	public bool hasFinished()
	{
		return mWaveState == WaveState.Done;
	}

	public bool isSpawningBullets()
	{
		return mWaveState == WaveState.Spawning;
	}
	
	public override void fixedUpdate()
	{
		switch (mWaveState)
		{
		case WaveState.Waiting:
			break;
		case WaveState.Spawning:
			updateSpawning();
			break;
		case WaveState.Done:
		break;
		}
	}

	void advanceWaveIndex()
	{
		mCurrWaveIndex++;
		// Running past the last config ends the wave; an empty `_wavesConfig` ends it on the first
		// Spawning tick.
		if (mCurrWaveIndex >= _wavesConfig.Length)
		{
			mWaveState = WaveState.Done;
		}
		else
		{
			// The config's time is a delay counted down before this line starts shooting, e.g. 0.5
			// means half a second after the previous line finished.
			mTimeForNextWave = _wavesConfig[mCurrWaveIndex].time;
			if (mCurrWave != null)
			{
				mPastWaves.Add(mCurrWave);
			}
			mCurrWave = new BulletWaveLine(this, _bulletCount, _bulletDamage, _bulletPrefab, _wavesConfig[mCurrWaveIndex], mInvertAngle);
		}
	}

	void updateSpawning()
	{
		// On the first run this creates the line for config 0.
		if (mCurrWave == null)
		{
			advanceWaveIndex();
		}
		if (mWaveState != WaveState.Spawning)
		{
			// this can only happen if we have finished
			return;
		}

		// The same countdown gates every line: it must expire before the current line shoots, and
		// it keeps falling after that.
		mTimeForNextWave -= Time.deltaTime;
		if (mTimeForNextWave <= 0)
		{
			if (mCurrWave != null)
			{
				mCurrWave.updateShots(mFirePos, mDirection);
				if (mCurrWave.hasSpawnedAllBullets())
				{
					advanceWaveIndex();
				}
			}
			// Walks backwards so RemoveAt does not skip the next entry.
			for (int i = mPastWaves.Count-1; i >=0 ; --i)
			{
				mPastWaves[i].updateShots(mFirePos, mDirection);
				if (mPastWaves[i].shouldDestroy())
				{
					mPastWaves.RemoveAt(i);
				}
			}
		}
	}
	
	public void onBulletWaveShot(Bullet bullet)
	{
		if (OnBulletFired != null)
		{
			OnBulletFired(bullet);
		}
	}

	public override bool shouldDestroy()
	{
		return false;
	}
}

public class BulletWaveLine
{
	/// <summary>
	/// Caps how many extra bullets one tick may spawn through the recursion in updateShots_r.
	/// </summary>
	const int MaxCallCount = 200;
	int mBulletCount;
	int mBulletDamage;
	GameObject mBulletPrefab;
	BulletWaveConfig mConfig;
	bool mInvertAngle;

	List<int> mCurrShots;
	float mTimeForNextShot;

	BulletWave mParent;
	
	public BulletWaveLine(BulletWave parent, int bulletCount, int bulletDamage, GameObject bulletPrefab
	                      , BulletWaveConfig config, bool invertAngle)
	{
		mParent = parent;

		mBulletCount = bulletCount;
		mBulletDamage = bulletDamage;
		mBulletPrefab = bulletPrefab;
		mInvertAngle = invertAngle;
		mConfig = config;

		mCurrShots = new List<int>();
		mTimeForNextShot = 0;

		// Bit i of bulletConfig turns lane i on, e.g. bulletConfig 5 (binary 101) with 4 lanes
		// gives lanes 0 and 2. After 32 shifts the mask becomes 0, so only lanes 0 to 31 can be
		// enabled.
		int bulletsOn = 1;
		for (int i = 0; i < mBulletCount; i++)
		{
			if ((config.bulletConfig & bulletsOn) != 0)
			{
				mCurrShots.Add(i);
			}
			bulletsOn <<= 1;
		}
		// Lanes fire in ascending order when sequence is set, otherwise in random order; reverse
		// is applied after either.
		if (!config.sequence)
		{
			Utils.shuffle(mCurrShots);
		}
		if (config.reverse)
		{
			mCurrShots.Reverse();
		}
	}

	~BulletWaveLine()
	{
	}

	public void updateShots(Vector3 firePos)
	{
		// Without a direction the line fires along +x.
		updateShots_r(firePos, Vector2.right, 0);
	}

	public void updateShots(Vector3 firePos, Vector2 direction)
	{
		updateShots_r(firePos, direction.normalized, 0);
	}
	
	void updateShots_r(Vector3 firePos, Vector2 direction, int callCount)
	{
		// Each call, including every recursive one, uses up another deltaTime, and each expiry
		// fires exactly one lane.
		mTimeForNextShot -= Time.deltaTime;
		if (mCurrShots.Count <= 0 || mTimeForNextShot > 0)
		{
			return;
		}
		// With a positive timeBetweenShots at most one bullet fires per tick. With zero or less
		// the timer stays expired and the recursion fires the remaining lanes in one tick, up to
		// MaxCallCount + 1.
		mTimeForNextShot = mConfig.timeBetweenShots;

		int pos = mCurrShots[0];
		mCurrShots.RemoveAt(0);

		// Maps the lane to 0..1, e.g. lane 2 of 5 gives 0.5; a single lane gives 0 rather than
		// dividing by zero.
		float ratio = mBulletCount <= 1 ? 0 : (float)pos / (mBulletCount - 1);

		Vector3 rnd = new Vector2(-direction.y, direction.x);
		// Offsets along the perpendicular of the direction, centred on firePos. With fireWidth 2
		// and 5 lanes, lane 0 sits at -1, lane 2 at 0 and lane 4 at +1.
		Vector3 spawnPos = firePos + rnd * (ratio - 0.5f) * mConfig.fireWidth;
		
		GameObject bulletInstance = (GameObject)GameObject.Instantiate(mBulletPrefab, spawnPos, Quaternion.identity);
		
		float velocity = UnityEngine.Random.Range(mConfig.minVelocity, mConfig.maxVelocity);
		// Linear blend across lanes, e.g. startAngle -20 and endAngle 20 give 0 at ratio 0.5.
		float angle = mConfig.startAngle * (1 - ratio) + mConfig.endAngle * ratio;
		if (mInvertAngle)
		{
			angle = -angle;
		}

		Vector2 normalizedVelocity = Utils.rotateVector(direction, angle);

		Bullet bullet = bulletInstance.GetComponent<Bullet>();
		bullet.Owner = mParent._bulletOwner;
		bullet.Damage = mBulletDamage;
		bullet.setVelocity(normalizedVelocity * velocity);

		mParent.onBulletWaveShot(bullet);

		if (callCount < MaxCallCount && mTimeForNextShot <= 0)
		{
			updateShots_r(firePos, direction, callCount+1);
		}
	}

	public bool hasSpawnedAllBullets()
	{
		return mCurrShots.Count <= 0;
	}

	public bool shouldDestroy()
	{
		return hasSpawnedAllBullets();
	}

	[System.Serializable]
	public class BulletWaveConfig
	{
		public BulletWaveConfig()
		{
		}

		public BulletWaveConfig(BulletWaveConfig other)
		{
			copyValuesFrom(other);
		}

		public void copyValuesFrom(BulletWaveConfig other)
		{
			bulletConfig = other.bulletConfig;
			timeBetweenShots = other.timeBetweenShots;
			sequence = other.sequence;
			reverse = other.reverse;
			time = other.time;
			fireWidth = other.fireWidth;
			startAngle = other.startAngle;
			endAngle = other.endAngle;
			minVelocity = other.minVelocity;
			maxVelocity = other.maxVelocity;
		}
		
		/// <summary>
		/// Lane mask read bit by bit in the BulletWaveLine constructor.
		/// </summary>
		public int bulletConfig;
		public float timeBetweenShots;
		public bool sequence;
		public bool reverse;

		/// <summary>
		/// Delay before this line starts shooting, counted down in BulletWave.updateSpawning.
		/// </summary>
		public float time;
		public float fireWidth;
		public float startAngle;
		public float endAngle;
		public float minVelocity;
		public float maxVelocity;
	}
}
