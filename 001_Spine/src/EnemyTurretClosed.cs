/*
 * Runs a turret that idles aimed along its local down axis and opens fire only after a player's
 * scream reaches it. The scream sets ScreamReaction and plays Alert; when Alert completes,
 * onAnimationComplete switches to Firing with the shot count reset. Bullets and damage count only
 * while firing, while reacting, or while waiting with Idle2 playing; other hits just play the
 * invulnerable sound.
 */
using UnityEngine;
using Spine;

public class EnemyTurretClosed: EnemyTurret{
	protected override void Start(){
		base.Start();

		setAnimation((int)AnimationType.Idle2);

		// The fixed aim point is 5 units along the turret's local (0,-1) from its center, so
		// rotating the turret rotates its line of fire.
		Vector3 direction = transform.TransformDirection( new Vector2( 0.0f, -1.0f ) );
		mTarget = getCenter() + direction * 5.0f;
	}
	
	protected override void updateWaiting(){
	}
	
	protected override void updateStopped(){
		mTimeLeft -= Time.deltaTime;
		if( mTimeLeft <= 0.0f ){
			mTurretState = TurretState.Waiting;
			setAnimation((int)AnimationType.Idle2);
		}
	}

	protected override void updateBulletReaction(){
		
	}
	
	protected override void updateScreamReaction(){
		
	}

	public override bool isVulnerable(){
		switch( mTurretState ){
			case TurretState.Firing:
			case TurretState.ScreamReaction:
				return true;

			case TurretState.Waiting:
				// Waiting is vulnerable only while Idle2 plays; any other animation drops out of
				// the switch and returns false.
				if( isPlayingAnimation((int)AnimationType.Idle2) ){
					return true;
				}
			break;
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

	public override void onScreamReached(PlayerController sender){
		if( IgnorePlayerScream ){
			return;
		}

		if( mLifeState != LifeState.Living ){
			return;
		}

		if( mTurretState == TurretState.ScreamReaction ){
			return;
		}

		if( !mInitialized ){
			return;
		}

		mTurretState = TurretState.ScreamReaction;
		setFireTarget(sender);
		setAnimation((int)AnimationType.Alert);
	}

	protected override void onAnimationComplete(AnimationState state, int trackIndex, int loopCount){
		if( mLifeState != LifeState.Living ){
			return;
		}

		switch( mTurretState ){
			case TurretState.ScreamReaction:
				mTurretState = TurretState.Firing;
				mShotsFired = 0;
				startFireAnimation();
			break;

			default:
				base.onAnimationComplete(state, trackIndex, loopCount);
			break;
		}
	}

	protected override void targetPlayer(){

	}

	protected override bool willShoot(){
		return true;
	}
}
