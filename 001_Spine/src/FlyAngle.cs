/*
 * A flying enemy that patrols a loop of world points, attacks a detected player and backs away
 * when crowded or when a player scream reaches it. mMoveMode drives its behaviour, and setMoveMode
 * picks the force and a fresh random speed cap for each mode. onPathReached chooses the next step:
 * a pause timer for patrolling or retreating, or a new point near the player when attacking.
 * Pathfinding results come back through onPathfindingPathReached, which rebuilds mPath from tiles
 * and returns to patrolling. Touching ground also drops it back to patrolling and asks for a new
 * path, no more often than the collision cooldown allows.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyAngle : Fly
{
	private enum MoveMode
	{
		Patrolling,
		Attacking,
		Retreating
	}

	public PlayerDetect _playerDetect;

	public Pathway _patrolPath;

	public float MinStopTimePatrolling;

	public float MaxStopTimePatrolling;

	public float StopDrag;

	public float MinPlayerDetectTime;

	public float MaxPlayerDetectTime;

	public float MinRetreatDistance;

	public float MaxRetreatDistance;

	public float MinStopTimeRetreating;

	public float MaxStopTimeRetreating;

	public float MinAttackRetreatDistance;

	public float MaxAttackRetreatDistance;

	public float MinRetreatMaxVelocity;

	public float MaxRetreatMaxVelocity;

	public float RetreatForce;

	public bool IgnoreLineOfSight;

	public float PathfindingMinCheckIntervalOnCollision;

	private float mTimeLeft;

	private Vector3[] mPatrolPath;

	private int mPathIndex;

	private Pathfinding mPathfinding;

	private MoveMode mMoveMode;

	private float mBlockPathfindingTimeLeft;

	private float mPlayerDetectTimeLeft;

	private int mSightLayerMask;

	protected override void Start()
	{
		base.Start();
		// Line-of-sight checks use only the Ground and Player layers, so ground blocks sight and
		// players can be hit.
		mSightLayerMask = 1 << UnityEngine.LayerMask.NameToLayer("Ground") | 1 << UnityEngine.LayerMask.NameToLayer("Player");
		mPathfinding = new Pathfinding();
		mPathfinding.onPathCanceled += onPathfindingPathCanceled;
		mPathfinding.onPathReached += onPathfindingPathReached;
		int pointsCount = _patrolPath.getPointsCount();
		mPatrolPath = new Vector3[pointsCount];
		for (int i = 0; i < pointsCount; i++)
		{
			mPatrolPath[i] = _patrolPath.getWorldPoint(i);
		}
		mPathIndex = 0;
		// mPatrolPath[0] is read here, so _patrolPath needs at least one point.
		addPointToPath(mPatrolPath[0]);
		setMoveMode(MoveMode.Patrolling);
	}

	protected override void onPathReached()
	{
		switch (mMoveMode)
		{
		case MoveMode.Patrolling:
			// Pause length is random within the range; updateStopped counts it down.
			mTimeLeft = UnityEngine.Random.Range(MinStopTimePatrolling, MaxStopTimePatrolling);
			break;
		case MoveMode.Attacking:
			if (mTargetPlayer != null)
			{
				Vector3 headPos = mTargetPlayer.getHeadPos();
				Vector3 centerPos = mTargetPlayer.getCenterPos();
				// Random point inside the box spanned by head and centre, at the head's depth; for
				// example head (2,5) and centre (2,3) give x 2 and y between 3 and 5.
				Vector3 vector = new Vector3(UnityEngine.Random.Range(UnityEngine.Mathf.Min(headPos.x, centerPos.x), UnityEngine.Mathf.Max(headPos.x, centerPos.x)), UnityEngine.Random.Range(UnityEngine.Mathf.Min(headPos.y, centerPos.y), UnityEngine.Mathf.Max(headPos.y, centerPos.y)), headPos.z);
				// A visible player is flown at directly; otherwise a path is requested and
				// delivered to onPathfindingPathReached.
				if (_playerDetect.isPlayerVisible(mMainCollider, mTargetPlayer, mSightLayerMask))
				{
					addPointToPath(vector);
				}
				else
				{
					getPathTo(vector);
				}
			}
			else
			{
				// With no target left, it heads to a random patrol point.
				mPath.Clear();
				getPathTo(mPatrolPath[UnityEngine.Random.Range(0, mPatrolPath.Length)]);
				setMoveMode(MoveMode.Patrolling);
			}
			break;
		case MoveMode.Retreating:
			mTimeLeft = UnityEngine.Random.Range(MinStopTimeRetreating, MaxStopTimeRetreating);
			break;
		}
	}

	protected override void updateLiving()
	{
		base.updateLiving();
		// Collision cooldown runs down every living update and may go below zero; onCollision
		// tests it against zero.
		mBlockPathfindingTimeLeft -= UnityEngine.Time.deltaTime;
	}

	protected override void updateStopped()
	{
		mTimeLeft -= UnityEngine.Time.deltaTime;
		// Drag brakes the fly while stopped; updateMovement sets it back to zero.
		mRigidbody.drag = StopDrag;
		switch (mMoveMode)
		{
		case MoveMode.Patrolling:
			if (mTimeLeft <= 0f)
			{
				// Index wraps around, so with 4 points index 3 goes back to 0.
				mPathIndex = (mPathIndex + 1) % mPatrolPath.Length;
				addPointToPath(mPatrolPath[mPathIndex]);
			}
			break;
		case MoveMode.Attacking:
			setMoveMode(MoveMode.Patrolling);
			break;
		case MoveMode.Retreating:
			if (mTimeLeft <= 0f)
			{
				// attack calls onPathReached, which falls back to patrolling if mTargetPlayer is
				// null.
				attack(mTargetPlayer);
			}
			break;
		}
	}

	protected override void updateMovement(Vector3 target)
	{
		mRigidbody.drag = 0f;
		switch (mMoveMode)
		{
		case MoveMode.Patrolling:
		{
			// Players are searched for at random intervals, not every update.
			mPlayerDetectTimeLeft -= UnityEngine.Time.deltaTime;
			if (mPlayerDetectTimeLeft <= 0f)
			{
				PlayerController playerController = null;
				playerController = ((!IgnoreLineOfSight) ? _playerDetect.getClosestVisiblePlayer(getCenter(), mSightLayerMask) : _playerDetect.getClosestPlayer(getCenter()));
				if (playerController != null)
				{
					attack(playerController);
				}
				mPlayerDetectTimeLeft = UnityEngine.Random.Range(MinPlayerDetectTime, MaxPlayerDetectTime);
			}
			break;
		}
		case MoveMode.Attacking:
		{
			List<PlayerController> playerList = _attackArea.getPlayerList();
			PlayerController playerController2 = null;
			// The first listed player is taken only when the attack area reports more than one.
			if (playerList != null && playerList.Count > 1)
			{
				playerController2 = playerList[0];
			}
			if (playerController2 != null)
			{
				retreat(playerController2, UnityEngine.Random.Range(MinAttackRetreatDistance, MaxAttackRetreatDistance));
				break;
			}
			mPlayerDetectTimeLeft -= UnityEngine.Time.deltaTime;
			if (mPlayerDetectTimeLeft <= 0f)
			{
				playerController2 = _playerDetect.getClosestVisiblePlayer(getCenter(), mSightLayerMask);
				if (playerController2 != null)
				{
					attack(playerController2);
				}
				mPlayerDetectTimeLeft = UnityEngine.Random.Range(MinPlayerDetectTime, MaxPlayerDetectTime);
			}
			break;
		}
		case MoveMode.Retreating:
			break;
		}
		// Steering force points at the target; the second term adds (desired - current velocity)
		// times DirectionInverseForceMultiplier. Example: force (10,0), velocity (0,4), multiplier
		// 0.5 gives (10,0) + (5,-2) = (15,-2).
		Vector3 center = getCenter();
		Vector2 vector = ((Vector2)(target - center)).normalized;
		Vector2 vector2 = vector * mMoveForce * mModifiersAttributes.speedMultiplier;
		Vector2 velocity = mRigidbody.velocity;
		vector2 += (vector2 - velocity) * DirectionInverseForceMultiplier;
		mRigidbody.AddForce(vector2);
		// Speed cap is scaled by the same speed multiplier as the force.
		float num = mVelocity * mModifiersAttributes.speedMultiplier;
		if (mRigidbody.velocity.sqrMagnitude > num * num)
		{
			mRigidbody.velocity = velocity.normalized * num;
		}
	}

	private void setMoveMode(MoveMode mode)
	{
		mMoveMode = mode;
		switch (mode)
		{
		// Patrolling and attacking share MoveForce and the move speed range; retreating uses its
		// own force and range.
		case MoveMode.Patrolling:
			mMoveForce = MoveForce;
			mVelocity = UnityEngine.Random.Range(MinMoveMaxVelocity, MaxMoveMaxVelocity);
			break;
		case MoveMode.Attacking:
			mMoveForce = MoveForce;
			mVelocity = UnityEngine.Random.Range(MinMoveMaxVelocity, MaxMoveMaxVelocity);
			break;
		case MoveMode.Retreating:
			mMoveForce = RetreatForce;
			mVelocity = UnityEngine.Random.Range(MinRetreatMaxVelocity, MaxRetreatMaxVelocity);
			break;
		}
	}

	private void attack(PlayerController player)
	{
		mTargetPlayer = player;
		setMoveMode(MoveMode.Attacking);
		// Clearing and calling onPathReached at once picks the first attack point right away.
		mPath.Clear();
		onPathReached();
	}

	private void retreat(PlayerController player, float distance)
	{
		mPath.Clear();
		Vector2 vector = getCenter();
		// y is forced non-negative so the retreat never heads downward; fly (0,0) and player (3,2)
		// give (-3,-2), then (-3,2), normalized about (-0.83,0.55).
		Vector2 vector2 = vector - (Vector2)player.getCenterPos();
		vector2.y = UnityEngine.Mathf.Abs(vector2.y);
		vector2.Normalize();
		addPointToPath(vector + vector2 * distance);
		setMoveMode(MoveMode.Retreating);
	}

	private void onCollision(Collision2D collision)
	{
		// Only ground contacts of a living, initialized fly count.
		if (!mInitialized || mLifeState != LifeState.Living || collision.collider == null || collision.collider.gameObject.layer != Utils.GroundLayer)
		{
			return;
		}
		switch (mMoveMode)
		{
		case MoveMode.Patrolling:
		case MoveMode.Attacking:
		case MoveMode.Retreating:
			setMoveMode(MoveMode.Patrolling);
			// A new path is asked for only when the cooldown has run out and no request is
			// pending.
			if (mBlockPathfindingTimeLeft <= 0f && !mPathfinding.isWaitingForPath())
			{
				mPath.Clear();
				getPathTo(mPatrolPath[UnityEngine.Random.Range(0, mPatrolPath.Length)]);
				mBlockPathfindingTimeLeft = PathfindingMinCheckIntervalOnCollision;
			}
			break;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		onCollision(collision);
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		onCollision(collision);
	}

	private void getPathTo(Vector2 pos)
	{
		mPathfinding.getPath(this, getCenter(), pos);
	}

	private void onPathfindingPathCanceled()
	{
	}

	private void onPathfindingPathReached(List<Pathfinding.PathfindItem> path)
	{
		mPath.Clear();
		// Half a tile is added to each tile position to reach the tile's centre; tile size comes
		// from the first item, so path must not be empty.
		Vector3 vector = new Vector3(path[0].tileMap.data.tileSize.x * 0.5f, path[0].tileMap.data.tileSize.y * 0.5f, 0f);
		int count = path.Count;
		for (int i = 0; i < count; i++)
		{
			Vector3 tilePosition = path[i].tileMap.GetTilePosition((int)path[i].x, (int)path[i].y);
			tilePosition += vector;
			// Points keep the fly's own z.
			tilePosition.z = base.transform.position.z;
			addPointToPath(tilePosition);
		}
		PathfindingUtils.smootPath(ref mPath, mMainCollider);
		setMoveMode(MoveMode.Patrolling);
	}

	public override void onScreamReached(PlayerController sender)
	{
		if (!IgnorePlayerScream && mLifeState == LifeState.Living && mInitialized)
		{
			// A scream makes it back away by a random distance.
			retreat(sender, UnityEngine.Random.Range(MinRetreatDistance, MaxRetreatDistance));
		}
	}
}
