/*
 * A one-shot fly that heads for a random point between its target's head and centre. As soon as
 * _playerDetect finds any player, it deals scaled melee damage and dies; it also dies on touching
 * ground. A scream sends it away from the screamer under a separate speed cap until it reaches
 * that flee point.
 */
using UnityEngine;

public class FlyDart : Fly
{
	public PlayerDetect _playerDetect;

	public float MinFleeDistance;

	public float MaxFleeDistance;

	public float MinFleeMaxVelocity;

	public float MaxFleeMaxVelocity;

	private float mFleeVelocity;

	private bool mFleeing;

	protected override void onPathReached()
	{
		// mTargetPlayer is read without a check, so a target must be set before a path end is
		// reached.
		Vector3 headPos = mTargetPlayer.getHeadPos();
		Vector3 centerPos = mTargetPlayer.getCenterPos();
		Vector3 pos = new Vector3(UnityEngine.Random.Range(UnityEngine.Mathf.Min(headPos.x, centerPos.x), UnityEngine.Mathf.Max(headPos.x, centerPos.x)), UnityEngine.Random.Range(UnityEngine.Mathf.Min(headPos.y, centerPos.y), UnityEngine.Mathf.Max(headPos.y, centerPos.y)), headPos.z);
		addPointToPath(pos);
		// Reaching any path end also ends fleeing.
		mFleeing = false;
	}

	protected override void updateStopped()
	{
	}

	protected override void updateMovement(Vector3 target)
	{
		PlayerController playerController = _playerDetect.getClosestPlayer(getCenter());
		if (playerController != null)
		{
			// Damage is rounded; MeleeDamage 10 with multiplier 1.26 gives 12.6, so 13.
			playerController.dealDamage(UnityEngine.Mathf.RoundToInt((float)MeleeDamage * mModifiersAttributes.damageDoneMultiplier), getCenter());
			die();
			return;
		}
		// The flee cap applies only while mFleeing is set.
		float num = ((!mFleeing) ? mVelocity : mFleeVelocity) * mModifiersAttributes.speedMultiplier;
		Vector2 vector = ((Vector2)(target - getCenter())).normalized;
		mRigidbody.AddForce(vector * mMoveForce * mModifiersAttributes.speedMultiplier);
		Vector2 velocity = mRigidbody.velocity;
		if (velocity.sqrMagnitude > num * num)
		{
			mRigidbody.velocity = velocity.normalized * num;
		}
	}

	public override void onScreamReached(PlayerController sender)
	{
		if (IgnorePlayerScream || mLifeState != LifeState.Living || !mInitialized)
		{
			return;
		}
		mPath.Clear();
		Vector3 vector = getCenter() - sender.getCenterPos();
		// Flee point lies a random distance directly away from the screamer, kept on z 0.
		Vector3 pos = vector.normalized * UnityEngine.Random.Range(MinFleeDistance, MaxFleeDistance);
		pos.z = 0f;
		addPointToPath(getCenter() + pos);
		mFleeVelocity = UnityEngine.Random.Range(MinFleeMaxVelocity, MaxFleeMaxVelocity);
		mFleeing = true;
	}

	protected override void die()
	{
		base.die();
		if (mRigidbody != null)
		{
			// Velocity is zeroed after death so the body stops moving.
			mRigidbody.velocity = Vector2.zero;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (mLifeState == LifeState.Living && collision != null && collision.collider != null && collision.collider.gameObject.layer == UnityEngine.LayerMask.NameToLayer("Ground"))
		{
			die();
		}
	}
}
