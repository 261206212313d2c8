/*
 * Moves the swamp king's puke turret and runs its death sequence. startMoving stores the limits,
 * speed and leg count, then glides the object with sine easing to the farther limit. Each leg is
 * followed by a _delayAfterMove pause, after which shouldMove decides between another leg and
 * Idle. onBossDied switches to Dying: it disables the attack and block areas and destroys bullets.
 * Over _dyingTime it then shrinks the puke horizontally while spawning random explosions, and
 * finally launches gibs. The last state, Dead, makes shouldDestroy return true.
 */
using UnityEngine;

public class BossSwampKingPuke : UpdatableObject
{
	private enum PukeState
	{
		Idle,
		Moving,
		DelayAfterMove,
		Dying,
		Dead
	}
	
	public float _leftLimit;
	public float _rightLimit;
	public float _delayAfterMove;
	
	public float _dyingTime;
	public GameObject _gibLauncher;
	public GameObject _dieParticles;
	
	public float ExplosionsTimeBetweenMin;
	public float ExplosionsTimeBetweenMax;
	public GameObject _explosionsPrefab;
	
	public InvulnerableArea _invulnerableArea;
	public TurretPuke _turretPuke;
	
	private PukeState mPukeState;
	private int mTotalMoveCount;
	private int mMoveCount;
	
	private float mSpeed;
	private float mStartX;
	private float mEndX;
	private float mTimeLeft;
	private float mTimeAmount;
	
	private float mLeftLimit;
	private float mRightLimit;
	
	private bool mGettingBack;
	
	private float mTimeLeftForNextExplosion;
	
	private Collider2D mMainCollider;
	private Collider2D mPukeCollider;
	private ParticleSystem[] mPukeParticles;
	
	protected override void Start()
	{
		base.Start();
		
		mPukeState = PukeState.Idle;
		
		mMainCollider = _invulnerableArea.GetComponent<Collider2D>();
		mPukeCollider = _turretPuke._attackArea.getCollider();
		mPukeParticles = _turretPuke.GetComponentsInChildren<ParticleSystem>();
	}
	
	public override void fixedUpdate()
	{
		switch (mPukeState)
		{
			case PukeState.Idle:
				break;
			
			case PukeState.Moving:
				updateMove();
				
				// updateMove has already decremented mTimeLeft, so the pause starts in the same
				// step the leg ends.
				if (mTimeLeft <= 0f)
				{
					mTimeLeft = _delayAfterMove;
					mPukeState = PukeState.DelayAfterMove;
				}
				break;
			
			case PukeState.DelayAfterMove:
				mTimeLeft -= Time.deltaTime;
				if (mTimeLeft <= 0f)
				{
					if (shouldMove())
						moveToNextLimit();
					else
						mPukeState = PukeState.Idle;
				}
				break;
			
			case PukeState.Dying:
				updateDying();
				break;
			
			case PukeState.Dead:
				break;
		}
	}
	
	private bool shouldMove()
	{
		// The first call after the opening leg always approves the return leg and records one
		// move. Later calls continue while the count is negative (no limit) or mMoveCount <
		// mTotalMoveCount. With a count of 1, the puke does the opening leg and the return leg,
		// then goes Idle.
		if (!mGettingBack)
		{
			mMoveCount++;
			mGettingBack = true;
			return true;
		}
		
		return (mTotalMoveCount < 0 || mMoveCount < mTotalMoveCount);
	}
	
	public override bool shouldDestroy()
	{
		return (mPukeState == PukeState.Dead);
	}
	
	public void startMoving(float leftLimit, float rightLimit, float speed, int count)
	{
		mLeftLimit = leftLimit;
		mRightLimit = rightLimit;
		mSpeed = speed;
		mTotalMoveCount = count;
		
		mMoveCount = 0;
		mGettingBack = false;
		
		moveToNextLimit();
	}
	
	private void moveToNextLimit()
	{
		// Targets whichever limit is farther from the current x. At x = 1 with limits -5 and 5,
		// the distances are 6 and 4, so it heads left; a tie picks the right limit.
		float newLimit = (Mathf.Abs(transform.position.x - mLeftLimit) > Mathf.Abs(transform.position.x - mRightLimit)) ? mLeftLimit : mRightLimit;
		
		mPukeState = PukeState.Moving;
		mStartX = transform.position.x;
		mEndX = newLimit;
		// Leg duration is distance divided by speed; for example 6 units at speed 3 take 2
		// seconds.
		mTimeAmount = Mathf.Abs(mEndX - mStartX) / mSpeed;
		mTimeLeft = mTimeAmount;
	}
	
