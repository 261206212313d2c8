/*
 * An enemy that patrols the ground and, when it finds a player or takes a bullet, winds up and
 * rolls toward that side until it hits a wall or its roll time ends. updateLiving runs one step of
 * a four-state machine each frame (Walking, Alert, Rolling, HitWall). Spine animation-complete
 * callbacks drive the Alert to Rolling and HitWall to Walking changes, so they rely on RollStart
 * and RollEnd not looping. mTimeLeft is shared: in Alert it counts the vulnerable window, in
 * Rolling the time left to roll. Damage gets through only when isVulnerable allows it.
 */
using UnityEngine;

public class WalkerRoll : EnemySkeleton {

	public float WalkAnimationVelocityScale = 1f;

	public AudioClip _rollStartSound;
	public AudioClip _rollLoopSound;

	public PlayerDetect _playerDetect;
	public ParticleSystem _rollParticles;

	public float WalkXVelocity;
	public float WalkForce;

	public float RollXVelocity;
	public float RollForce;
	public float RollTime;
	public Vector2 WallHitThrowForce;

	public bool IgnoreGroundCheck;
	public bool IgnoreVisibilityCheck;

	public float VulnerableTimeWhileClosing;

	/// <summary>
	/// Horizontal direction of travel, +1 or -1. It starts from the sign of the render object's x
	/// scale, and Mathf.Sign gives +1 for zero.
	/// </summary>
	private float mSide;
	/// <summary>
	/// Copy of IgnoreGroundCheck taken in Start. updateWalking reads only this copy, so changing
	/// the public field later has no effect.
	/// </summary>
	private bool mIgnoreGroundCheck;

	private WalkerRollState mWalkerRollState;

	private float mTimeLeft;

	/// <summary>
	/// Set true only when RollEnd completes in HitWall; updateHitWall waits for it before going
	/// back to walking.
	/// </summary>
	private bool mHitAnimationDone;

	private AudioSource mRollLoopSource;

	private enum AnimationType {
		Walking,
		Idle,
		RollStart,
		Rolling,
		RollEnd
	}

	private enum WalkerRollState {
		Walking,
		Alert,
		Rolling,
		HitWall
	}

	protected override void Start() {
		base.Start();
		// The loop source is created once and stopped at once, so it plays only when playRollSound
		// schedules it. OnDestroy releases it.
		mRollLoopSource = AudioManager.createLoopedSource(_rollLoopSound);
		mRollLoopSource.Stop();
		_rollParticles.enableEmission = false;
		mIgnoreGroundCheck = IgnoreGroundCheck;

		mSide = Mathf.Sign(_renderObject.transform.localScale.x);
		mWalkerRollState = WalkerRollState.Walking;
		setAnimation((int)AnimationType.Idle);
	}

	protected override void OnDestroy() {
		AudioManager.destroyLoopedSource(mRollLoopSource);
		base.OnDestroy();
	}

	protected override void updateLiving() {
		switch (mWalkerRollState) {
			case WalkerRollState.Walking:
				updateWalking();
				break;
			case WalkerRollState.Alert:
				updateAlert();
				break;
			case WalkerRollState.Rolling:
				updateRolling(); 
				break;
			case WalkerRollState.HitWall:
		    	updateHitWall();
		    	break;
		}

		// Facing follows the rigidbody's x velocity, not mSide. It is skipped near zero speed, so
		// the enemy keeps its facing while standing.
		updateDirectionBasedOnVelocity();
		base.updateLiving();
	}

	private void updateWalking() {
		BoxCollider2D collider = (BoxCollider2D)mMainCollider;

		// Walking logic acts only when grounded and not rising (y velocity under 0.1). Airborne
		// frames leave movement to physics.
		if (Utils.isTouchingGround(collider)) {
			if (mRigidbody.velocity.y < 0.1f) {

				// Layer mask of ground plus Player, passed to the visible-player search.
				int mask = 1 << Utils.GroundLayer | (1 << LayerMask.NameToLayer("Player"));

				PlayerController player = null;
				if (IgnoreVisibilityCheck) {
					player = _playerDetect.getClosestPlayer(getCenter());
				}
				else {
					player = _playerDetect.getClosestVisiblePlayer(getCenter(), mask);
				}

				if (player != null) {
					startRolling(player.getCenterPos());
				}
				else {
					bool touchingWall = Utils.isTouchingWall(collider, mSide);
					bool hasGround = Utils.hasGround(collider, mSide);
					
					// Turns around at a wall, or at a ledge with no ground ahead unless the ground
					// check is ignored.
					if (touchingWall || (!mIgnoreGroundCheck && !hasGround)) {
						mSide = -mSide;
					}

					// Force and speed cap both scale with speedMultiplier. For example,
					// WalkXVelocity 2 with multiplier 1.5 clamps x velocity to ±3.
					float force = mSide * WalkForce * mModifiersAttributes.speedMultiplier;
					mRigidbody.AddForce(new Vector2(force, 0));

					float xVelocity = WalkXVelocity * mModifiersAttributes.speedMultiplier;
					Vector2 velocity = mRigidbody.velocity;
					velocity.x = Mathf.Clamp(velocity.x, -xVelocity, xVelocity);
					mRigidbody.velocity = velocity;

					// Idle only when stopped and either the force or the cap is zero. A walker
					// stalled while still pushing keeps the Walking animation.
					if (Utils.approximately(velocity.x, 0, 0.00001f) && (Utils.approximately(force, 0, 0.00001f) || Utils.approximately(xVelocity, 0, 0.00001f))) {
						setAnimation((int)AnimationType.Idle);
					}
					else {
						setAnimation((int)AnimationType.Walking);
					}
				}
			}
		}
	}

