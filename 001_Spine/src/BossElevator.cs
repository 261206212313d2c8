/*
 * Runs an invulnerable elevator boss through sleep, wake and climb states, with the motion
 * computed in this class. Completing the wakeup animation resets the speed to 0 and starts
 * StartClimbing, which moves _bodyMover upward while accelerating to ClimbStartVelocity. Climbing
 * then holds both bodies still, scrolls the scene mesh textures, and keeps accelerating to
 * ClimbVelocity. From that point on, the spike controller's startSpawn is called on every update.
 * Step animation events spawn leg particles at numbered leg bones.
 */
using System;
using UnityEngine;

public class BossElevator : EnemySkeleton
{
	private enum BossState
	{
		Sleeping,
		WakingUp,
		StartClimbing,
		Climbing
	}
	
	private enum AnimationType
	{
		Walk = 0,
		Idle,
		Wakeup
	}
	
	public float ClimbAcceleration;
	public float ClimbStartVelocity;
	public float ClimbVelocity;

	public BossElevatorSpikeController _spikesController;
	public Rigidbody2D _bodyMover;
	public TexturedMesh[] _sceneMeshes;
	public GameObject _legParticlesPrefab;
	public int _legParticleEmittersCount;
	public string _legParticleEmittersPrefix;
	
	private BossState mBossState;
	private float mVelocity;
	private Spine.Bone[] mLegParticleEmitters;
	
	protected override void Start()
	{
		// Names are lowercased enum names in declaration order, so index 2 (Wakeup) plays
		// "wakeup".
		_animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = _animationNames.Length - 1; i >= 0; i--)
			_animationNames[i] = _animationNames[i].ToLower();
		
		base.Start();
		
		mBossState = BossState.Sleeping;
		setAnimation((int)AnimationType.Idle);
		
		mLegParticleEmitters = new Spine.Bone[_legParticleEmittersCount];
		for (int i = 0; i < _legParticleEmittersCount; i++)
			mLegParticleEmitters[i] = mSkeletonAnimation.skeleton.FindBone(_legParticleEmittersPrefix + (i + 1));
		
		mSkeletonAnimation.state.Event += onAnimationEvent;
	}
	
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
				mVelocity += ClimbAcceleration * Time.deltaTime;
				// The speed is clamped as it crosses the threshold. With start velocity 2,
				// acceleration 4, dt 0.02 and speed 1.95, the sum 2.03 becomes 2 and the state
				// moves to Climbing; that frame still moves the body using the clamped value.
				if (mVelocity >= ClimbStartVelocity)
				{
					mVelocity = ClimbStartVelocity;
					mBossState = BossState.Climbing;
				}
				
				Vector3 newPos = _bodyMover.transform.position;
				newPos.y += mVelocity * Time.deltaTime;
				_bodyMover.MovePosition(newPos);
				break;
			
			case BossState.WakingUp:
				break;
			
			case BossState.Climbing:
				_bodyMover.velocity = Vector2.zero;
				mRigidbody.velocity = Vector2.zero;
				
				if (mVelocity < ClimbVelocity)
					mVelocity = Mathf.Min(mVelocity + ClimbAcceleration * Time.deltaTime, ClimbVelocity);
				else
					_spikesController.startSpawn();
				
				foreach (TexturedMesh mesh in _sceneMeshes)
				{
					float scaleMultiplier = Utils.getCameraScale(mesh.gameObject);
					float textureOffset = mVelocity * Time.deltaTime * scaleMultiplier * 15f;
					
					if  (!Utils.approximately(mesh.transform.localRotation.eulerAngles.z, 0f))
						textureOffset = -textureOffset;
					
					// Offset per update is speed × dt × camera scale × 15, reversed for meshes
					// rotated on z. It is wrapped by the remainder, which keeps its sign.
					mesh._textureOffsetY = (mesh._textureOffsetY + textureOffset) % 1f;
					mesh.updateMesh();
				}
				break;
		}
	}
	
	public void wakeUp()
	{
		mBossState = BossState.WakingUp;
		setAnimation((int)AnimationType.Wakeup);
	}
	
	private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.Data.name)
		{
			case "boss_step_left":
			case "boss_step_right":
				Spine.Bone bone = mLegParticleEmitters[e.Int - 1];
				GameObject gm = Instantiate(_legParticlesPrefab);
				// Bone coordinates go through the _renderObject transform at z -0.1 to place each
				// particle.
				gm.transform.position = _renderObject.transform.TransformPoint(
					new Vector3(bone.WorldX, bone.WorldY, -0.1f)
				);
				break;
		}
	}
	
	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		switch (mBossState)
		{
			case BossState.Sleeping:
				break;
			
			case BossState.WakingUp:
				mBossState = BossState.StartClimbing;
				setAnimation((int)AnimationType.Walk);
				// Climbing always begins from zero speed after the wakeup animation completes.
				mVelocity = 0f;
				break;
			
			case BossState.StartClimbing:
				break;
				
			case BossState.Climbing:
				break;
		}
	}
	
	protected override bool isLoopableAnimation(int animation)
	{
		return (animation != (int)AnimationType.Wakeup);
	}
	
	public override void dealDamage(int damage)
	{
		
	}
	
	protected override void die()
	{
		
	}
	
	public override bool isVulnerable()
	{
		return false;
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		
	}
}
