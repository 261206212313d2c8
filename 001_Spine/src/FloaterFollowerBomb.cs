/*
 * Runs a floater that blows itself up near its target. Within BlowUpDistance it enters Attacking
 * and plays the non-looping Attack animation. When that animation completes on track 0, it spawns
 * the explosion, launches gibs and dies. A kill before the explosion starts the attack instead of
 * dying, so a killed bomb still explodes once Attack ends.
 */
using UnityEngine;
using Spine;

public class FloaterFollowerBomb: FloaterFollower{
	public GameObject _explosionPrefab;

	public float BlowUpDistance = 2.0f;

	private bool mExploded;

	protected override void Start(){
		base.Start();
		// Gibs stay disabled until blowUp turns them on just before launching them.
		mCanLaunchGibs = false;
	}

	protected override void updateMoving(){
		base.updateMoving();

		switch( mFloaterState ){
			case FloaterState.Moving:
				if( mTarget != null ){
					if( ( (Vector2)( mTarget.getHeadPos()-getCenter() ) ).sqrMagnitude <= BlowUpDistance*BlowUpDistance ){
						attack();
					}
				}
			break;

			case FloaterState.Attacking:
			break;
		}
	}

	protected override void updateAttacking(){
		updateTarget();
		// If the target is lost during the fuse, drag rises to StopDrag so the bomb slows while it
		// keeps steering.
		if( mTarget == null || mTarget.isDead() ){
			mRigidbody.drag = StopDrag;
		}

		updateMoving();
	}

	private void attack(){
		mFloaterState = FloaterState.Attacking;
		setAnimation((int)AnimationType.Attack);
	}

	protected override void playDeadAnimation(){
		mLifeState = LifeState.Dead;
	}

	protected override void updateDying(){
		if( mExploded ){
			base.updateDying();
		}
	}

	protected override void die(){
		if( !mExploded && mFloaterState != FloaterState.Attacking ){
			attack();
		}
		else if( mExploded ){
			base.die();
		}
	}

	protected override bool isLoopableAnimation(int animation){
		return animation != (int)AnimationType.Attack;
	}

	protected override void onAnimationComplete(AnimationState state, int trackIndex, int loopCount){
		if( trackIndex != 0 || mFloaterState != FloaterState.Attacking || mExploded ){
			return;
		}

		blowUp();
		die();
	}

	private void blowUp(){
		GameObject explosion = (GameObject)Instantiate(_explosionPrefab, transform.position, Quaternion.identity);
		Explosion explosionLogic = explosion.GetComponent<Explosion>();
		explosionLogic.Owner = gameObject;

		mCanLaunchGibs = true;
		launchGibs();
		mExploded = true;
	}
}
