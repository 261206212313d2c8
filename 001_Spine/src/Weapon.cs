/*
 * Fires bullets whose count, damage, life, scale, spread angle and speed are each rolled at random
 * within inspector ranges, and plays a fire sound that can be one-shot or looped. The owner calls
 * update each frame and fire when shooting; fire does nothing unless willFire allows it. mEnergy
 * drains once per shot and refills in update. When it hits zero, mCoolingDown blocks firing until
 * energy climbs back to _minimumCooldown. For looped sound, Start creates the source,
 * playFireSound refreshes mLoopTimeLeft on each shot, and updateFireSound stops the loop when no
 * shot refreshes it within _loopTimeout.
 */
using UnityEngine;
using System;

public class Weapon : MonoBehaviour
{
	[HideInInspector]
	public string weaponSprite;
	
	public PlayerController.AnimationType _playerAnimation = PlayerController.AnimationType.Recoil_Fast;
	
	public AudioClip _preLoopFireSound;
	public AudioClip _fireSound;
	public bool _loopSound;
	public float _loopTimeout = 0.05f;
	public float _delayBeforeFireSound;

	public GameObject[] _bulletPrefabs;
	[Serializable]
	public class ParticleInfo
	{
		public GameObject prefab;
		public bool makeChild;
	}

	[HideInInspector]
	[SerializeField]
	public ParticleInfo[] _particles;
	public Transform _firePoint;

	public float _totalEnergy;
	public float _energyPerShot;
	public float _energyGainPerSecond;
	public float _minimumCooldown;

	public int _minBulletDamage;
	public int _maxBulletDamage;

	public float _minDelayBetweenShots;
	public float _maxDelayBetweenShots;
	public float _minSpreadAngle;
	public float _maxSpreadAngle;
	public float _startAngle;
	public float _endAngle;

	public float _startDistance;
	public float _endDistance;

	public float _minFireDistanceVariance;
	public float _maxFireDistanceVariance;

	public float _minBulletSpeed;
	public float _maxBulletSpeed;

	public int _minBulletCountPerShot;
	public int _maxBulletCountPerShot;

	public float _minBulletLife;
	public float _maxBulletLife;

	public float _minBulletScale;
	public float _maxBulletScale;

	public bool _canOverheat;

	protected bool mCoolingDown;
	protected float mEnergy;
	protected float mTimeForNextShot;
	
	protected AudioSource mLoopFireSource;
	protected float mLoopTimeLeft;
	
	protected float mTimeLeftBeforeFireSound;

	protected GameObject mOwner;
	public GameObject Owner
	{
		get { return mOwner; }
		set { mOwner = value; }
	}
	
	protected virtual void Awake()
	{
		mCoolingDown = false;
		mEnergy = _totalEnergy;
		mTimeForNextShot = 0f;
	}
	
	protected virtual void Start()
	{
		if(_loopSound)
		{
			mLoopFireSource = AudioManager.createLoopedSource(_fireSound);
			tk2dUIAudioManager.Instance.onMasterSFXVolumeChanged += onVolumeChanged;
		}
	}
	
	protected virtual void OnDestroy()
	{
		if(_loopSound)
		{
			// The audio manager may already be gone during teardown, so it is looked up without
			// being required.
			tk2dUIAudioManager tk2dManager = tk2dUIAudioManager.TryGetInstance();
			if(tk2dManager != null)
				tk2dManager.onMasterSFXVolumeChanged -= onVolumeChanged;
			
			AudioManager.destroyLoopedSource(mLoopFireSource);
		}
	}
	
	private void onVolumeChanged(float oldVolume, float volume)
	{
		// Follows master volume changes only while a loop is actually active.
		if(mLoopTimeLeft > 0f && mLoopFireSource != null && mLoopFireSource.isPlaying)
			mLoopFireSource.volume = volume;
	}
	
	public virtual float getDPS()
	{
		// Uses the midpoint of each range. Example: damage 10–20 gives 15, bullets 1–3 gives 2 and
		// delay 0.2–0.4 gives 0.3, so 15*2/0.3 = 100.
		float averageDamage = (_maxBulletDamage + _minBulletDamage) * 0.5f;
		float averageBulletCount = (_minBulletCountPerShot + _maxBulletCountPerShot) * 0.5f;
		float averageDelayBetweenShots = (_minDelayBetweenShots + _maxDelayBetweenShots) * 0.5f;

		return averageDamage * averageBulletCount / averageDelayBetweenShots;
	}

	public virtual float getRateOfFire()
	{
		float averageBulletCount = (_minBulletCountPerShot + _maxBulletCountPerShot) * 0.5f;
		float averageDelayBetweenShots = (_minDelayBetweenShots + _maxDelayBetweenShots) * 0.5f;

		return averageBulletCount / averageDelayBetweenShots;
	}