	private void updateAlert() {
		// Only counts down the vulnerable window. The change to Rolling happens in
		// onAnimationComplete when RollStart finishes.
		mTimeLeft -= Time.deltaTime;
	}

	private void startRolling(Vector2 pos) {
		// Faces the target by comparing x with its own center. An equal x gives +1.
		mSide = pos.x < getCenter().x ? -1 : 1;
		// Velocity is zeroed so the wind-up starts from rest.
		mRigidbody.velocity = Vector2.zero;
		mWalkerRollState = WalkerRollState.Alert;
		setAnimation((int)AnimationType.RollStart);
		_rollParticles.enableEmission = true;

		mTimeLeft = VulnerableTimeWhileClosing;
		playRollSound();
	}

	/// <summary>
	/// mTimeLeft holds RollTime here, set when RollStart completed. When it runs out, the enemy
	/// enters HitWall and plays RollEnd, but gets no wall throw force.
	/// </summary>
	private void updateRolling() {	
		mTimeLeft -= Time.deltaTime;
		if (mTimeLeft <= 0) {
			_rollParticles.enableEmission = false;
			stopRollSound();

			mRigidbody.velocity = Vector2.zero;
			mWalkerRollState = WalkerRollState.HitWall;
			mHitAnimationDone = false;
			setAnimation((int)AnimationType.RollEnd);
		}
		else {
			BoxCollider2D collider = (BoxCollider2D)mMainCollider;

			if (Utils.isTouchingGround(collider)) {
				if (mRigidbody.velocity.y < 0.1f) {
					bool touchingWall = Utils.isTouchingWall(collider, mSide);
					if (touchingWall) {
						mRigidbody.velocity = Vector2.zero;
						// The throw's x is flipped against travel. With WallHitThrowForce (200,
						// 300) and mSide 1 it pushes (-200, 300), bouncing back off the wall.
						// mSide is then reversed so walking resumes away from the wall.
						Vector2 force = WallHitThrowForce;
						force.x *= -mSide;
						mRigidbody.AddForce(force);
					
						mWalkerRollState = WalkerRollState.HitWall;
						mHitAnimationDone = false;
						setAnimation((int)AnimationType.RollEnd);
						mSide = -mSide;
						
						_rollParticles.enableEmission = false;
						stopRollSound();
					}
					else {
						float force = mSide * RollForce * mModifiersAttributes.speedMultiplier;
						mRigidbody.AddForce(new Vector2(force, 0));
						
						float xVelocity = RollXVelocity * mModifiersAttributes.speedMultiplier;
						Vector2 velocity = mRigidbody.velocity;
						velocity.x = Mathf.Clamp(velocity.x, -xVelocity, xVelocity);
						mRigidbody.velocity = velocity;
					}
				}
			}
		}
	}

	private void updateHitWall() {
		BoxCollider2D collider = (BoxCollider2D)mMainCollider;
		// Returning to Walking needs RollEnd finished, ground contact and no upward motion. It
		// then runs a walking step in the same frame.
		if (mHitAnimationDone && Utils.isTouchingGround(collider) && mRigidbody.velocity.y <= 0.1f) {
		    mWalkerRollState = WalkerRollState.Walking;
		    updateWalking();
		}
	}

	private void updateDirectionBasedOnVelocity() {
		if (!Utils.approximately(mRigidbody.velocity.x, 0, 0.00001f)) {
			setFacingDirection(mRigidbody.velocity.x);
		}
	}

	/// <summary>
	/// RollStart and RollEnd play once because their completion events advance the state machine.
	/// Every other animation loops.
	/// </summary>
	protected override bool isLoopableAnimation(int animation) {
		AnimationType type = (AnimationType)animation;
		switch (type) {
			case AnimationType.RollStart:
			case AnimationType.RollEnd:
				return false;
		}

		return true;
	}
	
	protected override void setAnimation(int animation) {
		base.setAnimation(animation);
		
		if (animation == (int)AnimationType.Walking) {
			// Only the walk cycle gets the extra WalkAnimationVelocityScale on top of the base
			// time scale.
			mSkeletonAnimation.state.TimeScale = AnimationVelocityScale * WalkAnimationVelocityScale;
		}
		else {
			mSkeletonAnimation.state.TimeScale = AnimationVelocityScale;
		}
	}

