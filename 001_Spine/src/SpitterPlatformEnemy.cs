/*
 * A walking enemy that halts when it finds a player and fires a burst of ShotsAmount bullets at a
 * target, then stands idle until its next check. mSpitterState drives the loop: Walking stops on
 * detection; Stopped waits a random time, then startFiring locks a target and plays the attack
 * animation. Firing waits for the Spine "fire" event, which enables mCanFire and fires the first
 * shot, and updateFiring then spaces the rest. A bullet hit from a player skips the stop wait and
 * uses the shorter reaction wait instead. Each frame onUpdateSkeleton turns the body and "nozzle"
 * bone toward the target and moves _firePosition onto the "shoot" bone.
 */
using UnityEngine;
using Spine;

public class SpitterPlatformEnemy : PlatformWalker
{
	public float MinReactionTime = 0.5f;
	public float MaxReactionTime = 0.5f;
	public float BigBulletScale = 1.5f;
	public AudioClip _fireSound;
	public GameObject _bulletPrefab;
	public GameObject _powerBulletPrefab;
	public float BulletVelocity;
	public PlayerDetect _playerDetect;
	public bool _ignoreLineOfSight;
	public float MinStopTimeBeforeFire;
	public float MaxStopTimeBeforeFire;
	public float MinDelayBetweenShots;
	public float MaxDelayBetweenShots;
	public int ShotsAmount;
	public Transform _firePosition;

	protected enum SpitterState { Walking, Stopped, StoppedForReaction, Firing };
	protected SpitterState mSpitterState;
	protected float mTimeLeft;
	protected int mShotsFired;
	protected Vector3 mTarget;
	protected float mBulletScale;
	protected bool mCanFire;

	protected override void Start() {
		base.Start();
		mSkeletonAnimation.state.Event += new Spine.AnimationState.EventDelegate(onEvent);
		mSpitterState = SpitterState.Walking;
		mBulletScale = 1.0f;
	}

	protected override void updateLiving() {
		switch(mSpitterState) {
			case SpitterState.Walking:
				// Only the walking state looks for players, and a ShotsAmount of zero or less
				// disables detection entirely, so such an enemy just walks.
				if(ShotsAmount > 0 && getClosestPlayer()) {
					this.stopMoving();
					return;
				}
				base.updateLiving();
				break;
			case SpitterState.Stopped:
				mTimeLeft -= Time.deltaTime;
				if(mTimeLeft <= 0.0f) {
					startFiring();
				}
				break;
			case SpitterState.StoppedForReaction:
				mTimeLeft -= Time.deltaTime;
				if(mTimeLeft <= 0.0f) {
					startFireAnimation();
				}
				break;
			case SpitterState.Firing:
				updateFiring();
				break;
		}
	}

	/// <summary>
	/// Only the horizontal velocity is zeroed, so the enemy still falls under gravity while
	/// stopped.
	/// </summary>
	private void stopMoving() {
		mSpitterState = SpitterState.Stopped;
		if(mRigidbody != null) {
			Vector2 vel = mRigidbody.velocity;
			vel.x = 0;
			mRigidbody.velocity = vel;
		}
		mTimeLeft = UnityEngine.Random.Range(MinStopTimeBeforeFire, MaxStopTimeBeforeFire);
		setAnimation((int)AnimationType.Idle);
	}

	private void reactToPlayer(PlayerController player) {
		setFireTarget(player);

		mSpitterState = SpitterState.StoppedForReaction;
		if(mRigidbody != null) {
			Vector2 vel = mRigidbody.velocity;
			vel.x = 0;
			mRigidbody.velocity = vel;
		}
		mTimeLeft = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
		setAnimation((int)AnimationType.Idle);
	}

	/// <summary>
	/// mSide becomes -1 when the target is left of the enemy and 1 otherwise, before the render
	/// direction is refreshed.
	/// </summary>
	protected virtual void setFireTarget(PlayerController player) {
		Vector3 target = player.getCenterPos();
		mSide = target.x < transform.position.x ? -1.0f : 1.0f;
		updateRenderObjectDirection();
		mTarget = target;
	}

