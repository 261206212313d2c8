/*
 * Keeps an enemy in place and makes it jump straight up at random intervals while it stands on the
 * ground. Intervals and gravity scale with speedMultiplier, and the jump speed is recomputed so
 * the jump keeps the same height.
 */
using UnityEngine;

public class StaticJumperEnemy : EnemySprite {
	public float MinJumpWaitTime;
	public float MaxJumpWaitTime;
	public float JumpVelocity;
	private float mTimeForJump;

	protected override void Start() {
		base.Start();
		mTimeForJump = UnityEngine.Random.Range(MinJumpWaitTime, MaxJumpWaitTime);
	}

	protected override void updateLiving() {
		if(!Utils.isTouchingGround((BoxCollider2D)mMainCollider)) {
			return;
		}

		mTimeForJump -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
		if(mTimeForJump > 0.0f) {
			return;
		}
		// The timer restarts before the canJump check, so a blocked jump waits a full new
		// interval.
		mTimeForJump = UnityEngine.Random.Range(MinJumpWaitTime, MaxJumpWaitTime);
		if(!mModifiersAttributes.canJump) {
			return;
		}

		mRigidbody.gravityScale = mModifiersAttributes.speedMultiplier;

		float jumpVel = this.JumpVelocity;
		if(Utils.approximately(mModifiersAttributes.speedMultiplier, 1.0f, 0.00001f) == false) { //will be faster or slower than this.JumpVelocity, must change it to fit gravity
			// Apex height comes from unscaled gravity, then the speed is solved for the scaled
			// gravity set just above.
			float jumpHeight = ProjectileUtils.getMaxHeightForJump(this.JumpVelocity, Physics2D.gravity.y);
			jumpVel = ProjectileUtils.getVelocityNeeded(jumpHeight, Physics2D.gravity.y * mRigidbody.gravityScale);
		}

		Vector2 vel = mRigidbody.velocity;
		vel.y = jumpVel;
		mRigidbody.velocity = vel;
	}
}
