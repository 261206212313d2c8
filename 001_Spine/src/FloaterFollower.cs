/*
 * Abstract base for flying enemies that chase the nearest living player's head while Moving and
 * hand control to a subclass's updateAttacking while Attacking. Each living update runs the branch
 * for the current state, then the repulse check. Movement pushes the rigidbody toward mTargetPos
 * with a steering correction and caps its speed, both scaled by the speed modifier. Start loops
 * the first animation on track 1 under the animation set by setAnimation.
 */
using UnityEngine;
using Rewired;

public abstract class FloaterFollower: EnemySkeleton{
	protected enum AnimationType{
		Wings = 0,
		Idle = 1,
		Attack = 2,
		Alert = 3,
	}

	protected enum FloaterState{
		Moving,
		Attacking,
	}

	public float MoveForce;
	public float MaxVelocity;
	public float StopDrag;
	public float DirectionInverseForceMultiplier = 0.5f;

	protected FloaterState mFloaterState;
	protected PlayerController mTarget;
	protected Vector3 mTargetPos;

	protected abstract void updateAttacking();

	protected override void Start(){
		base.Start();

		mSkeletonAnimation.state.SetAnimation(1, mAnimations[0], true);

		mFloaterState = FloaterState.Moving;
		setAnimation((int)AnimationType.Idle);
	}

	protected override void updateLiving(){
		switch( mFloaterState ){
			case FloaterState.Moving:
				updateTarget();
				updateMoving();
			break;

			case FloaterState.Attacking:
				updateAttacking();
			break;
		}

		updateRepulseCheck();
	}

	protected override void playDeadAnimation(){
		base.playDeadAnimation();

		mDeathAnimationTimeLeft = DeathAnimationTime;
	}

	protected virtual void updateTarget(){
		// The floater picks a new target only when it has none or the current one died, so it
		// keeps chasing one player even if another comes closer.
		if( mTarget == null || mTarget.isDead() ){
			mTarget = getClosestPlayer();
		}

		if( mTarget != null ){
			mTargetPos = mTarget.getHeadPos();
		}
	}

	protected PlayerController getClosestPlayer(){
		float minDist = float.MaxValue;
		PlayerController target = null;

		PlayerController[] players = PlayerManager.getInstance().getPlayerList().ToArray();
		foreach( PlayerController player in players ){
			if( player.isDead() ){
				continue;
			}

			// The distance ignores z and stays squared, which ranks players the same way as true
			// distance without a square root.
			float dist = ( (Vector2)( getCenter() - player.getHeadPos() ) ).sqrMagnitude;
			if( dist < minDist ){
				minDist = dist;
				target = player;
			}
		}

		return target;
	}

	protected virtual void updateMoving(){
		Vector2 velocity = mRigidbody.velocity;

		Vector2 desiredDirection = mTargetPos - transform.position;
		Vector2 moveForce = desiredDirection.normalized * MoveForce * Time.deltaTime * mModifiersAttributes.speedMultiplier;

		// Adds a share of the gap between the push and the current velocity. For example, a push
		// of (1,0), a velocity of (0,2) and a multiplier of 0.5 add (0.5,-1), giving (1.5,-1),
		// which brakes the sideways drift.
		moveForce += (moveForce-velocity)*DirectionInverseForceMultiplier;

		mRigidbody.AddForce(moveForce);

		float maxVelocity = MaxVelocity * mModifiersAttributes.speedMultiplier;
		// The cap checks the velocity read before AddForce, so it limits the speed the body
		// already had.
		if( velocity.sqrMagnitude > maxVelocity*maxVelocity ){
			mRigidbody.velocity = velocity.normalized * maxVelocity;
		}
	}

	protected override bool isLoopableAnimation(int animation){
		switch( (AnimationType)animation ){
			case AnimationType.Attack:
			case AnimationType.Alert:
				return false;

			default:
				return true;
		}
	}

	public override bool isAirborne(){
		return true;
	}
}
