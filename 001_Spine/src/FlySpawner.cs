/*
 * A ground enemy that walks back and forth and spawns flies while a player is near; it can't be
 * damaged. mSpawnerState runs Waiting (walking), then Alerted when a player is detected, then
 * Spawning once the alert animation ends, and back to walking when no player is found. A scream
 * opens it: Opening, then Opened for a random time, then Closing and back to walking. A player
 * call without shake while Opening or Opened releases _heart and kills it. Animation numbers
 * passed to setAnimation are AnimationType values.
 */
using UnityEngine;

public class FlySpawner : EnemySkeleton
{
	private enum AnimationType
	{
		Walking,
		Idle,
		Exposed,
		Closed,
		Spit,
		Alert,
		Dying
	}

	private enum SpawnerState
	{
		Waiting,
		Alerted,
		Spawning,
		Opening,
		Opened,
		Closing
	}

	public GameObject _flyPrefab;

	public PlayerDetect _playerDetect;

	public Transform _spawnPoint;

	public float MinNormalSpawnTime;

	public float MaxNormalSpawnTime;

	public float MinOpenTime;

	public float MaxOpenTime;

	public float XVelocity;

	public float MoveForce;

	public float StopDrag;

	public bool IgnoreGroundCheck;

	public GameObject _heart;

	private PlayerController mTargetPlayer;

	private float mSpawnTimeLeft;

	private float mTimeLeft;

	private float mSide;

	private SpawnerState mSpawnerState;

	protected override void Start()
	{
		base.Start();
		_heart.SetActive(false);
		mSpawnTimeLeft = 0f;
		// Starting walk direction follows the sign of the render object's x scale.
		mSide = UnityEngine.Mathf.Sign(_renderObject.transform.localScale.x);
		walk();
	}

	private void walk()
	{
		mSpawnerState = SpawnerState.Waiting;
		setAnimation(1);
	}

	protected override void updateLiving()
	{
		// StopDrag is the default; walking and being airborne both use zero drag.
		float drag = StopDrag;
		switch (mSpawnerState)
		{
		case SpawnerState.Waiting:
			updateMoving();
			drag = 0f;
			break;
		case SpawnerState.Spawning:
			mTargetPlayer = _playerDetect.getClosestPlayer(_spawnPoint.position);
			if (mTargetPlayer != null)
			{
				updateSpawning();
			}
			else
			{
				walk();
			}
			break;
		case SpawnerState.Opened:
			// Open time runs faster with a higher speed multiplier.
			mTimeLeft -= UnityEngine.Time.deltaTime * mModifiersAttributes.speedMultiplier;
			if (mTimeLeft <= 0f)
			{
				close();
			}
			break;
		}
		if (!Utils.isTouchingGround((BoxCollider2D)mMainCollider))
		{
			drag = 0f;
		}
		mRigidbody.drag = drag;
		base.updateLiving();
	}

	private void updateMoving()
	{
		mTargetPlayer = _playerDetect.getClosestPlayer(_spawnPoint.position);
		if (mTargetPlayer != null)
		{
			mSpawnerState = SpawnerState.Alerted;
			setAnimation(5);
			return;
		}
		BoxCollider2D boxCollider2D = (BoxCollider2D)mMainCollider;
		if (Utils.isTouchingGround(boxCollider2D))
		{
			// It turns around at a wall or, unless IgnoreGroundCheck is set, at a ledge.
			if (Utils.isTouchingWall(boxCollider2D, mSide) || (!IgnoreGroundCheck && !Utils.hasGround(boxCollider2D, mSide)))
			{
				mSide = 0f - mSide;
			}
			float num = mSide * MoveForce * mModifiersAttributes.speedMultiplier;
			mRigidbody.AddForce(new Vector2(num, 0f));
			float num2 = XVelocity * mModifiersAttributes.speedMultiplier;
			Vector2 velocity = mRigidbody.velocity;
			// Horizontal speed is clamped; XVelocity 2 with multiplier 1.5 allows -3 to 3.
			velocity.x = UnityEngine.Mathf.Clamp(velocity.x, 0f - num2, num2);
			mRigidbody.velocity = velocity;
			if (Utils.approximately(velocity.x, 0f))
			{
				setAnimation(1);
			}
			else
			{
				setAnimation(0);
			}
		}
		if (!Utils.approximately(mRigidbody.velocity.x, 0f))
		{
			setFacingDirection(mRigidbody.velocity.x);
		}
	}

