/*
 * Abstract base for frog enemies that jump; subclasses supply the scream reaction and forceJump.
 * mJumperState cycles Idle, Jumping on launch, Landing when ground is touched again, and Idle when
 * the landing animation ends. A scream plays the alert animation, then hands each update to
 * updateScreamReaction. A bullet hit while idle aims at the shooter and jumps on the next update.
 */
using UnityEngine;

public abstract class FrogJumper : EnemySkeleton
{
	protected enum AnimationType
	{
		Idle,
		Alert,
		Jump,
		Land,
		Death,
		Dash
	}

	protected enum JumperState
	{
		Idle,
		Jumping,
		Landing,
		ScreamAlert,
		ScreamReaction,
		Dead,
		BulletHit
	}

	public float _minJumpVelocity = 3f;

	public float _maxJumpVelocity = 10f;

	public PlayerDetect _playerDetect;

	public Vector2 _jumpNormalVelocity = new Vector2(3f, 10.5f);

	public Vector2 _jumpBackVelocity = new Vector2(2f, 4f);

	protected float mSide;

	protected JumperState mJumperState;

	protected BoxCollider2D mBoxCollider;

	protected Vector2 mTarget;

	protected abstract void updateScreamReaction();

	public abstract void forceJump(float side);

	protected override void Start()
	{
		base.Start();
		// mSide is opposite the render scale's sign, matching updateRenderObjectDirection.
		mSide = ((_renderObject.transform.localScale.x > 0f) ? (-1f) : 1f);
		setState(JumperState.Idle);
		mBoxCollider = GetComponent<BoxCollider2D>();
	}

	protected override void updateLiving()
	{
		mSkeletonAnimation.state.TimeScale = mModifiersAttributes.speedMultiplier * AnimationVelocityScale;
		switch (mJumperState)
		{
		case JumperState.Idle:
			if (Utils.isTouchingGround(mBoxCollider))
			{
				PlayerController closestPlayer = _playerDetect.getClosestPlayer(base.transform.position);
				if (closestPlayer != null)
				{
					jumpToPlayer(closestPlayer);
				}
			}
			break;
		case JumperState.Jumping:
			if (Utils.isTouchingGround(mBoxCollider))
			{
				setState(JumperState.Landing);
			}
			break;
		case JumperState.ScreamReaction:
			updateScreamReaction();
			break;
		case JumperState.BulletHit:
			jump();
			break;
		}
		updateRenderObjectDirection();
		base.updateLiving();
	}

	protected void updateRenderObjectDirection()
	{
		Vector3 localScale = _renderObject.transform.localScale;
		// Scale x keeps its size with sign opposite mSide; mSide 1 and scale 0.8 give -0.8.
		localScale.x = UnityEngine.Mathf.Abs(localScale.x) * (0f - UnityEngine.Mathf.Sign(mSide));
		_renderObject.transform.localScale = localScale;
	}

	protected void jumpToPlayer(PlayerController player)
	{
		mTarget = player.getCenterPos();
		// A target straight above counts as side 1.
		mSide = ((!(mTarget.x - base.transform.position.x < 0f)) ? 1f : (-1f));
		jump();
	}

	protected void jump()
	{
		setState(JumperState.Jumping);
		detachMovingPlatforms();
		int layerMask = 1 << UnityEngine.LayerMask.NameToLayer("Ground") | 1 << UnityEngine.LayerMask.NameToLayer("Player");
		// Asks for the smallest launch velocity within the jump limits that reaches mTarget under
		// this body's gravity; a zero vector is treated as no solution.
		Vector2 zero = ProjectileUtils.getSmallestLaunchVector(mBoxCollider, _minJumpVelocity, _maxJumpVelocity, mBoxCollider.transform.position, mTarget, Physics2D.gravity.y * mRigidbody.gravityScale, layerMask);
		if (Utils.approximately(zero.x, 0f) && Utils.approximately(zero.y, 0f))
		{
			// Fallback: a short jump back away from a wall, or a fixed jump toward mSide.
			if (Utils.isTouchingWall(mBoxCollider, mSide))
			{
				mSide = 0f - mSide;
				zero.x = _jumpBackVelocity.x * mSide;
				zero.y = _jumpBackVelocity.y;
			}
			else
			{
				zero.x = _jumpNormalVelocity.x * mSide;
				zero.y = _jumpNormalVelocity.y;
			}
		}
		mRigidbody.velocity = zero;
	}

	protected void setState(JumperState state)
	{
		mJumperState = state;
		switch (state)
		{
		case JumperState.Idle:
			setAnimation(0);
			break;
		case JumperState.Jumping:
			setAnimation(2);
			break;
		case JumperState.Landing:
			setAnimation(3);
			break;
		case JumperState.ScreamAlert:
			setAnimation(1);
			break;
		case JumperState.ScreamReaction:
			setAnimation(5);
			break;
		case JumperState.Dead:
			setAnimation(4);
			// Moving to the Dead Body layer takes the corpse out of live collisions.
			UpdateManager.getInstance().changeLayer(this, UnityEngine.LayerMask.NameToLayer("Dead Body"));
			break;
		}
	}

	protected override bool isLoopableAnimation(int animation)
	{
		switch ((AnimationType)animation)
		{
		// Alert, Jump, Land and Death play once, so onAnimationComplete can advance the state.
		case AnimationType.Alert:
		case AnimationType.Jump:
		case AnimationType.Land:
		case AnimationType.Death:
			return false;
		default:
			return true;
		}
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		switch (mJumperState)
		{
		case JumperState.Landing:
			setState(JumperState.Idle);
			break;
		case JumperState.ScreamAlert:
			setState(JumperState.ScreamReaction);
			break;
		}
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		if (mLifeState == LifeState.Living && !mShouldDestroy && mInitialized)
		{
			base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
			// Checked again after base handling, since the hit may have killed it.
			if (mLifeState == LifeState.Living && mJumperState == JumperState.Idle)
			{
				mSide = ((!(bulletPosition.x - getCenter().x < 0f)) ? 1f : (-1f));
				updateRenderObjectDirection();
				mTarget = bulletOwner.transform.position;
				setState(JumperState.BulletHit);
			}
		}
	}

	public override void onScreamReached(PlayerController sender)
	{
		if (!IgnorePlayerScream && mJumperState == JumperState.Idle && mLifeState == LifeState.Living && !mShouldDestroy && mInitialized)
		{
			// Unity's Mathf.Sign returns 1 for zero, so a screamer directly above counts as the
			// right side.
			mSide = UnityEngine.Mathf.Sign(sender.getCenterPos().x - base.transform.position.x);
			setState(JumperState.ScreamAlert);
			updateRenderObjectDirection();
		}
	}

	protected override void playDeadAnimation()
	{
		base.playDeadAnimation();
		setState(JumperState.Dead);
	}

	protected override void updateDying()
	{
	}

	protected override void updateDead()
	{
	}
}