	/// <summary>
	/// In Alert, the end of RollStart begins the roll with a fresh RollTime. In HitWall, the end of
	/// RollEnd switches to Idle, sets the flag and tries to resume walking at once.
	/// </summary>
	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		switch (mWalkerRollState) {
			case WalkerRollState.Walking:
				break;
		    case WalkerRollState.Alert:
		    	mWalkerRollState = WalkerRollState.Rolling;
		    	mTimeLeft = RollTime;
		    	setAnimation((int)AnimationType.Rolling);
		    	break;
		    case WalkerRollState.Rolling:
		    	break;
		    case WalkerRollState.HitWall:
		    	setAnimation((int)AnimationType.Idle);
		    	mHitAnimationDone = true;
		    	updateHitWall();
		    	break;
		}
	}

	/// <summary>
	/// Alert is vulnerable while mTimeLeft &gt; 0, Rolling never, Walking and HitWall always. For
	/// example, VulnerableTimeWhileClosing 0.3 leaves it hittable for the first 0.3 s of the
	/// wind-up.
	/// </summary>
	public override bool isVulnerable() {
		switch (mWalkerRollState) {
			case WalkerRollState.Alert:
				return mTimeLeft > 0;
			case WalkerRollState.Rolling:
				return false;
		}

		return true;
	}

	public override void dealDamage(int damage) {
		// Same vulnerability gate for damage that doesn't come through onBulletHit.
		if (mInitialized && isVulnerable()) {
			base.dealDamage(damage);
		}
	}
	
	/// <summary>
	/// Hits while invulnerable only play the invulnerable sound. A hit it survives while grounded
	/// starts a roll toward the shooter, but only from Walking or HitWall.
	/// </summary>
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		if (!mInitialized) {
			return;
		}

		if (isVulnerable()) {
			base.onBulletHit(bulletOwner, bulletPosition, damage, collider);

			if (mLifeState == LifeState.Living) {
				BoxCollider2D myCollider = (BoxCollider2D)mMainCollider;
				if (Utils.isTouchingGround(myCollider)) {
					// Target falls back from the player's center, to the owner's position, to the
					// bullet position.
					Vector2 playerPos = bulletPosition;
					if (bulletOwner != null) {
						PlayerController player = bulletOwner.GetComponent<PlayerController>();
						if (player != null) {
							playerPos = player.getCenterPos();
						}
						else {
							playerPos = bulletOwner.transform.position;
						}
					}

					switch (mWalkerRollState) {
						case WalkerRollState.Walking:
						case WalkerRollState.HitWall:
							startRolling(playerPos);
							break;
					}
				}
			}
		}
		else {
			AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition);
		}
	}

	/// <summary>
	/// Ends a roll from outside. It stops particles and sound, sets Walking directly and runs one
	/// walking step.
	/// </summary>
	public void stopRolling() {
		_rollParticles.enableEmission = false;
		stopRollSound();
		mWalkerRollState = WalkerRollState.Walking;
	    updateWalking();
	}

	private void playRollSound() {
		AudioManager.playOneShot(_rollStartSound);
		// The loop starts after the start clip's length, so it follows the one-shot.
		mRollLoopSource.PlayDelayed(_rollStartSound.length);
	}

	private void stopRollSound() {
		mRollLoopSource.Stop();
	}

	/// <summary>
	/// A scream cancels Alert or Rolling into HitWall with RollEnd. In every state that passes the
	/// guard, it then sets the sender's kickback velocity, with x pointing away from the sender,
	/// and detaches moving platforms.
	/// </summary>
	public override void onScreamReached(PlayerController sender) {
		if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) {
			return;
		}

		switch (mWalkerRollState) {
			case WalkerRollState.HitWall:
				mWalkerRollState = WalkerRollState.HitWall;
				break;
			case WalkerRollState.Alert:
			case WalkerRollState.Rolling:
				mWalkerRollState = WalkerRollState.HitWall;
				mHitAnimationDone = false;
				setAnimation((int)AnimationType.RollEnd);
				_rollParticles.enableEmission = false;
				stopRollSound();
				break;
			case WalkerRollState.Walking:
				break;
		}

		Vector2 fromPos = sender.getCenterPos();
		Vector2 kickback = sender.KickbackVelocity;
		kickback.x *= Mathf.Sign(getCenter().x - fromPos.x);
		mRigidbody.velocity = kickback;
		detachMovingPlatforms();
	}

	/// <summary>
	/// Counts as moving only when both the walk speed cap and the walk force are non-zero.
	/// </summary>
	public override bool isMoving() {
		return !Utils.approximately(WalkXVelocity, 0, 0.00001f) && !Utils.approximately(WalkForce, 0, 0.00001f);
	}
}
