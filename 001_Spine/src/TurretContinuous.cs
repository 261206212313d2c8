using Spine;
using UnityEngine;

public class TurretContinuous : EnemySkeleton {
	public Transform _firePosition;
	public TurretBullet[] _bullets;
	public float _closedDuration;

	private float mTimeLeft;

	private enum AnimationType {
		/// <summary>
		/// Fires several independent bullet streams from one point. Each stream has its own
		/// countdown. While Shooting, updateLiving fires every stream whose timer has run out. The
		/// Alerted, Closing and Opening states advance only in onAnimationComplete. Closed advances
		/// on a _closedDuration countdown in updateLiving. The cycle runs Alerted, Closing, Closed,
		/// Opening, then back to Shooting.
		/// </summary>
		Alert,
		Hide,
		Idle,
		Open,
		Shoot,
	}

	private enum TurretState {
		Shooting,
		Alerted,
		Opening,
		Closing,
		Closed,
	}
	private TurretState mTurretState;

	[System.Serializable]
	public class TurretBullet {
		public float initialDelay;
		public float delayBetweenShots;
		public float velocity;
		public Vector2 direction;
		public GameObject bulletPrefab;

		[HideInInspector]
		public float timeLeft;
	}

	protected override void Start() {
		base.Start();

		mTurretState = TurretState.Shooting;
		reset();
	}

	private void reset() {
		foreach ( TurretBullet bullet in _bullets ) {
			bullet.timeLeft = bullet.initialDelay;
			// Normalized in place so velocity alone sets speed: a direction of (3,4) becomes
			// (0.6,0.8), and a velocity of 5 then gives (3,4).
			bullet.direction.Normalize();
		}
	}

	protected override void updateLiving() {
		switch ( mTurretState ) {
			case TurretState.Shooting:
				updateShooting();
				break;

			case TurretState.Alerted:
				break;

			case TurretState.Opening:
				break;

			case TurretState.Closing:
				break;

			case TurretState.Closed:
				mTimeLeft -= Time.deltaTime;
				if ( mTimeLeft <= 0 ) {
					mTurretState = TurretState.Opening;
					setAnimation( (int)AnimationType.Open );
				}
				break;
		}
	}

	private void updateShooting() {
		foreach ( TurretBullet bullet in _bullets ) {
			bullet.timeLeft -= Time.deltaTime;

			if ( bullet.timeLeft <= 0 ) {
				fire( bullet.bulletPrefab, bullet.direction, bullet.velocity );
				// Overshoot is discarded, so each stream fires at most once per update.
				bullet.timeLeft = bullet.delayBetweenShots;
			}
		}
	}

	private void fire( GameObject prefab, Vector2 direction, float velocity ) {
		GameObject bullet = (GameObject)Instantiate( prefab );

		Bullet bulletScript = bullet.GetComponent<Bullet>();

		// Placed one unit nearer the camera than the fire point.
		bullet.transform.position = _firePosition.position + new Vector3( 0, 0, -1 );
		bulletScript.setVelocity( direction * velocity );
	}

	public override void onScreamReached( PlayerController sender ) {
		if ( IgnorePlayerScream ) {
			return;
		}
	}

	/// <summary>
	/// Alert, Hide and Open do not loop, so their completion is what moves the state on. In
	/// Shooting and Closed, completion is ignored.
	/// </summary>
	protected override void onAnimationComplete( Spine.AnimationState state, int trackIndex, int loopCount ) {
		switch ( mTurretState ) {
			case TurretState.Shooting: break;

			case TurretState.Opening:
				mTurretState = TurretState.Shooting;
				setAnimation( (int)AnimationType.Shoot );
				break;

			case TurretState.Alerted:
				mTurretState = TurretState.Closing;
				setAnimation( (int)AnimationType.Hide );
				break;

			case TurretState.Closing:
				mTimeLeft = _closedDuration;
				mTurretState = TurretState.Closed;
				break;

			case TurretState.Closed: break;
		}
	}

	protected override bool isLoopableAnimation( int animation ) {
		switch ( (AnimationType)animation ) {
			case AnimationType.Idle:
			case AnimationType.Shoot:
				return true;
		}
		return false;
	}

	public override void dealDamage( int damage ) {
	}

	public override Vector3 getCenter() {
		// The cast requires the main collider to be a CircleCollider2D, or an InvalidCastException
		// is thrown.
		return transform.TransformPoint( ((CircleCollider2D)mMainCollider).offset );
	}
}
