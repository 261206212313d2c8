/*
 * Runs a floater that chases its target until it is within a random firing distance, then holds
 * still with high drag and waits a random pause. It then plays Attack and fires a random number of
 * bullets at the target's head before resuming the chase. Shots wait for the Spine "fire" event,
 * which sets mCanFire. Each skeleton update flips the sprite to face the travel direction or the
 * target, aims the nozzle bone and moves mFirePosition to the weapon bone.
 */
using UnityEngine;
using Rewired;
using System;
using Spine;

public class FloaterFollowerSpitter: FloaterFollower{
	protected enum AttackState{
		WaitBeforeFire,
		Firing,
	}

	public AudioClip _fireSound;
	public GameObject _bulletPrefab;
	public GameObject _powerBulletPrefab;
	public float BulletVelocity;

	public float MinDistanceToFire = 5.0f;
	public float MaxDistanceToFire = 7.0f;
	public float MinStopTimeBeforeFire;
	public float MaxStopTimeBeforeFire;
	public float MinDelayBetweenShots;
	public float MaxDelayBetweenShots;
	public int MinShotsAmount;
	public int MaxShotsAmount;

	private Vector3 mFirePosition;

	private AttackState mAttackState;
	private float mTimeLeft;
	private int mShotsToFire;
	private bool mCanFire;

	private float mDistanceToFire;

	protected override void Start(){
		base.Start();
		mSkeletonAnimation.state.Event += onEvent;

		mFirePosition = transform.position;
		mFirePosition.z -= 0.2f;

		mAttackState = AttackState.WaitBeforeFire;

		// The trigger distance is rolled once per floater, between 5 and 7 units with the
		// defaults.
		mDistanceToFire = UnityEngine.Random.Range(MinDistanceToFire, MaxDistanceToFire);
	}

	protected override void updateMoving(){
		base.updateMoving();

		if( mTarget != null ){
			// Entering range switches to Attacking and rolls the pause before the first shot. The
			// squared comparison avoids a square root.
			if( ( (Vector2)( mTarget.getHeadPos()-getCenter() ) ).sqrMagnitude <= mDistanceToFire*mDistanceToFire ){
				mFloaterState = FloaterState.Attacking;
				mAttackState = AttackState.WaitBeforeFire;
				mTimeLeft = UnityEngine.Random.Range(MinStopTimeBeforeFire, MaxStopTimeBeforeFire);
			}
		}

		mRigidbody.drag = 0.0f;
	}

	protected override void updateAttacking(){
		if( mTarget != null ){
			mTargetPos = mTarget.getHeadPos();
		}

		switch( mAttackState ){
			case AttackState.WaitBeforeFire:
				mTimeLeft -= Time.deltaTime*mModifiersAttributes.speedMultiplier;
				if( mTimeLeft <= 0.0f ){
					// Random.Range on ints excludes the maximum, so 2 and 5 give 2, 3 or 4 shots.
					mShotsToFire = UnityEngine.Random.Range(MinShotsAmount, MaxShotsAmount);
					mCanFire = false;
					mTimeLeft = 0.0f;
					mAttackState = AttackState.Firing;

					setAnimation((int)AnimationType.Attack);
				}
			break;

			case AttackState.Firing:
				updateFiring();
			break;
		}

		// Drag is zero while chasing and StopDrag while attacking, so the floater brakes to a halt
		// to shoot.
		mRigidbody.drag = StopDrag;
	}

	private void updateFiring(){
		if( !mCanFire ){
			return;
		}

		mTimeLeft -= Time.deltaTime*mModifiersAttributes.speedMultiplier;
		if( mTimeLeft > 0.0f ){
			return;
		}

		if( mShotsToFire > 0 ){
			fire();
		}

		// The floater returns to Moving in the same frame as its last shot, without waiting out
		// that shot's delay.
		if( mShotsToFire <= 0 ){
			mFloaterState = FloaterState.Moving;
		}
	}

	protected virtual void fire(){
		mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
		// The delay and the shot count advance even when the modifiers forbid firing, so a blocked
		// spitter still runs through its burst without bullets.
		mShotsToFire--;

		if( !mModifiersAttributes.canFire ){
			return;
		}

		GameObject prefab = _powerBulletPrefab != null && mModifiersAttributes.usePowerFire ? _powerBulletPrefab : _bulletPrefab;
		GameObject bulletGO = (GameObject)Instantiate(prefab, mFirePosition + new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
		Bullet bullet = bulletGO.GetComponent<Bullet>();
		// Damage is scaled by the modifier and floored. For example, 3 × 1.5 = 4.5 becomes 4.
		bullet.Damage = Mathf.FloorToInt( bullet.Damage*mModifiersAttributes.damageDoneMultiplier );
		Vector2 direction = ( (Vector2)( mTargetPos - mFirePosition ) ).normalized;
		bullet.setVelocity(direction*BulletVelocity);
		bullet.Owner = gameObject;

		playFireEffect( direction );
	}

	protected virtual void playFireEffect( Vector2 direction ){
		float bulletAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90.0f;
		SimpleAnimationController.getInstance().playAnimationAt( SimpleAnimationController.AnimationType.EnemyMuzzle, "enemy_muzzle", mFirePosition, bulletAngle, 1.0f);
		AudioManager.playOneShot(_fireSound, getCenter(), true);
	}

	public void onEvent(AnimationState state, int trackIndex, Spine.Event e){
		switch( e.Data.Name ){
			case "fire":
				mCanFire = true;
			break;
		}
	}

	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer){
		base.onUpdateSkeleton(skeletonRenderer);

		if( mLifeState != LifeState.Living ){
			return;
		}

		Vector3 renderScale = _renderObject.transform.localScale;
		// While moving, the sprite faces its horizontal velocity and keeps its old facing when
		// that velocity is near zero. While attacking, it faces the target.
		if( mFloaterState != FloaterState.Attacking ){
			if( !Utils.approximately(mRigidbody.velocity.x, 0.0f, 0.00001f) ){
				renderScale.x = Mathf.Abs(renderScale.x)*Mathf.Sign(mRigidbody.velocity.x);
			}
		}
		else{
			renderScale.x = Mathf.Abs(renderScale.x)*Mathf.Sign(mTargetPos.x - transform.position.x);
		}
		_renderObject.transform.localScale = renderScale;

		Bone bone = mSkeletonAnimation.skeleton.FindBone("nozzle");
		if( bone != null ){
			float angle = 0.0f;
			if( mFloaterState == FloaterState.Attacking ){
				angle = Utils.getAngleForTarget( _renderObject, bone, mTargetPos );
			}

			bone.Rotation = angle;
			// Bone rotation is local, so subtracting the parent's world rotation turns the world
			// aim angle into the bone's own angle.
			bone.Rotation -= bone.Parent.WorldRotation;
		}

		bone = mSkeletonAnimation.skeleton.FindBone("weapon");
		if( bone != null ){
			Vector3 bonePosition = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0.0f));
			// The weapon bone's world position becomes the muzzle point, keeping the z offset set
			// in Start.
			bonePosition.z = mFirePosition.z;
			mFirePosition = bonePosition;
		}
	}
}