	private void updateSpawning()
	{
		mSpawnTimeLeft -= UnityEngine.Time.deltaTime * mModifiersAttributes.speedMultiplier;
		// The timer is set to zero on entering Spawning, so the first fly comes at once.
		if (!(mSpawnTimeLeft > 0f))
		{
			spawn();
			mSpawnTimeLeft = UnityEngine.Random.Range(MinNormalSpawnTime, MaxNormalSpawnTime);
		}
	}

	private void spawn()
	{
		GameObject gameObject = Object.Instantiate(_flyPrefab);
		gameObject.transform.position = _spawnPoint.position;
		Fly component = gameObject.GetComponent<Fly>();
		component.setTargetPlayer(mTargetPlayer);
		// The spawned fly's first point lies 0.5 to 1 above the spawn point and up to 1 to either
		// side.
		component.addPointToPath(_spawnPoint.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0.5f, 1f)));
	}

	public override bool isVulnerable()
	{
		// Always false, so dealDamage never applies damage and bullets only play the invulnerable
		// sound.
		return false;
	}

	public override void dealDamage(int damage)
	{
		if (isVulnerable())
		{
			base.dealDamage(damage);
		}
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		if (isVulnerable())
		{
			base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		}
		else
		{
			AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition);
		}
	}

	public override void onScreamReached(PlayerController sender)
	{
		if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		switch (mSpawnerState)
		{
		case SpawnerState.Waiting:
		case SpawnerState.Alerted:
		case SpawnerState.Spawning:
		case SpawnerState.Closing:
			open();
			break;
		case SpawnerState.Opened:
			// Another scream while open restarts the open timer.
			mTimeLeft = UnityEngine.Random.Range(MinOpenTime, MaxOpenTime);
			break;
		}
		mTargetPlayer = sender;
	}

	public override void onPlayerCallReached(PlayerController sender, bool shake)
	{
		if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized || shake)
		{
			return;
		}
		switch (mSpawnerState)
		{
		case SpawnerState.Waiting:
		case SpawnerState.Alerted:
		case SpawnerState.Spawning:
		case SpawnerState.Closing:
			break;
		case SpawnerState.Opening:
		case SpawnerState.Opened:
			// Unparenting lets the heart remain when the spawner is gone.
			_heart.transform.parent = null;
			_heart.SetActive(true);
			die();
			break;
		}
	}

	private void open()
	{
		mSpawnerState = SpawnerState.Opening;
		setAnimation(2);
	}

	private void close()
	{
		mSpawnerState = SpawnerState.Closing;
		setAnimation(3);
	}

	protected override bool isLoopableAnimation(int animation)
	{
		switch ((AnimationType)animation)
		{
		// Exposed, Closed and Dying play once; the rest loop.
		case AnimationType.Exposed:
		case AnimationType.Closed:
		case AnimationType.Dying:
			return false;
		default:
			return true;
		}
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		// State changes stop once it is no longer living.
		if (mLifeState != LifeState.Living)
		{
			return;
		}
		switch (mSpawnerState)
		{
		case SpawnerState.Alerted:
			mSpawnerState = SpawnerState.Spawning;
			mSpawnTimeLeft = 0f;
			setAnimation(4);
			break;
		case SpawnerState.Opening:
			mTimeLeft = UnityEngine.Random.Range(MinOpenTime, MaxOpenTime);
			mSpawnerState = SpawnerState.Opened;
			break;
		case SpawnerState.Closing:
			walk();
			break;
		}
	}

	protected override void playDeadAnimation()
	{
		base.playDeadAnimation();
		setAnimation(6);
	}

	protected override void updateDying()
	{
	}

	protected override void updateDead()
	{
	}
}
