/*
 * A boss enemy that sleeps until wakeUp, steers along _path with forces, eases into the last point
 * and plays pre_shoot. When that animation ends it attacks, cycling through _wavesConfig and
 * handing each entry to a PreludeBigBossWaveLine that spawns and drops bullets. After StayTime it
 * flees, easing from the last path point back to the first over LeaveTime, and onFinished then
 * fires _finishTrigger; dying takes the same exit. mBossState drives updateLiving, and mTimeLeft
 * serves first as the attack timer, then as the flee timer.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class PreludeBigBoss : EnemySkeleton
{
	// ANIMATION
	private enum AnimationType
	{
		Idle,
		Pre_Shoot,
		Shoot
	}

	// CONFIG
	public Pathway _path;
	public float MoveForce;
	public float MaxVelocity;
	public float MinDistanceToReach;
	public float StopDrag;
	public float DirectionInverseForceMultiplier;
	public int MaxShotCount;

	public GameObject _bulletPrefab;
	public float BulletYDistance;
	public float BossWidthForBullets;

	public float StayTime;
	public float LeaveTime;

	public ScriptTrigger _finishTrigger;

	[SerializeField, HideInInspector]
	public ShotsConfig[] _wavesConfig;

	// RUNTIME
	private enum BossState
	{
		Sleeping,
		FollowingPath,
		WaitBeforeAttack,
		Attacking,
		Fleeing,
		Gone
	}

	private BossState mBossState;
	private int mCurrPathIndex;
	private Vector3 mLastPosition;
	private float mMoveTimeLeft;
	private float mMoveTime;

	private int mCurrWaveIndex;
	private float mTimeForNextWave;
	private float mTimeLeft;
	private PreludeBigBossWaveLine mCurrWave;
	private List<PreludeBigBossWaveLine> mPastWaves;

	protected override void Start()
	{
		// Lower-cased enum names fill _animationNames before base.Start, so each AnimationType
		// value indexes its animation name; for example, Pre_Shoot becomes pre_shoot.
		_animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = _animationNames.Length - 1; i >= 0; --i)
		{
			_animationNames[i] = _animationNames[i].ToLower();
		}

		base.Start();

		setAnimation((int)AnimationType.Idle);
		mCurrPathIndex = 0;
		mBossState = BossState.Sleeping;
		mLastPosition = transform.position;

		mPastWaves = new List<PreludeBigBossWaveLine>();
	}

	public void wakeUp()
	{
		if (mBossState == BossState.Sleeping)
		{
			mBossState = BossState.FollowingPath;
			gameObject.layer = LayerMask.NameToLayer("Platform Enemies");
		}
	}

	protected override void updateLiving()
	{
		switch(mBossState)
		{
		case BossState.Sleeping:
			break;

		case BossState.FollowingPath:
			updateMoving();
			break;

		case BossState.Attacking:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft < 0f) { startFleeing(); }
			else { updateWaves(); }
			break;

		case BossState.Fleeing:
			updateFleeing();
			break;

		case BossState.Gone:
			break;
		}
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		switch(mBossState)
		{
		// updateLiving has no case for WaitBeforeAttack, so only the end of the non-looping
		// pre_shoot animation moves the boss into Attacking.
		case BossState.WaitBeforeAttack:
			setAnimation((int)AnimationType.Shoot);
			mBossState = BossState.Attacking;
			break;
		}
	}

	private void increasePathIndex()
	{
		++mCurrPathIndex;
		// On the final leg the travel time is the distance at MaxVelocity: 6 units at 3 units/s
		// gives 2 s. The body turns kinematic, and MinDistanceToReach drops to 0.001, so the eased
		// move must land almost exactly on the point.
		if (mCurrPathIndex == _path.getPointsCount() - 1)
		{
			mMoveTimeLeft = mMoveTime = (_path.getWorldPoint(mCurrPathIndex) - (Vector2)mLastPosition).magnitude / MaxVelocity;
			MinDistanceToReach = 0.001f;
			mRigidbody.isKinematic = true;
			mRigidbody.velocity = Vector2.zero;
		}
	}

	private void updateMoving()
	{
		if (Mathf.Abs(transform.position.x - _path.getWorldPoint(mCurrPathIndex).x) <= MinDistanceToReach
			&& Mathf.Abs(transform.position.y - _path.getWorldPoint(mCurrPathIndex).y) <= MinDistanceToReach)
		{
			mLastPosition = transform.position;
			increasePathIndex();
		}
		else if (mCurrPathIndex < _path.getPointsCount() - 1){
			Vector3 curPoint = _path.getWorldPoint(mCurrPathIndex);
			Vector3 prevDiff = curPoint - mLastPosition;
			Vector3 currDiff = curPoint - transform.position;

			// For intermediate points, a negative dot product between the direction from the last
			// reached position and the direction from the current position means the boss has
			// passed the point, so the point counts as reached.
			if (Vector3.Dot(prevDiff.normalized, currDiff.normalized) < 0f)
			{
				mLastPosition = transform.position;
				increasePathIndex();
			}
		}
		// An index past the last point means the eased final move has arrived, so the boss stops,
		// snaps to that point and waits for pre_shoot to finish.
		if (mCurrPathIndex >= _path.getPointsCount())
		{
			mRigidbody.drag = StopDrag;
			mRigidbody.velocity = Vector2.zero;

			setAnimation((int)AnimationType.Pre_Shoot);
			mBossState = BossState.WaitBeforeAttack;
			mRigidbody.MovePosition(_path.getWorldPoint(_path.getPointsCount() - 1));

			// Init wave stuff
			mTimeForNextWave = 0f;
			// Starting at -1 with a zero delay makes the first Attacking frame open wave 0.
			mCurrWaveIndex = -1;
			mTimeLeft = StayTime;
		}
		else if (mCurrPathIndex == _path.getPointsCount() - 1)
		{
			mMoveTimeLeft -= Time.deltaTime;
			// multi rises from 0 to 1 as mMoveTimeLeft runs out, and the ease-out slows the
			// arrival.
			float multi = EaseUtils.easeOutSine(0f, 1f, 1f - Mathf.Clamp01(mMoveTimeLeft / mMoveTime));
			mRigidbody.MovePosition((Vector2)mLastPosition + (_path.getWorldPoint(mCurrPathIndex) - (Vector2)mLastPosition) * multi);
		}
		else
		{
			Vector2 currVelocity = mRigidbody.velocity;
			Vector2 dirForce = (_path.getWorldPoint(mCurrPathIndex) - (Vector2)transform.position).normalized;
			Vector2 force = dirForce * MoveForce * Time.deltaTime;
			// Adding (force - velocity) times DirectionInverseForceMultiplier pushes against any
			// velocity not aimed at the target, which damps drift and overshoot.
			force += (force - currVelocity) * DirectionInverseForceMultiplier;
			
			mRigidbody.AddForce(force);
			if (currVelocity.sqrMagnitude > MaxVelocity * MaxVelocity)
			{
				mRigidbody.velocity = currVelocity.normalized * MaxVelocity;
			}
		}
	}

	private void updateWaves()
	{
		// The wave countdown runs only once the current wave has spawned all its shots, so each
		// config's time is a pause after spawning. Indices wrap: with 3 configs the order is 0, 1,
		// 2, 0.
		if (mCurrWave == null || mCurrWave.hasSpawnedAllBullets())
		{
			mTimeForNextWave -= Time.deltaTime;
			if (mTimeForNextWave <= 0f)
			{
				mCurrWaveIndex = (mCurrWaveIndex + 1) % _wavesConfig.Length;
				mTimeForNextWave = _wavesConfig[mCurrWaveIndex].time;
				// Finished waves stay in mPastWaves so their bullets keep updating and dropping;
				// each is removed once shouldDestroy reports nothing left.
				if (mCurrWave != null) { mPastWaves.Add(mCurrWave); }
				mCurrWave = new PreludeBigBossWaveLine(this, _wavesConfig[mCurrWaveIndex]);
			}
		}

		if (mCurrWave != null) { mCurrWave.updateShots(); }
		
		for (int i = mPastWaves.Count - 1; i >= 0; --i)
		{
			mPastWaves[i].updateShots();
			if (mPastWaves[i].shouldDestroy())
			{
				mPastWaves.RemoveAt(i);
			}
		}
	}
	private void startFleeing()
	{
		mTimeLeft = LeaveTime;
		mBossState = BossState.Fleeing;
		setAnimation((int)AnimationType.Idle);

		if (mCurrWave != null) { mCurrWave.onBossFleeing(); }

		foreach (PreludeBigBossWaveLine wl in mPastWaves) { wl.onBossFleeing(); }
	}
	private void updateFleeing()
	{
		mTimeLeft -= Time.deltaTime;
		// The boss flies from the last path point back to the first, and the ease-in makes it
		// accelerate away.
		float multi = EaseUtils.easeInSine(0f, 1f, 1f - Mathf.Clamp01(mTimeLeft / LeaveTime));
		Vector2 startPos = _path.getWorldPoint(0);
		Vector2 endPos = _path.getWorldPoint(_path.getPointsCount() - 1);
		mRigidbody.MovePosition(endPos + (startPos - endPos) * multi);
		if (mTimeLeft < 0f)
		{
			onFinished();
		}
	}

	protected override bool isLoopableAnimation(int animation)
	{
		switch((AnimationType)animation)
		{
		case AnimationType.Pre_Shoot:
			return false;
		}
		return true;
	}

	protected override void die()
	{
		base.die();
		// Death and fleeing both end in onFinished, so _finishTrigger fires either way.
		onFinished();
	}

	private void onFinished()
	{
		mBossState = BossState.Gone;
		if (_finishTrigger != null) { _finishTrigger.trigger(); }
		// Only a living boss is marked dead here.
		if (mLifeState == LifeState.Living) { mLifeState = LifeState.Dead; }
	}

	public Vector3 getFirePos() { return getCenter(); }

	[Serializable]
	public class ShotsConfig
	{
		/// <summary>
		/// Bit i enables slot i, and only the first MaxShotCount bits are read.
		/// </summary>
		public int shotConfig; // Bitfield for shot position
		public float timeBetweenShots = 0f;
		public bool sequence = false; // Force shots sequence order
		public float time; // To use for both the time being shooted and whilst waiting
	}
}