	private void updateMove()
	{
		mTimeLeft -= Time.deltaTime;
		
		// Progress runs from 0 to 1; clamping holds the object at mEndX if the timer overshoots
		// below zero.
		float time = 1f - Mathf.Clamp01(mTimeLeft / mTimeAmount);
		Vector3 newPos = transform.position;
		newPos.x = EaseUtils.easeInOutSine(mStartX, mEndX, time);
		transform.position = newPos;
	}
	
	public bool isIdle()
	{
		return (mPukeState == PukeState.Idle);
	}
	
	public void onBossDied()
	{
		mPukeState = PukeState.Dying;
		mTimeLeft = _dyingTime;
		mTimeLeftForNextExplosion = 0f;
		
		// The attack area is disabled and then unlinked from the turret. mPukeCollider, captured
		// in Start, is still used afterwards to place explosions.
		_turretPuke._attackArea.gameObject.SetActive(false);
		_turretPuke._attackArea = null;
		
		_turretPuke.getBlockArea().SetActive(false);
		
		// Destroys every Bullet in the scene, not only the puke's own.
		Bullet[] bullets = GameObject.FindObjectsOfType<Bullet>();
		foreach (Bullet bullet in bullets)
			bullet.destroyBullet();
	}
	
	private void updateDying()
	{
		mTimeLeft -= Time.deltaTime;
		
		// x scale eases from 1 to 0 over _dyingTime, applied to the puke object and to each
		// particle system found under the turret in Start.
		float time = 1f - Mathf.Clamp01(mTimeLeft / _dyingTime);
		float scale = EaseUtils.easeInSine(1f, 0f, time);
		
		Vector3 wantedScale = _turretPuke._pukeObject.transform.localScale;
		wantedScale.x = scale;
		_turretPuke._pukeObject.transform.localScale = wantedScale;
		
		foreach (ParticleSystem ps in mPukeParticles)
		{
			wantedScale = ps.transform.localScale;
			wantedScale.x = scale;
			ps.transform.localScale = wantedScale;
		}
		
		updateDeathByExplosions();
		
		// Gibs, die particles and the Dead state all happen in the single update where the timer
		// runs out.
		if (mTimeLeft <= 0f)
		{
			launchGibs();
			
			Instantiate(
				_dieParticles,
				transform.position + new Vector3(0f, 0f, -0.1f),
				Quaternion.identity
			);
			
			mPukeState = PukeState.Dead;
		}
	}
	
	private void launchGibs()
	{
		// A missing gib launcher only skips the gibs; the death sequence still finishes.
		if (_gibLauncher == null)
			return;
		
		GameObject gibLauncherObject = (GameObject)Instantiate(
			_gibLauncher,
			transform.position,
			Quaternion.identity
		);
		
		GibsLauncher gibLauncher = gibLauncherObject.GetComponent<GibsLauncher>();
		gibLauncher.launchGibs();
	}

	private void updateDeathByExplosions()
	{
		mTimeLeftForNextExplosion -= Time.deltaTime;
		// mTimeLeftForNextExplosion starts at 0, so the first explosion appears on the first dying
		// update; later gaps are random between the min and max.
		if (mTimeLeftForNextExplosion > 0)
			return;

		Vector3 pos = getRandomPointOnBody();
		pos.z = _turretPuke.transform.position.z - 0.2f;
		
		Instantiate(_explosionsPrefab, pos, Quaternion.identity);

		mTimeLeftForNextExplosion = Random.Range(ExplosionsTimeBetweenMin, ExplosionsTimeBetweenMax);
	}

	private Vector3 getRandomPointOnBody()
	{
		// About one in four explosions lands on the main collider and the rest on the puke
		// collider.
		if (Random.Range(0f, 1f) > 0.75f)
			return Utils.getRandomPointOnCollider(mMainCollider);
		
		return Utils.getRandomPointOnCollider(mPukeCollider);
	}
}