	protected virtual Vector3 getFireTarget() {
		return mTarget;
	}

	protected virtual PlayerController getClosestPlayer() {
		if(_ignoreLineOfSight) {
			return _playerDetect.getClosestPlayer(getCenter());
		}
		// The mask combines the Ground and Player layer bits, e.g. layers 8 and 9 give 0x300, and
		// is handed to the visibility query.
		int ignoreItemsLayer = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Player");
		return _playerDetect.getClosestVisiblePlayer(getCenter(), ignoreItemsLayer);
	}

	/// <summary>
	/// Returns to walking when no player is found at the end of the stop, so the burst counter and
	/// scale are reset first in either case.
	/// </summary>
	private void startFiring() {
		mShotsFired = 0;
		mBulletScale = 1.0f;

		PlayerController player = getClosestPlayer();
		if(player == null) {
			mSpitterState = SpitterState.Walking;
			return;
		}

		setFireTarget(player);
		startFireAnimation();
	}

	protected virtual GameObject getBulletPrefab() {
		if(_powerBulletPrefab != null && mModifiersAttributes.usePowerFire) {
			return _powerBulletPrefab;
		}
		return _bulletPrefab;
	}

	protected virtual Bullet instantiateBullet() {
		GameObject prefab = getBulletPrefab();
		// The bullet spawns 1 unit lower in z than the fire point.
		GameObject bulletObj = (GameObject)GameObject.Instantiate(prefab, _firePosition.position + new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
		bulletObj.transform.localScale = new Vector3(mBulletScale, mBulletScale, 1.0f);
		Bullet bullet = bulletObj.GetComponent<Bullet>();
		bullet.Owner = gameObject;
		// Damage is scaled and floored, e.g. 10 base damage with a 1.2 multiplier and scale 1.0
		// gives 12, while a 0.75 multiplier gives 7.
		bullet.Damage = Mathf.FloorToInt(bullet.Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);
		return bullet;
	}

	/// <summary>
	/// The delay is reset before the count check, and shots past ShotsAmount, such as from a
	/// repeated "fire" event, only bump the counter without spawning a bullet. With ShotsAmount 3
	/// the event fires shot 1 and updateFiring fires shots 2 and 3.
	/// </summary>
	protected virtual void fire() {
		mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);

		++mShotsFired;
		if(mShotsFired > ShotsAmount) {
			return;
		}
		if(!mModifiersAttributes.canFire) {
			return;
		}

		Bullet bullet = instantiateBullet();
		Vector2 dir = ((Vector2)(getFireTarget() - _firePosition.position)).normalized;
		bullet.setVelocity(dir * this.BulletVelocity);
		playFireEffect(dir);
	}

