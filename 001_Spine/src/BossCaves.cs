/*
 * Runs the caves boss as a sleep, wake, climb and attack state machine built on EnemySkeleton,
 * with a BossCavesMotion doing the movement and a BossCavesEye deciding vulnerability. wakeUp
 * plays the one-shot wakeup animation. When it completes, the boss starts walking and the motion
 * is put into real movement that accelerates toward ClimbStartVelocity. updateLiving polls the
 * motion's velocity and, once that speed is reached, switches the motion to scrolling the scene
 * and raises the cap to ClimbVelocity. One steam emitter per named hole bone is spawned at start
 * and re-pinned to its bone on every skeleton update.
 */
using System;
using UnityEngine;

public class BossCaves : EnemySkeleton
{
	private enum BossState
	{
		Sleeping,
		WakingUp,
		StartClimbing,
		Attacking,
		Raging
	}
	
	private enum AttackPhase
	{
		Phase1,
		Phase2,
		Phase3,
		Phase4
	}
	
	private enum AnimationType
	{
		Walk = 0,
		Idle,
		Wakeup
	}
	
	public BossElevatorSpikeController _spikesController;
	public BossCavesMotion _motion;
	public BossCavesEye _eye;
	
	public float ClimbAcceleration;
	public float ClimbStartVelocity;
	public float ClimbVelocity;
	
	public GameObject _steamParticlesPrefab;
	public string[] _holeBones;
	
	private BossState mBossState;
	private AttackPhase mAttackPhase;
	private Spine.Bone[] mHoleBones;
	private ParticlesController[] mSteamParticles;
	
	private class AttackPhaseParameters
	{
		
	}
	
	private class AttackPhaseParameters1 : AttackPhaseParameters
	{
		
	}
	
	protected override void Start()
	{
		// Names come from AnimationType in declaration order, lowercased, so an index passed to
		// setAnimation maps to a name; for example Wakeup (2) gives "wakeup". The array is filled
		// before base.Start() runs.
		_animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = _animationNames.Length - 1; i >= 0; i--)
			_animationNames[i] = _animationNames[i].ToLower();
		
		base.Start();
		
		initHoles();
		
		mBossState = BossState.Sleeping;
		setAnimation((int)AnimationType.Idle);
	}
	
	/// <summary>
	/// Both arrays are sized and indexed like _holeBones, so index i pairs a bone with its own
	/// steam emitter for onUpdateSkeleton.
	/// </summary>
	private void initHoles()
	{
		int count = _holeBones.Length;
		mHoleBones = new Spine.Bone[count];
		mSteamParticles = new ParticlesController[count];
		
		for (int i = 0; i < count; i++)
		{
			mHoleBones[i] = mSkeletonAnimation.skeleton.FindBone(_holeBones[i]);
			GameObject ps = Instantiate(_steamParticlesPrefab);
			mSteamParticles[i] = ps.GetComponent<ParticlesController>();
			// Marks each emitter with setDontDestroy(true); it is spawned once here and only ever
			// repositioned afterwards.
			mSteamParticles[i].setDontDestroy(true);
		}
	}
	
	/// <summary>
	/// Returns false for every state.
	/// </summary>
	public override bool shouldDestroy()
	{
		return false;
	}
	
	protected override void updateLiving()
	{
		switch (mBossState)
		{
			case BossState.Sleeping:
				break;
			
			case BossState.StartClimbing:
				float velocity = _motion.getVelocity();
				// The motion clamps its speed with Mathf.Min, so speed settles exactly on the cap;
				// the approximate test also accepts values just under it. setAcceleration does not
				// reset the motion's speed, so in FakeMove it keeps accelerating from the current
				// value up to ClimbVelocity.
				if (Utils.approximately(velocity, ClimbStartVelocity) || velocity > ClimbStartVelocity)
				{
					_motion.setMotionState(BossCavesMotion.MotionState.FakeMove);
					_motion.setAcceleration(ClimbAcceleration, ClimbVelocity);
					mBossState = BossState.Attacking;
				}
				break;
			
			case BossState.WakingUp:
				break;
			
			case BossState.Attacking:
				break;
			
			case BossState.Raging:
				break;
		}
	}
	
	public void wakeUp()
	{
		mBossState = BossState.WakingUp;
		setAnimation((int)AnimationType.Wakeup);
	}
	
	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		base.onUpdateSkeleton(skeletonRenderer);
		
		// Bone WorldX/WorldY are in skeleton space, so they go through the SkeletonAnimation
		// transform to get a scene position for each emitter.
		for (int i = mHoleBones.Length - 1; i >= 0; i--)
		{
			Vector3 pos = mSkeletonAnimation.transform.TransformPoint(
				new Vector2(mHoleBones[i].WorldX, mHoleBones[i].WorldY)
			);
			
			mSteamParticles[i].transform.position = pos;
		}
	}
	
	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		switch (mBossState)
		{
			case BossState.Sleeping:
				break;
			
			// This is the only completion that changes state; the boss leaves WakingUp only when
			// the wakeup animation ends.
			case BossState.WakingUp:
				mBossState = BossState.StartClimbing;
				setAnimation((int)AnimationType.Walk);
				_motion.setMotionState(BossCavesMotion.MotionState.RealMove);
				_motion.setAcceleration(ClimbAcceleration, ClimbStartVelocity);
				break;
			
			case BossState.StartClimbing:
				break;
				
			case BossState.Attacking:
				break;
			
			case BossState.Raging:
				break;
		}
	}
	
	protected override bool isLoopableAnimation(int animation)
	{
		// Wakeup plays once, while Walk and Idle loop.
		return (animation != (int)AnimationType.Wakeup);
	}
	
	public override void dealDamage(int damage)
	{
		// Damage and bullet hits reach the base class only while isVulnerable is true, which here
		// means while the eye reports open.
		if (isVulnerable())
			base.dealDamage(damage);
	}
	
	protected override void die()
	{
		
	}
	
	public override bool isVulnerable()
	{
		return _eye.isEyeOpen();
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		if (isVulnerable())
			base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
	}
}
