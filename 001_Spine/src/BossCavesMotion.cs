/*
 * Integrates the caves boss's climbing speed and shows it in one of two ways. fixedUpdate first
 * accelerates mVelocity toward the cap from setAcceleration. In RealMove, the _bodyMover rigidbody
 * is moved upward by that speed. In FakeMove, both rigidbodies are held still and the scene
 * meshes' textures scroll instead. The speed is kept across state and acceleration changes. Step
 * events from the skeleton spawn leg particles at leg bones.
 */
using Spine;
using UnityEngine;

public class BossCavesMotion : UpdatableObject
{
	public enum MotionState
	{
		RealMove,
		FakeMove
	}
	
	public Rigidbody2D _bodyMover;
	public TexturedMesh[] _sceneMeshes;
	public GameObject _legParticlesPrefab;
	public int _legParticleEmittersCount;
	public string _legParticleEmittersPrefix;
	public SkeletonAnimation _skeletonAnimation;
	
	private MotionState mMotionState;
	private Bone[] mLegParticleEmitters;
	
	private float mAcceleration;
	private float mMaxVelocity;
	
	private float mVelocity;
	private Rigidbody2D mRigidbody;
	
	protected override void Start()
	{
		base.Start();
		mRigidbody = GetComponent<Rigidbody2D>();
		
		mLegParticleEmitters = new Bone[_legParticleEmittersCount];
		for (int i = 0; i < _legParticleEmittersCount; i++)
			mLegParticleEmitters[i] = _skeletonAnimation.skeleton.FindBone(_legParticleEmittersPrefix + (i + 1));
		
		_skeletonAnimation.state.Event += onAnimationEvent;
	}
	
	public void setMotionState(MotionState state)
	{
		mMotionState = state;
	}
	
	public void setAcceleration(float acceleration, float maxVelocity)
	{
		mAcceleration = acceleration;
		mMaxVelocity = maxVelocity;
	}
	
	public float getVelocity()
	{
		return mVelocity;
	}
	
	private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.Data.name)
		{
			case "boss_step_left":
			case "boss_step_right":
				// The event's integer is 1-based, so a step event carrying 1 uses
				// mLegParticleEmitters[0].
				Bone bone = mLegParticleEmitters[e.Int - 1];
				GameObject gm = Instantiate(_legParticlesPrefab);
				gm.transform.position = _skeletonAnimation.transform.TransformPoint(
					new Vector3(bone.WorldX, bone.WorldY, -0.1f)
				);
				break;
		}
	}
	
	public override void fixedUpdate()
	{
		// Mathf.Min caps the speed only from above; for example speed 1, acceleration 2, dt 0.02
		// and cap 1.5 give 1.04.
		mVelocity = Mathf.Min(mVelocity + mAcceleration * Time.deltaTime, mMaxVelocity);
		
		switch (mMotionState)
		{
			case MotionState.RealMove:
				Vector3 newPos = _bodyMover.transform.position;
				newPos.y += mVelocity * Time.deltaTime;
				_bodyMover.MovePosition(newPos);
				break;
			
			case MotionState.FakeMove:
				_bodyMover.velocity = Vector2.zero;
				mRigidbody.velocity = Vector2.zero;
				
				foreach (TexturedMesh mesh in _sceneMeshes)
				{
					float scaleMultiplier = Utils.getCameraScale(mesh.gameObject);
					// The scroll distance per step is speed × dt × camera scale × 15. Meshes with
					// a non-zero local z rotation scroll the opposite way. The C# remainder keeps
					// the offset between -1 and 1 with its sign.
					float textureOffset = mVelocity * Time.deltaTime * scaleMultiplier * 15f;
					
					if  (!Utils.approximately(mesh.transform.localRotation.eulerAngles.z, 0f))
						textureOffset = -textureOffset;
					
					mesh._textureOffsetY = (mesh._textureOffsetY + textureOffset) % 1f;
					mesh.updateMesh();
				}
				break;
		}
	}
	
	public override bool shouldDestroy()
	{
		return false;
	}
}