	protected virtual void playFireEffect(Vector2 direction) {
		// The -90 offset makes direction (0,1) give 0 degrees and (1,0) give -90 degrees.
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90.0f;
		SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.EnemyMuzzle, "enemy_muzzle", _firePosition.position, angle);
		AudioManager.playOneShot(_fireSound, _firePosition.position);
	}

	private void updateFiring() {
		// mCanFire stays false from startFireAnimation until the animation's "fire" event, so the
		// delay countdown only starts after the first shot.
		if(!mCanFire) {
			return;
		}
		// Shot delays shrink or stretch with speedMultiplier, e.g. a 1 second delay at multiplier
		// 0.5 takes 2 seconds.
		mTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
		if(mTimeLeft > 0.0f) {
			return;
		}
		if(mShotsFired >= ShotsAmount) {
			mBulletScale = 1.0f;
			this.stopMoving();
			return;
		}
		this.fire();
	}

	protected void startFireAnimation() {
		mSpitterState = SpitterState.Firing;
		mCanFire = false;
		setAnimation((int)AnimationType.Attacking);
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		if(mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) {
			return;
		}
		base.onBulletHit(bulletOwner, bulletPosition, damage, collider);

		// Only bullets owned by a player trigger the reaction; other owners just take the base
		// damage handling.
		if(bulletOwner == null) {
			return;
		}
		PlayerController player = bulletOwner.GetComponent<PlayerController>();
		if(ShotsAmount <= 0 || player == null || mLifeState != LifeState.Living) {
			return;
		}

		// A hit while already reacting or firing is ignored, so it cannot restart a burst in
		// progress.
		switch(mSpitterState) {
			case SpitterState.StoppedForReaction:
			case SpitterState.Firing:
				return;
			default:
				break;
		}

		mBulletScale = 1.0f;
		reactToPlayer(player);
		// The counter is reset here because the reaction path goes straight to startFireAnimation
		// without passing through startFiring.
		mShotsFired = 0;
	}

	/// Called if a player screams and the enemy hears it.
	public override void onScreamReached(PlayerController sender) {
		if(IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) {
			return;
		}
	}

	protected virtual bool shouldPointAtTarget() {
		return true;
	}

	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer) {
		base.onUpdateSkeleton(skeletonRenderer);
		if(mLifeState != LifeState.Living) {
			return;
		}

		bool shouldPoint = shouldPointAtTarget();
		Vector3 renderScale = _renderObject.transform.localScale;
		if(mSpitterState != SpitterState.Walking) {
			if(shouldPoint) {
				// While firing the target stays fixed so every shot in the burst goes to the point
				// locked at startFiring or the last reaction; other stopped states keep tracking
				// the closest player.
				if(mSpitterState != SpitterState.Firing) {
					PlayerController player = getClosestPlayer();
					if(player != null) {
						setFireTarget(player);
					}
				}
				renderScale.x = Mathf.Abs(renderScale.x) * Mathf.Sign(getFireTarget().x - transform.position.x);
			}
		}
		else if(mRigidbody != null) {
			// Near-zero horizontal speed keeps the previous facing instead of flipping on a zero
			// sign.
			if(!Utils.approximately(mRigidbody.velocity.x, 0.0f, 0.00001f)) {
				renderScale.x = Mathf.Abs(renderScale.x) * Mathf.Sign(mRigidbody.velocity.x);
			}
		}
		_renderObject.transform.localScale = renderScale;

		if(shouldPoint) {
			Bone targetBone = mSkeletonAnimation.skeleton.FindBone("nozzle");
			if(targetBone != null) {
				float rot = 0.0f;
				if(mSpitterState != SpitterState.Walking) {
					// While walking the nozzle is reset to rotation 0.
					rot = Utils.getAngleForTarget(_renderObject, targetBone, getFireTarget());
				}
				targetBone.Rotation = rot;
				// Subtracting the parent's world rotation turns the world-space aim angle into the
				// bone's local rotation.
				targetBone.Rotation -= targetBone.Parent.WorldRotation;
			}

			targetBone = mSkeletonAnimation.skeleton.FindBone("shoot");
			if(targetBone != null) {
				// The shoot bone's skeleton coordinates are turned into world space through the
				// render object, and the fire point's own z is kept.
				Vector3 newPos = _renderObject.transform.TransformPoint(new Vector3(targetBone.WorldX, targetBone.WorldY, 0.0f));
				newPos.z = _firePosition.position.z;
				_firePosition.position = newPos;
			}
		}
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		base.onAnimationComplete(state, trackIndex, loopCount);
		if(mLifeState != LifeState.Living) {
			return;
		}
		switch(mSpitterState) {
			// Once the attack animation ends mid-burst, idle plays while updateFiring times the
			// remaining shots.
			case SpitterState.Firing:
				setAnimation((int)AnimationType.Idle);
				break;
			default:
				break;
		}
	}

	protected virtual void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
		switch(e.Data.Name) {
			case "fire":
				mCanFire = true;
				fire();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Every non-walking state reports not moving, regardless of the base class's answer.
	/// </summary>
	public override bool isMoving() {
		switch(mSpitterState) {
			case SpitterState.Stopped:
			case SpitterState.StoppedForReaction:
			case SpitterState.Firing:
				return false;
			default:
				break;
		}
		return base.isMoving();
	}

	protected override void updateDirectionBasedOnVelocity() {
	}
}
