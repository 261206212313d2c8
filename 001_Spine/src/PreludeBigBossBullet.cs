/*
 * A boss bullet that glides kinematically from its spawn position to the target given by
 * setTarget. It then waits pointing straight down until startFalling turns it into a dynamic body
 * under gravity. The owning wave line polls isWaiting and isFalling to decide when to drop it.
 */
using UnityEngine;

public class PreludeBigBossBullet : Bullet
{
	// CONFIG
	public float TimeToTarget;
	public float FallGravityScale = 1.3f;

	// RUNTIME
	private enum MoveState
	{
		MovingToTarget,
		Waiting,
		Falling
	}

	private MoveState mMoveState;
	private float mTimeLeft;
	private Vector2 mStartPos;
	private Vector2 mTarget;

	protected override void Start()
	{
		base.Start();

		mMoveState = MoveState.MovingToTarget;
		mRigidbody.isKinematic = true;
		mTimeLeft = TimeToTarget;
		// mStartPos is read here, so the spawner must position the bullet before Start runs.
		mStartPos = transform.position;
	}

	public override void fixedUpdate()
	{
		base.fixedUpdate();

		switch (mMoveState)
		{
		case MoveState.MovingToTarget:
			mTimeLeft -= Time.deltaTime;
			// The remaining-time ratio falls from 1 to 0 over TimeToTarget, and the eased factor
			// scales the offset from start to target.
			float t = EaseUtils.easeInOutSine(1f, 0f, Mathf.Clamp01(mTimeLeft / TimeToTarget));
			mRigidbody.MovePosition(mStartPos + (mTarget - mStartPos) * t);
			if (mTimeLeft <= 0f)
			{
				mMoveState = MoveState.Waiting;
				setVelocity(Vector2.zero);
				transform.eulerAngles = new Vector3(0f, 0f, -90f);
			}
			break;

		case MoveState.Waiting:
			break;

		case MoveState.Falling:
			break;
		}
	}

	public void setTarget(Vector2 target)
	{
		mTarget = target;

		Vector2 diff = (target - (Vector2)transform.position).normalized;
		float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0f, 0f, angle);
	}

	public bool isWaiting() { return mMoveState == MoveState.Waiting; }
	public bool isFalling() { return mMoveState == MoveState.Falling; }
	public void startFalling()
	{
		mMoveState = MoveState.Falling;
		mRigidbody.isKinematic = false;
		// Velocity is zeroed after setVelocity so the bullet drops from rest under
		// FallGravityScale.
		setVelocity(new Vector2(0f, -1f));
		mRigidbody.velocity = Vector2.zero;
		mRigidbody.gravityScale = FallGravityScale;
		mRigidbody.WakeUp();
	}
}
