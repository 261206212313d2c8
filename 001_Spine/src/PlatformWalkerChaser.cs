/*
 * Extends the walker with a chase: one detector starts it and a separate chase detector keeps it
 * going. In Normal it walks with its cached normal settings; a player ahead starts Chasing with
 * randomly raised speed and force, while a player behind starts Stopping. Stopping brakes with
 * random drag until horizontal speed is nearly zero, then turns toward a chase-visible player or
 * goes back to Normal. setChaserState overwrites the base movement fields, so Awake must cache the
 * normal values before any state change.
 */
using System;
using UnityEngine;

public class PlatformWalkerChaser : PlatformWalker
{
	private enum ChaserState
	{
		Normal,
		Chasing,
		Stopping
	}
	
	/// <summary>
	/// _playerDetect starts a chase from Normal; _playerChaseDetect is used while chasing and when
	/// deciding after a stop.
	/// </summary>
	public PlayerDetect _playerDetect;
	public PlayerDetect _playerChaseDetect;
	
	public float MinChaseMoveForce;
	public float MaxChaseMoveForce;
	
	public float MinChaseXVelocity;
	public float MaxChaseXVelocity;
	
	public bool ChaseIgnoreGroundCheck;
	public float ChaseTime;
	
	public float MinStopDrag;
	public float MaxStopDrag;
	
	private ChaserState mChaserState;
	
	private float mNormalWalkAnimationVelocityScale;
	private float mNormalXVelocity;
	private float mNormalMoveForce;
	private bool mNormalIgnoreGroundCheck;
	
	private float mTimeLeft;
	
	protected override void Awake()
	{
		base.Awake();
		
		mNormalWalkAnimationVelocityScale = WalkAnimationVelocityScale;
		mNormalMoveForce = MoveForce;
		mNormalXVelocity = XVelocity;
		mNormalIgnoreGroundCheck = IgnoreGroundCheck;
		mChaserState = ChaserState.Normal;
	}
	
	protected override void updateLiving()
	{
		PlayerController player = null;
		int mask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Player");
		
		switch(mChaserState)
		{
		case ChaserState.Normal:
		{
			player = _playerDetect.getClosestVisiblePlayer(getCenter(), mask);
			
			if(player != null)
			{
				mTimeLeft = ChaseTime;
				
				// A player at equal x counts as +1.
				float dir = getReferenceDirection(player.getCenterPos().x);
				if(!Utils.approximately(dir, mSide, 0.00001f))
				{
					setChaserState(ChaserState.Stopping);
				}
				else
				{
					setChaserState(ChaserState.Chasing);
				}
			}
			
			base.updateLiving();
		}
			break;
		case ChaserState.Chasing:
			// The timer is refreshed while a player stays visible ahead; a player behind triggers
			// Stopping at once, and losing sight lets the chase end after ChaseTime seconds.
			mTimeLeft -= Time.deltaTime;
			
			player = _playerChaseDetect.getClosestVisiblePlayer(getCenter(), mask);
			if(player != null)
			{
				float dir = getReferenceDirection(player.getCenterPos().x);
				if(!Utils.approximately(dir, mSide, 0.00001f))
				{
					setChaserState(ChaserState.Stopping);
				}
				else
				{
					mTimeLeft = ChaseTime;
				}
			}
			else
			{
				if(mTimeLeft <= 0.0f)
				{
					setChaserState(ChaserState.Stopping);
				}
			}
			
			base.updateLiving();
			break;
		case ChaserState.Stopping:
		
			// Stopping skips the base living update, so the body only slows under drag until its x
			// speed is nearly zero.
			if(Utils.approximately(mRigidbody.velocity.x, 0.0f))
			{
				mRigidbody.velocity = Vector2.zero;
				
				player = _playerChaseDetect.getClosestVisiblePlayer(getCenter(), mask);
				if(player != null)
				{
					mSide = getReferenceDirection(player.getCenterPos().x);
					updateRenderObjectDirection();
					
					setChaserState(ChaserState.Chasing);
				}
				else
				{
					setChaserState(ChaserState.Normal);
				}
			}
			break;
		}
	}

	protected override void updateDirectionBasedOnVelocity()
	{
		setFacingDirection(mSide);
	}

	/// <summary>
	/// A direction change while chasing ends the chase; when it was not caused by a wall, mSide is
	/// also flipped here.
	/// </summary>
	protected override void onChangedDirection(bool wall)
	{
		switch(mChaserState)
		{
		case ChaserState.Normal:
		{
		}
			break;
		case ChaserState.Chasing:
			setChaserState(ChaserState.Normal);
			
			if(!wall)
			{
				mSide = -mSide;
			}
			break;
		case ChaserState.Stopping:
			break;
		}
	}
	
	/// <summary>
	/// Returns +1 or -1 for x right or left of the center, and +1 when equal.
	/// </summary>
	private float getReferenceDirection(float x)
	{
		Vector3 pos = getCenter();
		return Mathf.Sign(x - pos.x);
	}
	
	private void setChaserState(ChaserState chaserState)
	{
		mChaserState = chaserState;
		
		switch(chaserState)
		{
		case ChaserState.Normal:
		{
			XVelocity = mNormalXVelocity;
			MoveForce = mNormalMoveForce;
			WalkAnimationVelocityScale = mNormalWalkAnimationVelocityScale;
			mIgnoreGroundCheck = mNormalIgnoreGroundCheck;
			mRigidbody.drag = 0.0f;
		}
			break;
		case ChaserState.Chasing:
		{
			XVelocity = UnityEngine.Random.Range(MinChaseXVelocity, MaxChaseXVelocity);
			MoveForce = UnityEngine.Random.Range(MinChaseMoveForce, MaxChaseMoveForce);
			
			// Walk animation speed scales with chase speed: normal XVelocity 2, scale 1 and chase
			// XVelocity 5 give 2.5. A zero normal velocity keeps the normal scale, avoiding a
			// division by zero.
			WalkAnimationVelocityScale = Utils.approximately(mNormalXVelocity, 0.0f) ? mNormalWalkAnimationVelocityScale : (XVelocity * mNormalWalkAnimationVelocityScale / mNormalXVelocity);
			
			mIgnoreGroundCheck = ChaseIgnoreGroundCheck;
			mRigidbody.drag = 0.0f;
			mTimeLeft = ChaseTime;
		}
			break;
		case ChaserState.Stopping:
		{
			BoxCollider2D collider = (BoxCollider2D)mMainCollider;
			if(Utils.isTouchingGround(collider))
			{
				// Braking drag is set only on the ground; in the air drag keeps its previous
				// value.
				mRigidbody.drag = UnityEngine.Random.Range(MinStopDrag, MaxStopDrag);
			}
			
			setAnimation(1);
		}
			break;
		}
	}
	
	/// <summary>
	/// A bullet hit during normal walking turns it toward the shooter's x and starts Stopping,
	/// which can lead into a chase; chasing or stopping ignores the hit for direction.
	/// </summary>
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		
		if(mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		
		switch(mChaserState)
		{
		case ChaserState.Normal:
			mSide = getReferenceDirection(bulletOwner.transform.position.x);
			setFacingDirection(mSide);
			setChaserState(ChaserState.Stopping);
			break;
		case ChaserState.Chasing:
			break;
		case ChaserState.Stopping:
			break;
		}
	}
}
