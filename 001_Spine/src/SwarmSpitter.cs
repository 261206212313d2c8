/*
 * Drives an invulnerable walker that patrols ledges and spits flies at a detected player.
 * updateLiving switches between Waiting (patrolling), Spawning (timed bursts of flies) and
 * Paralyzed (entered when a player call reaches it). It leaves Paralyzed once its eye is back in
 * orbit. Bullets and damage do nothing to it. It dies only when its eye reports being destroyed.
 * After every skeleton update the eye is pinned to the "eye" bone unless it has been pulled out of
 * orbit.
 */
using Spine;
using System;
using UnityEngine;

public class SwarmSpitter : EnemySkeleton, PushableEyeOwner {
	public GameObject _flyPrefab;
	public PlayerDetect _playerDetect;
	public PushableEye _eye;
	public Transform _spawnPoint;
	public float MinSpawnTime;
	public float MaxSpawnTime;
	public int MinCountPerSpawn;
	public int MaxCountPerSpawn;
	public float MinTimeBetweenSpawns;
	public float MaxTimeBetweenSpawns;
	public float SpawnHorizontalVariance;
	public float SpawnMinVerticalDistance;
	public float SpawnMaxVerticalDistance;
	public float XVelocity;
	public float MoveForce;
	public float StopDrag;
	public bool IgnoreGroundCheck;

	private PlayerController mTargetPlayer;
	private float mTimeLeft;
	private int mSpawnCountLeft;
	private float mSide;

	private SpitterState mSpitterState;

	private enum AnimationType {
		Walk,
		Idle,
		Eye_Pull,
		Spit,
		Death,
	}

	private enum SpitterState {
		Waiting,
		Spawning,
		Paralyzed,
	}

	protected override void Start() {
		// setAnimation takes AnimationType values as indices, so the name table follows the enum
		// order, lowercased.
		_animationNames = Enum.GetNames( typeof(AnimationType) );
		for ( int i=_animationNames.Length-1; i >= 0; --i ) {
			_animationNames[i] = _animationNames[i].ToLower();
		}

		base.Start();
		// Starting walk direction, +1 or -1, taken from the art's horizontal flip.
		mSide = Mathf.Sign( _renderObject.transform.localScale.x );

		walk();

		_eye.setParent( this );
		mSkeletonAnimation.UpdateComplete += onUpdatedSkeleton;
	}

	private void walk() {
		mSpitterState = SpitterState.Waiting;
		setAnimation( (int)AnimationType.Idle );
	}

	protected override void updateLiving() {
		float drag = StopDrag;
		switch ( mSpitterState ) {
			case SpitterState.Waiting:
				mTargetPlayer = _playerDetect.getClosestPlayer( _spawnPoint.position );
				if ( mTargetPlayer != null ) {
					startSpawning();
				}
				else {
					updateMoving();
				}
				// No drag while patrolling, so the walking force is not damped. Spawning and
				// Paralyzed keep StopDrag, so the body slides to a halt.
				drag = 0;
				break;

			case SpitterState.Spawning:
				mTargetPlayer = _playerDetect.getClosestPlayer( _spawnPoint.position );
				if ( mTargetPlayer != null ) {
					updateSpawning();
				}
				else {
					walk();
				}
				break;

			case SpitterState.Paralyzed:
				if ( !_eye.isOutOfOrbit() ) {
					walk();
				}
				break;
		}

		// Drag is dropped in the air so falls are not slowed.
		if ( !Utils.isTouchingGround( (BoxCollider2D)mMainCollider ) ) {
			drag = 0;
		}
		mRigidbody.drag = drag;

		base.updateLiving();
	}

	private void updateMoving() {
		BoxCollider2D box = (BoxCollider2D)mMainCollider;

		if ( Utils.isTouchingGround( box ) ) {
			// Turns around at a wall, or at a ledge unless IgnoreGroundCheck is set.
			if ( Utils.isTouchingWall( box, mSide ) || (!IgnoreGroundCheck && !Utils.hasGround( box, mSide )) ) {
				mSide = -mSide;
			}

			float force = mSide*MoveForce*mModifiersAttributes.speedMultiplier;
			mRigidbody.AddForce( new Vector2( force, 0 ) );

			// Example: XVelocity 2 with a speed multiplier of 0.5 caps horizontal speed at ±1.
			float maxVelocity = XVelocity*mModifiersAttributes.speedMultiplier;
			Vector2 vel = mRigidbody.velocity;
			vel.x = Mathf.Clamp( vel.x, -maxVelocity,  maxVelocity );
			mRigidbody.velocity = vel;

			if ( Utils.approximately( vel.x, 0, 0.00001f ) ) {
				setAnimation( (int)AnimationType.Idle );
			}
			else {
				setAnimation( (int)AnimationType.Walk );
			}
		}
		// Facing is updated even in the air, as long as there is horizontal motion.
		if ( !Utils.approximately( mRigidbody.velocity.x, 0, 0.00001f ) ) {
			setFacingDirection( mRigidbody.velocity.x );
		}
	}

