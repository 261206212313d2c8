/*
 * Drives a jumper that, after a scream, walks along the ground on its side until a player is close
 * enough to jump at, or goes back to idle on reaching a wall. forceJump starts that sequence on a
 * given side.
 */
using UnityEngine;

public class FrogJumperAggressive : FrogJumper {
	public float _moveForce;
	public float _moveMaxSpeed;
	public float _minDistanceToJumpAfterScream;

	protected override void updateScreamReaction() {
		BoxCollider2D boxCollider = (BoxCollider2D)mMainCollider;
		if(Utils.isTouchingGround(boxCollider)) {
			if(Utils.isTouchingWall(boxCollider, mSide)) {
				setState(JumperState.Idle);
			} else {
				PlayerController player = _playerDetect.getClosestPlayer(transform.position);
				float sqrDstToPlayer = player == null ? float.MaxValue : (player.getCenterPos() - transform.position).sqrMagnitude;
				// Both sides are squared, so a limit of 3 accepts squared distances up to 9. With
				// no player the distance is float.MaxValue and the frog keeps walking.
				if(sqrDstToPlayer <= _minDistanceToJumpAfterScream * _minDistanceToJumpAfterScream) {
					jumpToPlayer(player);
				} else {
					// move to player
					float moveForce = mSide * _moveForce * mModifiersAttributes.speedMultiplier;
					mRigidbody.AddForce(new Vector2(moveForce, 0));
					float maxSpeed = _moveMaxSpeed * mModifiersAttributes.speedMultiplier;
					Vector2 velocity = mRigidbody.velocity;
					velocity.x = Mathf.Clamp(velocity.x, -maxSpeed, maxSpeed);
					mRigidbody.velocity = velocity;
				}
			}
		}
	}

	public override void forceJump(float side) {
		mSide = side;
		setState(JumperState.ScreamAlert);
		updateRenderObjectDirection();
	}
}
