/*
 * Makes a jumper flee from a screaming player in a short chain of hops. onScreamReached picks the
 * side and state, and onAnimationComplete flips the side once the alert ends. updateScreamReaction
 * then steps mAvoidState through Preparing, Jumping and Landing until _avoidJumpCount hops are
 * done, then returns to Idle. mJumpCount is reset on every accepted scream and on forceJump.
 */
using UnityEngine;
using Spine;

public class FrogJumperCoward : FrogJumper {
	public int _avoidJumpCount = 2;

	AvoidState mAvoidState;
	int mJumpCount;

	protected override bool isLoopableAnimation(int animation) {
		switch((AnimationType)animation) {
		case AnimationType.Alert:
		case AnimationType.Jump:
		case AnimationType.Land:
		case AnimationType.Death:
		case AnimationType.Dash:
			return false;
		};
		return true;
	}

	protected override void updateScreamReaction() {
		switch(mAvoidState) {
		case AvoidState.Preparing:
			// Hop count reached: this runs when Landing's Land animation completes and sets
			// Preparing again, so with _avoidJumpCount 2 the frog idles after the second hop
			// lands.
			if(mJumpCount >= _avoidJumpCount) {
				setState(JumperState.Idle);
			} else {
				mRigidbody.velocity = new Vector2(_jumpNormalVelocity.x * mSide, _jumpNormalVelocity.y);
				mJumpCount++;
				mAvoidState = AvoidState.Jumping;
				setAnimation((int)AnimationType.Dash);
			} break;
		case AvoidState.Jumping:
			if(Utils.isTouchingGround((BoxCollider2D)mMainCollider)) {
				if(mJumpCount < _avoidJumpCount) {
					mAvoidState = AvoidState.Preparing;
				} else {
					mAvoidState = AvoidState.Landing;
					setAnimation((int)AnimationType.Land);
				}
			}
			break;
		case AvoidState.Landing: break;
		}
	}

	public override void onScreamReached(PlayerController sender) {
		if(IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) {
			return;
		}

		switch(mJumperState) {
		case JumperState.ScreamAlert:
		case JumperState.ScreamReaction:
		case JumperState.Dead: return;
		// Caught mid-jump, the frog turns away at once with half the hop velocity. This hop is not
		// counted, so with _avoidJumpCount 2 it makes two more full hops after landing.
		case JumperState.Jumping:
			mSide = sender.getCenterPos().x - transform.position.x >= 0 ? -1 : 1;
			mRigidbody.velocity = new Vector2(_jumpNormalVelocity.x * mSide, _jumpNormalVelocity.y) * 0.5f;
			mAvoidState = AvoidState.Jumping;
			setState(JumperState.ScreamReaction);
			setAnimation((int)AnimationType.Dash);
			break;
		case JumperState.Idle:
		case JumperState.Landing:
		case JumperState.BulletHit:
			// Here the side points toward the player; the alert animation's completion flips it,
			// so the hops go away from them.
			mSide = sender.getCenterPos().x - transform.position.x >= 0 ? 1 : -1;
			mAvoidState = AvoidState.Preparing;
			setState(JumperState.ScreamAlert);
			break;
		}
		mJumpCount = 0;
		updateRenderObjectDirection();
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		switch(mJumperState) {
		case JumperState.ScreamAlert:
			mSide = -mSide;
			updateRenderObjectDirection();
			setState(JumperState.ScreamReaction);
			break;
		case JumperState.ScreamReaction:
			if(mAvoidState == AvoidState.Landing) {
				mAvoidState = AvoidState.Preparing;
			} break;
		default: base.onAnimationComplete(state, trackIndex, loopCount); break;
		}
	}

	protected override void playDeadAnimation() {
		base.playDeadAnimation();
		mLifeState = LifeState.Dead;
	}

	protected override void updateDead() {
		mShouldDestroy = true;
	}

	enum AvoidState {
		Preparing,
		Jumping,
		Landing,
	}

	public override void forceJump(float side) {
		// Negated because the alert completion flips mSide again, which leaves the hops on the
		// given side.
		mSide = -side;
		mAvoidState = AvoidState.Preparing;
		setState(JumperState.ScreamAlert);
		mJumpCount = 0;
		updateRenderObjectDirection();
	}
}
