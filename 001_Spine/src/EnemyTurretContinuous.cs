/*
 * Runs a fixed-angle turret that watches for a visible player and then plays Alert in the Stopped
 * state. When Alert completes it fires bursts of ShotsAmount shots, with a StopTimeAfterFire pause
 * between bursts. It goes back to Waiting once no player has been seen for FiringMinimumTime. Its
 * aim never follows the player, and it takes damage only while Firing.
 */
using UnityEngine;
using Spine;

public class EnemyTurretContinuous: EnemyTurret{
	public PlayerDetect _playerDetect;
	public float _fireAngle;

	public float FiringMinimumTime = 1.0f;

	private float mShootTimeLeft;
	private float mStopTimeLeft;

	protected override void Start(){
		base.Start();

		setAnimation((int)AnimationType.Idle2);

		// Subtracting 90 degrees makes a _fireAngle of 0 point down. For example, 30 gives -60
		// degrees and a direction of (0.5, -0.866), which is rotated by the transform and placed 5
		// units from the center.
		float fireAngle = (-90.0f+_fireAngle)*Mathf.Deg2Rad;
		Vector3 direction = new Vector2( Mathf.Cos( fireAngle ), Mathf.Sin( fireAngle ) );
		direction = base.transform.TransformDirection( direction );
		mTarget = getCenter() + direction * 5.0f;
	}

	protected override void updateWaiting(){
		if( ShotsAmount > 0 ){
			if( getClosestPlayer() != null ){
				onPlayerDetected();
			}
		}
	}
	
	protected override void updateFiring(){
		mStopTimeLeft -= Time.deltaTime;
		mShootTimeLeft -= Time.deltaTime;
		mTimeLeft -= Time.deltaTime;
		// All three timers tick every frame. A shot or a burst change waits until the fire flag is
		// set and both the shot timer and the post-burst pause have run out.
		if( mCanFire && mStopTimeLeft <= 0.0f && mTimeLeft <= 0.0f ){
			if( mShotsFired >= ShotsAmount ){
				mShotsFired = 0;
				mStopTimeLeft = StopTimeAfterFire;
				setAnimation((int)AnimationType.Idle);
			}
			else{
				startFireAnimation();
			}

			// A visible player refills the grace timer. Only after the timer drains with no player
			// seen does the turret drop back to Waiting with Idle2.
			if( getClosestPlayer() != null ){
				mShootTimeLeft = FiringMinimumTime;
			}
			else if( mShootTimeLeft <= 0.0f ){
				setAnimation((int)AnimationType.Idle2);
				mTurretState = TurretState.Waiting;
			}
		}
	}
	
	protected override void updateStopped(){
		//do nothing...
	}
	
	protected override void updateBulletReaction(){
		//do nothing...
	}
	
	protected override void updateScreamReaction(){
		//do nothing...
	}

	protected override void targetPlayer(){
		
	}
	
	protected override bool willShoot(){
		return true;
	}

	protected override void onAnimationComplete(AnimationState state, int trackIndex, int loopCount){
		if( mLifeState != LifeState.Living ){
			return;
		}

		switch( mTurretState ){
			case TurretState.Stopped:
				mTurretState = TurretState.Firing;
				mShotsFired = 0;
				// Zeroing mTimeLeft keeps leftover time from delaying the first transition after
				// Alert completes.
				mTimeLeft = 0.0f;
				startFireAnimation();
			break;

			default:
				base.onAnimationComplete(state, trackIndex, loopCount);
			break;
		}

	}

	private PlayerController getClosestPlayer(){
		int layerMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Player"));
		return _playerDetect.getClosestVisiblePlayer(_firePosition.position, layerMask);
	}

	private void onPlayerDetected(){
		mTurretState = TurretState.Stopped;
		setAnimation((int)AnimationType.Alert);
		mShootTimeLeft = FiringMinimumTime;
	}

	public override bool isVulnerable(){
		switch( mTurretState ){
			case TurretState.Firing:
				return true;
		}
		return false;
	}

	public override void dealDamage(int damage){
		if( isVulnerable() ){
			base.dealDamage(damage);
		}
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider){
		if( isVulnerable() ){
			base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		}
		else{
			AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition, true);
		}
	}
}
