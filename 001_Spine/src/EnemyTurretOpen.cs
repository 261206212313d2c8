/*
 * Runs a turret that fires at the closest visible player as soon as one is detected while Waiting.
 * It also answers a player's bullet by waiting a random reaction time and then firing back at the
 * shooter. Its ScreamReaction completion branch switches to the big bullet scale and velocity and
 * starts the shot count one short of ShotsAmount. willShoot blocks shooting only in Waiting.
 */
using UnityEngine;
using System;
using Spine;

public class EnemyTurretOpen: EnemyTurret{
	public float BigBulletScale;
	public float BigBulletVelocity;

	public PlayerDetect _playerDetect;
	public float DelayBeforeBigShot;
	public float MinReactionTime;
	public float MaxReactionTime;

	protected override void Start(){
		base.Start();
		setAnimation((int)AnimationType.Idle);
	}
	
	protected override void updateWaiting(){
		if( ShotsAmount > 0 ){
			if( getClosestPlayer() != null ){
				onPlayerDetected();
			}
		}
	}
	
	protected override void updateStopped(){
		mTimeLeft -= Time.deltaTime;
		if( mTimeLeft <= 0.0f ){
			mTurretState = TurretState.Waiting;
			setAnimation((int)AnimationType.Idle);
		}
	}
	
	protected override void updateBulletReaction(){
		mTimeLeft -= Time.deltaTime;
		if( mTimeLeft <= 0.0f ){
			mTurretState = TurretState.Firing;
			mShotsFired = 0;
			mTimeLeft = 0.0f;
			startFireAnimation();
		}
	}
	
	protected override void updateScreamReaction(){
		
	}

	private PlayerController getClosestPlayer(){
		int layerMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Player"));
		return _playerDetect.getClosestVisiblePlayer(_firePosition.position, layerMask);
	}

	protected virtual void onPlayerDetected(){
		startFiring();
	}

	private void startFiring(){
		mTurretState = TurretState.Firing;
		mShotsFired = 0;

		PlayerController targetPlayer = getClosestPlayer();
		// If no visible player remains by the time of this call, the turret goes back to Waiting
		// without starting the fire animation.
		if( targetPlayer == null ){
			mTurretState = TurretState.Waiting;
		}
		else{
			setFireTarget(targetPlayer);

			mTimeLeft = 0.0f;
			startFireAnimation();
		}
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider){
		// Hits on a turret that is dead, pending destruction or uninitialized are ignored,
		// including the base hit handling.
		if( mLifeState != LifeState.Living || mShouldDestroy || !mInitialized ){
			return;
		}

		base.onBulletHit(bulletOwner, bulletPosition, damage, collider);

		if( bulletOwner == null ){
			return;
		}

		PlayerController player = bulletOwner.GetComponent<PlayerController>();
		
		// Only a bullet owned by a player starts a reaction. The turret must also have shots to
		// fire and still be living after the base handled the damage.
		if( ShotsAmount <= 0 || player == null || mLifeState != LifeState.Living ){
			return;
		}

		// A turret that is already firing or reacting keeps its target. Any other state starts a
		// reaction delay drawn from MinReactionTime to MaxReactionTime and aims at the shooter.
		switch( mTurretState ){
			case TurretState.Firing:
			case TurretState.BulletReaction:
				break;

			default:
				mTurretState = TurretState.BulletReaction;
				mTimeLeft = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
				setFireTarget(player);
			break;
		}

	}

	public override void onScreamReached(PlayerController sender){
		if( IgnorePlayerScream ){
			return;
		}

		if( mLifeState != LifeState.Living ){
			return;
		}
	}

	protected override void onAnimationComplete(AnimationState state, int trackIndex, int loopCount){
		if( mLifeState != LifeState.Living ){
			return;
		}

		switch( mTurretState ){
			case TurretState.ScreamReaction:
				mTurretState = TurretState.Firing;
				mBulletScale = BigBulletScale;
				mBulletVelocity = BigBulletVelocity;
				// The fired count starts one below the limit. For example, with ShotsAmount 5 it
				// starts at 4.
				mShotsFired = ShotsAmount - 1;
				startFireAnimation();
			break;

			default:
				base.onAnimationComplete(state, trackIndex, loopCount);
			break;
		}
	}

	/// <summary>
	/// Only ScreamReaction and Stopped retarget to the closest visible player. Firing and
	/// BulletReaction keep the target they started with.
	/// </summary>
	protected override void targetPlayer(){
		switch( mTurretState ){
			case TurretState.ScreamReaction:
			case TurretState.Stopped:{
				// During a scream reaction, retarget only while the Shoot animation plays, so the
				// Alert wind-up keeps the aim it started with.
				if( mTurretState == TurretState.ScreamReaction && !isPlayingAnimation((int)AnimationType.Shoot) ){
					break;
				}

				PlayerController targetPlayer = getClosestPlayer();
				if( targetPlayer != null ){
					setFireTarget(targetPlayer);
				}
				}break;
		}
	}

	protected override bool willShoot(){
		return mTurretState != TurretState.Waiting;
	}
}