	public virtual bool canFire()
	{
		return mEnergy > 0f && !mCoolingDown;
	}

	public virtual bool willFire()
	{
		return canFire() && mTimeForNextShot <= 0f;
	}

	/// <summary>
	/// Checks lines from origin to the barrel and to the nearest and farthest tangential bullet
	/// offsets against ground and enemy layers. If any line is blocked, bullets start at origin, at
	/// the fire point's depth, rather than past the obstacle.
	/// </summary>
	protected virtual Vector3 getFirePoint(Vector2 origin, Vector3 direction)
	{
		int mask = (1 << LayerMask.NameToLayer("Ground")) 
			| (1 << LayerMask.NameToLayer("Platform Enemies")) 
			| (1 << LayerMask.NameToLayer("Nowall Enemies"));
		Vector3 dirNormalized = direction.normalized;
		// Direction rotated 90 degrees counterclockwise, which is the axis along which bullets fan
		// out sideways.
		Vector3 tangentDir = new Vector2(-dirNormalized.y, dirNormalized.x);
		// Example: start 0, end 1 and variance -0.2..0.2 give an offset range of -0.2 to 1.2.
		float minDistance = Mathf.Min(_startDistance, _endDistance) + Mathf.Min(_minFireDistanceVariance, _maxFireDistanceVariance);
		float maxDistance = Mathf.Max(_startDistance, _endDistance) + Mathf.Max(_minFireDistanceVariance, _maxFireDistanceVariance);
		Vector3 initialFirePosition = new Vector3(_firePoint.position.x, _firePoint.position.y, _firePoint.position.z) + direction * 0.1f;
		Vector3[] directions = new Vector3[] { initialFirePosition,
			initialFirePosition + tangentDir * minDistance,
			initialFirePosition + tangentDir * maxDistance };
		foreach(Vector3 dir in directions)
		{
			RaycastHit2D hit = Physics2D.Linecast(origin, dir, mask);
			if(hit)
			{
				Vector3 ret = origin;
				ret.z = _firePoint.position.z;
				return ret;
			}
		}
		return _firePoint.position;
	}

	public virtual void fire(Vector2 origin, Vector3 direction, ModifiersAttributes modifier)
	{
		if(!willFire())
			return;

		// The integer Random.Range excludes its maximum, so min 1 and max 3 yield 1 or 2 bullets,
		// and equal bounds yield exactly that count.
		int bulletCount = UnityEngine.Random.Range(_minBulletCountPerShot, _maxBulletCountPerShot);

		Vector3 dirNormalized = direction.normalized;
		Vector3 tangentDir = new Vector2(-dirNormalized.y, dirNormalized.x);
		float startAngle;
		Vector3 firePoint = getFirePoint(origin, direction);
		for(int i = 0; i < bulletCount; ++i)
		{
			Vector3 currentBulletPos = firePoint;
			currentBulletPos += tangentDir * UnityEngine.Random.Range(_minFireDistanceVariance, _maxFireDistanceVariance);
			if(bulletCount > 1)
				currentBulletPos += tangentDir * (_startDistance + (_endDistance - _startDistance) * (float)i / (float)(bulletCount-1));
			GameObject currentBullet = (GameObject)Instantiate(_bulletPrefabs[UnityEngine.Random.Range(0, _bulletPrefabs.Length)], currentBulletPos, Quaternion.identity);
			Bullet real = currentBullet.GetComponent<Bullet>();
			real.Damage = UnityEngine.Random.Range(_minBulletDamage, _maxBulletDamage);
			// Damage is rolled as an integer and then scaled by the modifier and floored. For
			// example, 7 * 1.5 becomes 10.
			real.Damage = (int)Mathf.FloorToInt(real.Damage * modifier.damageDoneMultiplier);
			real.LifeTime = UnityEngine.Random.Range(_minBulletLife, _maxBulletLife);

			float scale = UnityEngine.Random.Range(_minBulletScale, _maxBulletScale);
			real.transform.localScale = new Vector3(scale, scale, 1.0f);

			startAngle = Mathf.Deg2Rad * UnityEngine.Random.Range(_minSpreadAngle, _maxSpreadAngle);
			// With several bullets and distinct angles, each bullet gets a step between
			// _startAngle and _endAngle; 3 bullets over -10..10 get -10, 0 and 10 degrees on top
			// of the random spread. Otherwise _startAngle is a fixed offset.
			if(bulletCount > 1 && !Utils.approximately(_startAngle, _endAngle))
				startAngle += Mathf.Deg2Rad * (_startAngle + (_endAngle - _startAngle) * (float)i / (float)(bulletCount - 1));
			else if(!Utils.approximately(_startAngle, 0))
				startAngle += _startAngle* Mathf.Deg2Rad;
			// Standard 2D rotation of the aim direction counterclockwise by startAngle radians.
			Vector2 rotatedDirection = new Vector2(dirNormalized.x * Mathf.Cos(startAngle) - dirNormalized.y * Mathf.Sin(startAngle), dirNormalized.y * Mathf.Cos(startAngle) + dirNormalized.x * Mathf.Sin(startAngle));
			real.setVelocity(rotatedDirection * UnityEngine.Random.Range(_minBulletSpeed, _maxBulletSpeed));
			real.Owner = Owner;

			onBulletFired(real);
		}

		// Energy and delay are charged once per call, not per bullet.
		mEnergy -= _energyPerShot;
		mTimeForNextShot = UnityEngine.Random.Range(_minDelayBetweenShots, _maxDelayBetweenShots);
		if(mEnergy <= 0f)
		{
			mEnergy = 0f;
			mCoolingDown = true;
		}

		// Particles appear at the barrel even when getFirePoint moved the bullets to origin,
		// rotated to the aim angle in degrees.
		playShootParticles(_firePoint.position, Mathf.Atan2(dirNormalized.y, dirNormalized.x) * Mathf.Rad2Deg);

		playFireSound();
	}

