/*
 * Moves an eye that player calls pull away from its owner and that returns when left alone. A
 * plain call sends it toward the caller's center at that moment, while a shaking call makes it
 * shake in place or sends it back. Each matching call refreshes a MoveToPlayerTimeCheck timer, and
 * when the timer runs out the eye moves back to the owner's eye position. Catching it freezes it,
 * and destroyObject notifies the owner and marks it for destruction. Timers and movement advance
 * only when fixedUpdate is called.
 */
using UnityEngine;

public class PushableEye : Carriable
{
	private enum EyeState
	{
		Idle,
		Shaking,
		MovingToPlayer,
		MovingBack,
		Caught,
		Blown
	}
	
	/// <summary>
	/// Units per second; a move lasts its distance divided by this.
	/// </summary>
	public float MoveSpeed;
	public float MoveToPlayerTimeCheck;
	
	public GameObject _destroyParticles;
	
	private EyeState mEyeState;
	
	private PushableEyeOwner mOwner;
	private Vector2 mSrcPosition;
	private Vector2 mDstPosition;
	private float mMoveTotalTime;
	private float mMoveTimeElapsed;
	private float mTimeLeft;
	
	/// <summary>
	/// Detaches from any parent, so the world positions set by updateMove apply directly.
	/// </summary>
	public void setParent(PushableEyeOwner owner)
	{
		mOwner = owner;
		transform.parent = null;
	}
	
	public override bool canBeCatched()
	{
		return true;
	}
	
	public override bool destroyWhenCatching()
	{
		return true;
	}
	
	/// <summary>
	/// A dropped eye detaches and heads back to the owner.
	/// </summary>
	public override void drop()
	{
		transform.parent = null;
		moveBack();
	}
	
	public override void destroyObject()
	{
		mOwner.onEyeDestroyed(this);
		GameObject.Instantiate(_destroyParticles, transform.position, Quaternion.identity);
		// Blown makes shouldDestroy return true and leaves fixedUpdate with nothing to do.
		mEyeState = EyeState.Blown;
	}
	
	public override void fixedUpdate()
	{
		switch(mEyeState)
		{
		case EyeState.Idle:
			break;
		case EyeState.Shaking:
		{
			mTimeLeft -= Time.deltaTime;
			if(mTimeLeft <= 0.0f)
			{
				moveBack();
			}
		}
			break;
		case EyeState.MovingToPlayer:
		{
			mTimeLeft -= Time.deltaTime;
			if(mTimeLeft > 0.0f)
			{
				updateMove();
			}
			else
			{
				moveBack();
			}
		}
			break;
		case EyeState.MovingBack:
		{
			updateMove();
		}
			break;
		case EyeState.Caught:
			break;
		case EyeState.Blown:
			break;
		}
	}
	
	/// <summary>
	/// Eases from source to destination on a sine in-out curve over mMoveTotalTime, keeping the
	/// current z; progress is clamped, so once time is up the eye stays at the destination.
	/// </summary>
	private void updateMove()
	{
		mMoveTimeElapsed += Time.deltaTime;
		
		float prog = Mathf.Clamp01(mMoveTimeElapsed / mMoveTotalTime);
		prog = EaseUtils.easeInOutSine(0.0f, 1.0f, prog);
		
		Vector3 pos = mSrcPosition + (mDstPosition - mSrcPosition) * prog;
		pos.z = transform.position.z;
		transform.position = pos;
		
		if(mMoveTimeElapsed >= mMoveTotalTime)
		{
			onMoveFinished();
		}
	}
	
	private void onMoveFinished()
	{
		// Only a move back ends in Idle; an eye that reached the player stays there until its
		// timer expires.
		switch(mEyeState)
		{
		case EyeState.Idle:
			break;
		case EyeState.Shaking:
			break;
		case EyeState.MovingToPlayer:
			break;
		case EyeState.MovingBack:
		{
			mEyeState = EyeState.Idle;
		}
			break;
		case EyeState.Caught:
			break;
		case EyeState.Blown:
			break;
		}
	}
	
	public override void onCaught(PlayerController player)
	{
		mEyeState = EyeState.Caught;
	}
	
	private void moveTo(Vector3 pos)
	{
		mSrcPosition = transform.position;
		mDstPosition = pos;
		// A distance of 6 at MoveSpeed 3 takes 2 seconds.
		mMoveTotalTime = (mDstPosition - mSrcPosition).magnitude / MoveSpeed;
		mMoveTimeElapsed = 0.0f;
	}
	
	private void moveToPlayer(PlayerController player)
	{
		mTimeLeft = MoveToPlayerTimeCheck;
		// Targets the player's position at this moment; later plain calls only refresh the timer
		// and do not retarget.
		moveTo(player.getCenterPos());
		mEyeState = EyeState.MovingToPlayer;
	}
	
	private void moveBack()
	{
		moveTo(mOwner.getEyePosition());
		mEyeState = EyeState.MovingBack;
	}
	
	public override void onPlayerCallReached(PlayerController sender, bool shake)
	{
		if(!mInitialized)
		{
			return;
		}

		switch(mEyeState)
		{
		case EyeState.Idle:
			{
				// A shaking call while idle only shakes in place; without a further shake within
				// MoveToPlayerTimeCheck, fixedUpdate sends it back.
				if(shake)
				{
					mTimeLeft = MoveToPlayerTimeCheck;
					mEyeState = EyeState.Shaking;
				}
				else
				{
					moveToPlayer(sender);
				}
			}
			break;
		case EyeState.Shaking:
			{
				if(!shake)
				{					
					moveToPlayer(sender);
				}
				else
				{
					mTimeLeft = MoveToPlayerTimeCheck;
				}
			}
			break;
		case EyeState.MovingToPlayer:
			{
				// A shake while flying to the player sends the eye home.
				if(shake)
				{
					moveBack();
				}
				else
				{
					mTimeLeft = MoveToPlayerTimeCheck;
				}
			}
			break;
		case EyeState.MovingBack:
			{
				// A plain call during the return turns it toward the caller again; shaking does
				// nothing here.
				if(!shake)
				{
					moveToPlayer(sender);
				}
			}
			break;
		case EyeState.Caught:
			break;
		case EyeState.Blown:
			break;
		}
	}
	
	public override bool shouldDestroy()
	{
		return mEyeState == EyeState.Blown;
	}
	
	/// <summary>
	/// Any state but Idle, including Caught and Blown, counts as out of orbit.
	/// </summary>
	public bool isOutOfOrbit()
	{
		return !(mEyeState == EyeState.Idle);
	}
}
