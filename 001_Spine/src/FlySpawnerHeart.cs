/*
 * A heart that hangs in place, with gravity and drag switched off, until a player call reaches it.
 * The call restores the saved gravity and drag and pushes it toward the caller, once only. After
 * that, move particles show only while it has velocity.
 */
using UnityEngine;

public class FlySpawnerHeart : EnemySprite
{
	private enum HeartState
	{
		Waiting,
		Gone
	}

	public ParticleSystem _moveParticles;

	public float _liftForce;

	private HeartState mHeartState;

	private float mGravityScale;

	private float mDrag;

	protected override void Start()
	{
		base.Start();
		mHeartState = HeartState.Waiting;
		mGravityScale = mRigidbody.gravityScale;
		mDrag = mRigidbody.drag;
		mRigidbody.gravityScale = 0f;
		mRigidbody.drag = 0f;
		_moveParticles.enableEmission = false;
	}

	public override void fixedUpdate()
	{
		base.fixedUpdate();
		// Particles need the Gone state and non-zero velocity on either axis.
		_moveParticles.enableEmission = (mHeartState == HeartState.Gone && (!Utils.approximately(mRigidbody.velocity.x, 0f) || !Utils.approximately(mRigidbody.velocity.y, 0f)));
	}

	public override void onPlayerCallReached(PlayerController sender, bool shake)
	{
		switch (mHeartState)
		{
		case HeartState.Waiting:
			mRigidbody.gravityScale = mGravityScale;
			mRigidbody.drag = mDrag;
			mRigidbody.AddForce(((Vector2)(sender.getCenterPos() - getCenter())).normalized * _liftForce);
			mHeartState = HeartState.Gone;
			break;
		case HeartState.Gone:
			break;
		}
	}
}