	private void startSpawning() {
		mSpitterState = SpitterState.Spawning;
		mSpawnState = SpawnState.Waiting;
		// Zero time makes the first burst start on the next update.
		mTimeLeft = 0;
		setAnimation( (int)AnimationType.Idle );
	}

	private enum SpawnState {
		Waiting,
		Spawning,
	}
	private SpawnState mSpawnState;
	private void updateSpawning() {
		switch ( mSpawnState ) {
			case SpawnState.Waiting:
				mTimeLeft -= Time.deltaTime;
				if ( mTimeLeft <= 0 ) {
					// The int overload of Random.Range excludes its upper bound. A count of 0 or 1
					// still spits one fly, because the decrement below is checked with <= 0.
					mSpawnCountLeft = UnityEngine.Random.Range( MinCountPerSpawn, MaxCountPerSpawn );

					mSpawnState = SpawnState.Spawning;
					// Zero time makes the first fly spit immediately; later flies wait
					// MinTimeBetweenSpawns to MaxTimeBetweenSpawns.
					mTimeLeft = 0;
					setAnimation( (int)AnimationType.Spit );
				}
				break;

			case SpawnState.Spawning:
				mTimeLeft -= Time.deltaTime;
				if ( mTimeLeft <= 0 ) {
					spawn();
					if ( --mSpawnCountLeft <= 0 ) {
						mSpawnState = SpawnState.Waiting;
						mTimeLeft = UnityEngine.Random.Range( MinSpawnTime, MaxSpawnTime );
						setAnimation( (int)AnimationType.Idle );
					}
					else {
						mTimeLeft = UnityEngine.Random.Range( MinTimeBetweenSpawns, MaxTimeBetweenSpawns );
					}
				}
				break;
		}
	}

	private void spawn() {
		GameObject temp = (GameObject)Instantiate( _flyPrefab );
		temp.transform.position = _spawnPoint.position;

		Fly fly = temp.GetComponent<Fly>();
		fly.setTargetPlayer( mTargetPlayer );

		float xOffset = UnityEngine.Random.Range( -SpawnHorizontalVariance, SpawnHorizontalVariance );
		float yDist = UnityEngine.Random.Range( SpawnMinVerticalDistance, SpawnMaxVerticalDistance );
		// The fly's first waypoint lies above the spawn point: up to SpawnHorizontalVariance to
		// either side and SpawnMinVerticalDistance to SpawnMaxVerticalDistance upward.
		fly.addPointToPath( _spawnPoint.position + new Vector3( xOffset, yDist ) );
	}

	public override bool isVulnerable() {
		return false;
	}

	public override void dealDamage( int damage ) {
	}

	public override void onBulletHit( GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider ) {
		AudioManager.playOneShot( EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition, true );
	}

	public override void onScreamReached( PlayerController sender ) {
	}

	public override void onPlayerCallReached( PlayerController sender, bool shake ) {
		// Calls are ignored unless the spitter is living, initialized and not pending destruction.
		if ( mLifeState != LifeState.Living || mShouldDestroy || !mInitialized ) {
			return;
		}

		mSpitterState = SpitterState.Paralyzed;
		setAnimation( (int)AnimationType.Eye_Pull );

		_eye.onPlayerCallReached( sender, shake );
	}

	protected override bool isLoopableAnimation( int animation ) {
		switch ( (AnimationType)animation ) {
			case AnimationType.Death: return false;
		}
		return true;
	}

	protected override void playDeadAnimation() {
		base.playDeadAnimation();

		setAnimation( (int)AnimationType.Death );
	}

	public void onEyeDestroyed( PushableEye eye ) {
		// Cleared before die so onUpdatedSkeleton stops moving the destroyed eye.
		_eye = null;
		die();
	}

	public Vector3 getEyePosition() {
		Spine.Bone bone = mSkeletonAnimation.skeleton.FindBone( "eye" );
		// Bone coordinates are in the render object's local space, so they are converted to world
		// space. The eye keeps its own depth.
		Vector3 pos = _renderObject.transform.TransformPoint( new Vector3( bone.WorldX, bone.WorldY ) );
		pos.z = _eye.transform.position.z;
		return pos;
	}

	private void onUpdatedSkeleton( SkeletonRenderer skeletonRenderer ) {
		if ( _eye != null && !_eye.isOutOfOrbit() ) {
			_eye.transform.position = getEyePosition();
		}
	}

	protected override void updateDying() {
	}

	protected override void updateDead() {
	}
}