	protected virtual void playShootParticles(Vector3 pos, float angle)
	{
		foreach(ParticleInfo info in _particles)
		{
			Vector3 currentPos = pos;
			// The prefab's own z acts as a depth offset. makeChild parents the effect to the
			// weapon so it moves with it.
			currentPos.z += info.prefab.transform.position.z;
			GameObject obj = (GameObject)Instantiate(info.prefab, currentPos, info.prefab.transform.rotation);
			if(info.makeChild)
				obj.transform.parent = transform;
			obj.transform.Rotate(new Vector3(0, 0, angle));
		}
	}

	protected virtual void onBulletFired(Bullet bullet)
	{
	}

	public virtual void update()
	{
		// The timer keeps falling below zero between shots; willFire only needs it to be zero or
		// less.
		mTimeForNextShot -= Time.deltaTime;

		mEnergy = Mathf.Min(_totalEnergy, mEnergy + _energyGainPerSecond * Time.deltaTime);
		// Example: total 10, gain 5 per second, cooldown 3, so after emptying, firing returns
		// after 0.6 seconds.
		if(mCoolingDown && mEnergy >= _minimumCooldown)
			mCoolingDown = false;

		updateFireSound();
	}

	public float getEnergy()
	{
		return mEnergy;
	}

	protected virtual void playFireSound()
	{
		if(_fireSound == null)
			return;

		if(!_loopSound)
			AudioManager.playOneShot(_fireSound);
		else
		{
			// The pre-loop one-shot plays only when the loop is fully idle, not on each shot of a
			// burst.
			if(mLoopTimeLeft <= 0f && !mLoopFireSource.isPlaying && _preLoopFireSound != null)
				AudioManager.playOneShot(_preLoopFireSound, true);

			tk2dUIAudioManager tk2dManager = tk2dUIAudioManager.Instance;
			if(mLoopFireSource.volume < tk2dManager.MasterSFXVolume)
				mLoopFireSource.volume = tk2dManager.MasterSFXVolume;

			// With a positive _delayBeforeFireSound, playback waits for updateFireSound to count
			// that delay down; with zero it starts at once.
			if(mTimeLeftBeforeFireSound <= 0f)
			{
				mTimeLeftBeforeFireSound = _delayBeforeFireSound;
				if(mTimeLeftBeforeFireSound <= 0f && !mLoopFireSource.isPlaying)
					mLoopFireSource.Play();
			}

			// Each shot must come within _loopTimeout of the last one to keep the loop running.
			mLoopTimeLeft = _loopTimeout;
		}
	}

	protected virtual void updateFireSound()
	{
		if(!_loopSound || (mLoopTimeLeft <= 0f && !mLoopFireSource.isPlaying))
			return;

		mLoopTimeLeft -= Time.deltaTime;
		// Once no shot has refreshed the timeout, the loop stops and the method returns early from
		// then on.
		if(mLoopTimeLeft <= 0f)
			mLoopFireSource.Stop();
		else if(!mLoopFireSource.isPlaying)
		{
			mTimeLeftBeforeFireSound -= Time.deltaTime;
			if(mTimeLeftBeforeFireSound <= 0f)
				mLoopFireSource.Play();
		}
	}
}
