/*
 * Base for Spine turrets that fire bullets in bursts. updateLiving dispatches on TurretState to
 * abstract per-state handlers, while Firing is shared: it counts ShotsAmount shots with random
 * delays, then switches to Stopped and the idle animation. A shot can only start after the "fire"
 * Spine event sets mCanFire, and startFireAnimation clears that flag when it plays the shoot clip.
 * Each skeleton update aims the "nozzle" bone at mTarget within a swivel limit and moves
 * _firePosition onto the "weapon" bone, so bullets spawn from the animated barrel.
 */
using UnityEngine;
using System;
using Spine;

public abstract class EnemyTurret : EnemySkeleton
{
	public AudioClip _fireSound;
	public GameObject _bulletPrefab;
	public GameObject _powerBulletPrefab;
	public float BulletVelocity;
	public float StopTimeAfterFire;
	public float MinDelayBetweenShots;
	public float MaxDelayBetweenShots;
	public int ShotsAmount;
	public Transform _firePosition;

	protected TurretState mTurretState;
	protected float mTimeLeft;
	protected int mShotsFired;
	protected Vector3 mTarget;
	protected bool mCanFire;

	protected float mBulletInitialScale;
	protected float mBulletScale;
	protected float mBulletVelocity;
	
	protected override void Start()
	{
		base.Start();

		mSkeletonAnimation.state.Event += onEvent;
		mTurretState = TurretState.Waiting;
		mCanFire = true;

		// Scale and velocity are kept per burst and reset to these initial values when
		// updateFiring ends a burst.
		mBulletInitialScale = _bulletPrefab.transform.localScale.x;
		mBulletScale = mBulletInitialScale;
		mBulletVelocity = BulletVelocity;
	}

	protected override void updateLiving()
	{
		switch (mTurretState)
		{
		case TurretState.Waiting:
			updateWaiting();
			break;
		case TurretState.Firing:
			updateFiring();
			break;
		case TurretState.Stopped:
			updateStopped();
			break;
		case TurretState.BulletReaction:
			updateBulletReaction();
			break;
		case TurretState.ScreamReaction:
			updateScreamReaction();
			break;
		}
	}

	protected abstract void updateWaiting();

	protected abstract void updateStopped();

	protected abstract void updateBulletReaction();

	protected abstract void updateScreamReaction();

	protected virtual void setFireTarget(PlayerController player)
	{
		mTarget = player.getCenterPos();
	}

	protected virtual GameObject getBulletPrefab()
	{
		return _powerBulletPrefab != null && mModifiersAttributes.usePowerFire ? _powerBulletPrefab : _bulletPrefab; 
	}

	protected virtual void fire()
	{
		// The delay and the shot count advance before the canFire check, so a shot suppressed by
		// modifiers still uses up one of the burst's ShotsAmount.
		mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
		mShotsFired++;

		if (!mModifiersAttributes.canFire)
		{
			return;
		}

		GameObject bulletPrefab = getBulletPrefab();

		GameObject go = (GameObject)Instantiate(bulletPrefab, _firePosition.position + new Vector3(0f, 0f, -1f), Quaternion.identity);
		go.transform.localScale = new Vector3(mBulletScale, mBulletScale, 1f);

		Bullet bullet = go.GetComponent<Bullet>();
		// Damage is taken from the new bullet, scaled by the damage multiplier and the bullet
		// scale, then floored. For example, 10 × 1.5 × 1 gives 15, and 10 × 0.75 × 1 gives 7.
		bullet.Damage = Mathf.FloorToInt(bullet.Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);

		// The direction is computed in the XY plane only; z is dropped.
		Vector2 fireDirection = (((Vector2)mTarget - (Vector2)_firePosition.position).normalized) * mBulletVelocity;
		bullet.setVelocity(fireDirection);
		bullet.Owner = gameObject;
		
		AudioManager.playOneShot(_fireSound, true);
	}

	protected virtual void updateFiring()
	{
		if (!mCanFire)
		{
			return;
		}

		if (mShotsFired >= ShotsAmount)
		{
			mTimeLeft = StopTimeAfterFire;
			mTurretState = TurretState.Stopped;
			setAnimation((int)AnimationType.Idle);

			mBulletScale = mBulletInitialScale;
			mBulletVelocity = BulletVelocity;
		}
		else
		{
			// When a burst starts with mTimeLeft at zero, the first shot fires on the first frame.
			// Later shots wait for the random delay set by fire.
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				fire();
			}
		}
	}

	protected virtual void startFireAnimation()
	{
		// mCanFire stays false until the shoot animation raises its "fire" event, and updateFiring
		// does nothing while it is false.
		mCanFire = false; // Just in case.
		setAnimation((int)AnimationType.Shoot);
	}

	public override Vector3 getCenter()
	{
		return transform.TransformPoint(mMainCollider.offset);
	}

	protected override Vector3 getCoinSpawnPosition()
	{
		return _firePosition.position;
	}

	protected override bool isLoopableAnimation(int animation)
	{
		// All the animations are non-loopable.
		return false;
	}
	
	protected virtual void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		if (mLifeState != LifeState.Living)
		{
			return;
		}

		switch (e.Data.Name)
		{
		case "fire":
			mCanFire = true;
			break;
		}
	}

	protected virtual float getFireAngle(Spine.Bone bone)
	{
		return Utils.getAngleForTarget(_renderObject, bone, mTarget);
	}

	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		base.onUpdateSkeleton(skeletonRenderer);

		if (mLifeState != LifeState.Living)
		{
			return;
		}

		targetPlayer();

		Spine.Bone bone = mSkeletonAnimation.skeleton.FindBone("nozzle");
		if (bone != null)
		{
			float angle = -90f;
			if (willShoot())
			{
				angle = getFireAngle(bone);
				// Swivel clamp.
				float delta = Mathf.DeltaAngle(angle, -90f);
				angle = -90f - Mathf.Clamp(delta, -50f, 50f);
			}
			
			bone.Rotation = angle;
			// Subtracting the parent's world rotation turns the world-space angle into the bone's
			// local rotation.
			bone.Rotation -= bone.Parent.WorldRotation;
		}

		bone = mSkeletonAnimation.skeleton.FindBone("weapon");
		if (bone != null)
		{
			// Bone world coordinates are local to the render object, so they are transformed to
			// world space; the fire position keeps its own z.
			Vector3 pos = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));
			pos.z = _firePosition.position.z;
			_firePosition.position = pos;
		}
	}

	protected abstract void targetPlayer();

	protected abstract bool willShoot();

	protected override void playDeadAnimation()
	{
		base.playDeadAnimation();
		setAnimation((int)AnimationType.Die);
	}
	
	protected override void updateDying()
	{

	}
	
	protected override void updateDead()
	{

	}
	
	protected enum AnimationType
	{
		Idle = 0,
		Alert,
		Shoot,
		Die,
		Hide,
		Open,
		Idle2
	}

	protected enum TurretState
	{
		Waiting = 0,
		Firing,
		Stopped,
		BulletReaction,
		ScreamReaction
	}
}
