/*
 * Moves a flying enemy toward a single target point that moveTo sets, and makes it fall and shrink
 * while it dies. Each living frame, updateLiving moves by the current velocity, checks whether the
 * target was reached or overshot, and then steers the velocity toward the target. Only the last
 * slot of the three-point path is ever filled. moveTo must run before the bug moves, because until
 * then the path index stays negative.
 */
using UnityEngine;

public class Bug : Enemy
{	
	public float MinDistanceToReach = 0.2f;
	public float MoveForce = 40;
	public float DyingFallDistancePerSecond = 4;
		
	private float mMaxSpeed;
	
	private float mMoveForce;
	private int mCurrIndex = -1; 
	private MoveType mMoveType;
	private Vector3 mLastPosition;
	
	private Vector2 mVelocity;
	
	private Vector3[] mPath;
	private int mPathIndex;
	
	protected override void Start()
	{		
		mInitialized = true;
		
		_renderObject = gameObject;
		
		mVelocity = Vector2.zero;
		mPath = new Vector3[3];
		mPathIndex = -1;
		
		DeathAnimationTime = 1.5f;
	}
		
	protected override void updateLiving () 
	{
		// A negative index means moveTo has not run yet, so the bug stays still.
		if(mPathIndex < 0)
		{
			return;
		}

		transform.position += (Vector3)(mVelocity*Time.deltaTime);
		
		if(Mathf.Abs(transform.position.x - mPath[mPathIndex].x) <= MinDistanceToReach && 
			Mathf.Abs(transform.position.y - mPath[mPathIndex].y) <= MinDistanceToReach)
		{
			mLastPosition = transform.position;
			mPathIndex++;
		}
		else
		{
			// If the direction to the target from the last waypoint and from the current position
			// point opposite ways (negative dot), the bug has passed the target and the index
			// advances.
			Vector3 i = mPath[mPathIndex];
			Vector3 next = i - mLastPosition;
			Vector3 curr = i - transform.position;
		
			if(Vector3.Dot(next.normalized, curr.normalized) < 0)
			{
				mLastPosition = transform.position;
				mPathIndex++;
			}
		}
		
		if(mPathIndex >= mPath.Length)
		{
			// Reaching index 3 clamps back to 2, so the bug keeps steering at the same target.
			onReachedTarget();
		}

		Vector2 normal = (Vector2)(mPath[mPathIndex] - transform.position);
		normal.Normalize();
		
		// Only the direction of this blend is used. With MoveForce 40 and a 0.02 s frame, each
		// frame adds 0.8 units/s of speed, capped at the speed given to moveTo.
		Vector2 tempSteering = normal*mMoveForce*Time.deltaTime;
		tempSteering += (tempSteering-mVelocity)*0.25f;
		
		mVelocity += tempSteering.normalized*mMoveForce*Time.deltaTime;
		
		if(mVelocity.sqrMagnitude > (mMaxSpeed*mMaxSpeed))
		{
			mVelocity = mVelocity.normalized * mMaxSpeed;
		}
	}
	
	private void onReachedTarget()
	{
		mPathIndex = Mathf.Min(mPathIndex, mPath.Length-1);
	}

	public int pathIndex
	{
		get { return mCurrIndex; }
		set { mCurrIndex = value; }
	}
	
	public MoveType moveType
	{
		get { return mMoveType; }
		set { mMoveType = value; }
	}
	
	public void moveTo(Vector3 pos, float speed)
	{
		mMaxSpeed = speed;
		mLastPosition = transform.position;

		mMoveForce = MoveForce;
		mPath[2] = pos;
		mPathIndex = 2;
	}
	
	protected override void updateDying()
	{
		base.updateDying();
			
		Vector3 position = transform.position;
		position.y -= DyingFallDistancePerSecond*Time.deltaTime;
		transform.position = position;

		// The ratio of time left runs from 1 to 0 over the death animation, which drives the
		// scale.
		float currValue = EaseUtils.easeInOutCirc(0f, 1f, Mathf.Clamp01(mDeathAnimationTimeLeft/DeathAnimationTime));
		transform.localScale = new Vector3(currValue, currValue, 0);
	}
	
	public override Vector3 getCenter()
	{		
		return transform.position;
	}
	
	public enum MoveType
	{
		Moving,
		Stationary
	}
}
