/*
 * Runs a multi-phase boss built on a Spine skeleton, using two nested state machines: BossPhase
 * picks which per-phase update, animation-event and animation-complete handler runs, and BossState
 * tracks progress inside that phase. Start builds the front-layer sprite copies and hooks the
 * skeleton callbacks, then holds the intro animation frozen until appear() is called. Phase 1
 * stomps a leg at the attack spot nearest a player until pimple 1 is destroyed. Phase 2 turns the
 * mouth toward the nearest player and fires until pimple 2 is destroyed, phase 3 lets spitters
 * fire in shuffled rounds, and phase 4 starts once every spitter is dead. Most transitions happen
 * inside animation-complete callbacks, contact damage comes from skeleton bounding boxes touching
 * player colliders, and one health bar covers all phases.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

/// <summary>
/// setAnimation and isPlayingAnimation index the inherited mAnimations directly by AnimationType
/// value.
/// </summary>
public class Boss001 : EnemySkeleton
{
	public AudioClip	_fireSound;

	/// <summary>
	/// Order matters: Start turns these names, lowercased, into _animationNames, and code adds
	/// offsets to values, such as Spitter_Enter_1 + a for spitter a.
	/// </summary>
	private enum AnimationType
	{
		Attack_Left_1 = 0,
		Attack_Left_2,
		Attack_Left_3,
		Attack_Left_Stance,
		Attack_Right_1,
		Attack_Right_2,
		Attack_Right_3,
		Attack_Right_Idle,
		Attack_Right_Stance,
		Boss_Appears_1,
		Boss_Appears_2,
		Dead,
		Hurt,
		Idle,
		Idle_Rage,
		Leg_Wall,
		Pimple_Appears,
		Puke_Sideways,
		Rage,
		Rage_Spitter,
		Shoot,
		Spitter_Enter_1,
		Spitter_Enter_2,
		Spitter_Enter_3,
		Spitter_Enter_4,
		Whistle
	}

	/// <summary>
	/// setPhase(n) maps n to Phase_1 + n - 1, so Phase_1 to Phase_4 must stay consecutive.
	/// </summary>
	private enum BossPhase
	{
		Appearing = 0,
		Phase_1,
		Phase_2,
		Phase_3,
		Phase_4,
		Dead
	}
	
	/// <summary>
	/// Sub-state inside a phase; Turning and DelayBeforeAttack are only reached through
	/// chooseShootAttack, which phases 2 and 4 use.
	/// </summary>
	private enum BossState
	{
		BeforeAppear = 0,
		Appearing_1,
		Appearing_2,
		Appearing_3,
		WaitForFlash,
		Idle,
		Attacking,
		Turning,
		DelayBeforeAttack
	}
	
	public GameObject	_healthBarPrefab;
	public GameObject	_appearParticles;
	public float		AppearParticlesY = 12f;
	/// <summary>
	/// centerPlayers lines players up in a row at this world Y, with PlayerOffset as the gap
	/// between neighbours.
	/// </summary>
	public float		PlayerCenterY = 2f;
	public float		PlayerOffset = 0.3f;
	/// <summary>
	/// Each bone named here, and every bone below it, gets its own clone of _frontSprite in
	/// addBone.
	/// </summary>
	public string[]		_frontParentBones;
	public GameObject	_frontSprite;
	/// <summary>
	/// Parallel to mLegAttacks: chooseLegAttack uses the index of the nearest spot as an index into
	/// mLegAttacks, so both arrays need the same order, and this one may hold at most six spots.
	/// </summary>
	public GameObject[]	_legAttackSpots;

	public BossPimple	_pimple1;
	public BossPimple	_pimple2;
	public GameObject	_bulletPrefab;

	public float 		LegHitCameraShakeTime;
	public float 		LegHitCameraShakeAmount;
	public float 		LegHitVibrationAmount;
	public float 		WhistleCameraShakeTime;
	public float 		WhistleCameraShakeAmount;
	public float 		WhistleVibrationAmount;
	
	public GameObject	_legHitParticles;

	/// <summary>
	/// Phase 2 spawners are restarted each time they are enabled, while phase 3 spawners are only
	/// enabled.
	/// </summary>
	public WaveSpawner[]	_wavesPhase2;
	public WaveSpawner[]	_wavesPhase3;


	private BoneReplace[]	mFrontObjects;
	private GameObject		mHealthBarObj;
	private ProgressBar		mHealthBar;
	
	/// <summary>
	/// Shared countdown in seconds, reused for idle waits, the delay before a shot, gaps between
	/// spitters and the dying delays.
	/// </summary>
	private float 			mTimeLeft;
	/// <summary>
	/// Attacks left in the current burst after the one already started, so it is set to the table
	/// count minus one.
	/// </summary>
	private int				mActionsCountLeft;
	/// <summary>
	/// Position in the current phase's attack table; -1 means the next pick takes entry 0.
	/// </summary>
	private int				mIndex;
	private BossState		mBossState;
	private BossPhase		mBossPhase;
	private DyingState		mDyingState;
	private AnimationType[]	mLegAttacks = new AnimationType[] 	{
		AnimationType.Attack_Left_1,
		AnimationType.Attack_Left_2,
		AnimationType.Attack_Left_3,
		AnimationType.Attack_Right_1,
		AnimationType.Attack_Right_2,
		AnimationType.Attack_Right_3,
	};
	
	private SkeletonBounds	mSkeletonBounds;
	/// <summary>
	/// onUpdateSkeleton eases the mouth from mStartAngle to mTargetAngle as mAngleRatio goes from 0
	/// to 1. updateLiving raises the ratio by mShootTurnSpeed per second, so at speed 6 a turn
	/// takes 1/6 s.
	/// </summary>
	private float			mTargetAngle;
	private float			mStartAngle;
	private float 			mAngleRatio;
	private float			mShootTurnSpeed;
	
	/// <summary>
	/// addBone adds this once per bone generation, so with the default a grandchild sits 0.2 below
	/// the front sprite's z.
	/// </summary>
	public float		_zIncreaseForChildren = -0.1f;
	
	public float		TimeBeforeDeathAnimation = 1f;
	public float		TimeAfterDeadAnimation = 1f;

	public float		Phase1MinIdleTime = 1f;
	public float		Phase1MaxIdleTime = 2f;
	/// <summary>
	/// Leg attacks per burst. After the last entry the index wraps to 1, so {1,2,3,3} gives bursts
	/// of 1,2,3,3,2,3,3,2 and so on.
	/// </summary>
	public int[]		_phase1AttackCounts = new int[] {1, 2, 3, 3};
	
	public float		Phase2MinIdleTime = 1f;
	public float		Phase2MaxIdleTime = 2f;
	/// <summary>
	/// The same wrap gives 1,1,2,1,2 and so on; each time index 2 is reached, updatePhase2
	/// re-enables and restarts the phase 2 spawners.
	/// </summary>
	public int[]		_phase2AttackCounts = new int[] {1, 1, 2};
	/// <summary>
	/// Rest angle, in degrees of world rotation, that the mouth turns back to between bursts.
	/// </summary>
	public float		ShootStoppedAngle = 270f;
	public float		ShootMaxAngle = 40f;
	public float		ShootTurnSpeedPhase2 = 6;
	public float		ShootDelayBeforeFirePhase2 = .2f;
	
	public float		Phase3MinIdleTime = .5f;
	public float		Phase3MaxIdleTime = .75f;
	/// <summary>
	/// The phase 3 tables share mIndex, which cycles 0,1,2 with no skip: shots per spitter, seconds
	/// between its shots, and seconds before the next spitter starts.
	/// </summary>
	public int[]		_phase3AttackCounts = new int[] {3, 3, 3};
	public float[]		_phase3TimeBetweenShots = new float[] {.3f, .2f, .1f};
	public float[]		_phase3TimeBetweenSpitters = new float[] {1.5f, .8f, 0f};
	
	/// <summary>
	/// Indices of living spitters still to fire in this round, shuffled and consumed from the
	/// front.
	/// </summary>
	private List<int>	mSpitterShootList = new List<int>();

	public float		Phase4MinIdleTime = .2f;
	public float		Phase4MaxIdleTime = .4f;
	/// <summary>
	/// mIndex cycles through this table with a plain modulo, with no entry skipped on wrap.
	/// </summary>
	public int[]		_phase4AttackCounts = new int[] {4, 4};
	public float		ShootTurnSpeedPhase4 = 12;
	/// <summary>
	/// Delay after a turn completes before Shoot plays, indexed by mIndex.
	/// </summary>
	public float[]		_phase4TimeBetweenShots = new float[] {.1f, 0f};
	public float		BulletVelocity = 9f;

	public BossSpitter[] _spitters;
	public BossEye		_bossEye;
	
	protected override void Start()
	{
		// _animationNames is filled before base.Start() runs, and mSkeletonAnimation is only used
		// after it.
		_animationNames = System.Enum.GetNames(typeof(AnimationType));
		for (int a = _animationNames.Length - 1; a >= 0; --a)
		{
			_animationNames[a] = _animationNames[a].ToLower();
		}
		base.Start();
		// The mouth starts at rest with the ratio at 1, so no turn is in progress.
		mStartAngle = mTargetAngle = ShootStoppedAngle;
		mAngleRatio = 1f;
		List<BoneReplace>	frontObjects = new List<BoneReplace>();
		foreach (string boneName in _frontParentBones)
		{
			Bone	bone = mSkeletonAnimation.skeleton.FindBone(boneName);
			// Bone names that are missing from the skeleton are skipped without any error.
			if (bone != null)
			{
				addBone(ref frontObjects, bone, _frontSprite.transform.localPosition.z);
			}
		}
		// _frontSprite only serves as the template for the clones made above.
		GameObject.Destroy(_frontSprite);
		mFrontObjects = frontObjects.ToArray();
		mSkeletonBounds = new SkeletonBounds();
		
		// After each skeleton update, onUpdatedSkeleton moves the front sprites and spitters to
		// match their bones.
		mSkeletonAnimation.UpdateComplete += onUpdatedSkeleton;
		mSkeletonAnimation.state.Event += onAnimationEvent;
		foreach (GameObject attackSpot in _legAttackSpots)
		{
			attackSpot.SetActive(false);
		}
		disableSpawners();
		
		mBossPhase = BossPhase.Appearing;
		mBossState = BossState.BeforeAppear;
		// The intro is set but frozen at TimeScale 0; appear() starts it with TimeScale 1.
		setAnimation((int)AnimationType.Boss_Appears_1);
		mSkeletonAnimation.state.TimeScale = 0f;
		
		foreach (BossSpitter spitter in _spitters)
		{
			spitter.gameObject.SetActive(false);
			spitter.onKilled += onSpitterKilled;
		}
		_bossEye.gameObject.SetActive(false);
		
		// The bar stays hidden until onFlashCover shows it during the intro flash.
		createHealthBar();
		mHealthBarObj.SetActive(false);
	}
	
	/// <summary>
	/// Pins an anchor to the UI camera's upper centre, 30 pixels down, and parents the bar to it.
	/// The anchor's local z is the negated camera z, for example 10 for a camera at z -10.
	/// </summary>
	private void createHealthBar()
	{
		tk2dCamera	UICamera = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
		GameObject	anchor = new GameObject();
		anchor.transform.parent = UICamera.transform;
		anchor.transform.localPosition = new Vector3(0f, 0f, -UICamera.transform.position.z);
		tk2dCameraAnchor	cameraAnchor = anchor.AddComponent<tk2dCameraAnchor>();
		cameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		cameraAnchor.AnchorOffsetPixels = new Vector2(0f, -30f);
		cameraAnchor.AnchorCamera = UICamera.GetComponent<Camera>();
		cameraAnchor.ForceUpdateTransform();
		
		mHealthBarObj = GameObject.Instantiate(_healthBarPrefab) as GameObject;
		mHealthBarObj.transform.parent = anchor.transform;
		mHealthBarObj.transform.localPosition = Vector3.zero;
		mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
		mHealthBar.setValue(1f, true);
		Utils.setAllLayers(mHealthBarObj, LayerMask.NameToLayer("UI Layer"));
	}
	
	/// <summary>
	/// Returns the root position; die() uses it as the position of the death sound.
	/// </summary>
	public override Vector3 getCenter()
	{
		return transform.position;
	}
	
	private void disableSpawners()
	{
		foreach (WaveSpawner spawner in _wavesPhase2)
		{
			spawner.setDisabled();
		}
		foreach (WaveSpawner spawner in _wavesPhase3)
		{
			spawner.setDisabled();
		}
	}
	
	/// <summary>
	/// Only phases 2 and 3 have spawners; in any other phase this does nothing.
	/// </summary>
	private void enableSpawners()
	{
		switch (mBossPhase)
		{
			case BossPhase.Phase_2:
				foreach (WaveSpawner spawner in _wavesPhase2)
				{
					spawner.setEnabled();
					spawner.restart();
				}
				break;
			case BossPhase.Phase_3:
				foreach (WaveSpawner spawner in _wavesPhase3)
				{
					spawner.setEnabled();
				}
				break;
		}
	}
	
	/// <summary>
	/// Clones the template for one bone, then recurses into each bone whose Parent is this one,
	/// found by scanning every skeleton bone. For example, a front sprite at z 0.5 gives children
	/// 0.4 and grandchildren 0.3 with the default step.
	/// </summary>
	private void addBone(ref List<BoneReplace> frontObjects, Bone bone, float localZ)
	{
		GameObject	obj = GameObject.Instantiate(_frontSprite) as GameObject;
		tk2dSprite	sprite = obj.GetComponent<tk2dSprite>();
		
		Vector3	pos = _frontSprite.transform.localPosition;
		pos.z = localZ;
		
		BoneReplace	boneReplace = BoneReplace.createBoneReplacement(mSkeletonAnimation.skeleton, bone, sprite);
		boneReplace.transform.parent = _renderObject.transform;
		boneReplace.transform.localPosition = pos;
		boneReplace.transform.localScale = Vector3.one;
		frontObjects.Add(boneReplace);
		obj.SetActive(true);
		
		foreach (Bone childBone in mSkeletonAnimation.skeleton.Bones)
		{
			if (childBone.Parent == bone)
			{
				addBone(ref frontObjects, childBone, localZ + _zIncreaseForChildren);
			}
		}
	}
	
	/// <summary>
	/// Cheap rejection: if no edge of the player rectangle touches the combined AABB of all
	/// bounding boxes, the polygon tests are skipped. This needs the bounds to have been updated
	/// with the AABB option.
	/// </summary>
	private bool checkMinimal(ref Vector2 min, ref Vector2 max)
	{
		return mSkeletonBounds.AabbIntersectsSegment(min.x, min.y, min.x, max.y) ||
		mSkeletonBounds.AabbIntersectsSegment(min.x, max.y, max.x, max.y) ||
		mSkeletonBounds.AabbIntersectsSegment(max.x, max.y, max.x, min.y) ||
		mSkeletonBounds.AabbIntersectsSegment(max.x, min.y, min.x, min.y);
	}
	
	/// <summary>
	/// Tests the left, top, right and bottom edges in that order and returns the first bounding-box
	/// polygon hit; only the edges are tested, not the inside of the rectangle.
	/// </summary>
	private BoundingBoxAttachment getIntersectingBox(ref Vector2 min, ref Vector2 max)
	{
		BoundingBoxAttachment	box = null;
		
		box = mSkeletonBounds.IntersectsSegment(min.x, min.y, min.x, max.y);
		if (box != null)
		{
			return box;
		}
		box = mSkeletonBounds.IntersectsSegment(min.x, max.y, max.x, max.y);
		if (box != null)
		{
			return box;
		}
		box = mSkeletonBounds.IntersectsSegment(max.x, max.y, max.x, min.y);
		if (box != null)
		{
			return box;
		}
		return mSkeletonBounds.IntersectsSegment(max.x, min.y, min.x, min.y);
	}
	
	/// <summary>
	/// Moves the collider corners to world space and then into the skeleton's local space, because
	/// SkeletonBounds holds vertices in skeleton space.
	/// </summary>
	private BoundingBoxAttachment getIntersectingBox(PlayerController player)
	{
		BoxCollider2D	playerCollider = player._hitCollider.GetComponent<Collider2D>() as BoxCollider2D;
		
		Vector2			worldMin = player._hitCollider.transform.TransformPoint(playerCollider.offset - playerCollider.size * .5f);
		Vector2			worldMax = player._hitCollider.transform.TransformPoint(playerCollider.offset + playerCollider.size * .5f);
		
		Vector2			playerMin = mSkeletonAnimation.transform.InverseTransformPoint(worldMin);
		Vector2			playerMax = mSkeletonAnimation.transform.InverseTransformPoint(worldMax);
		
		if (!checkMinimal(ref playerMin, ref playerMax))
		{
			return null;
		}
		return getIntersectingBox(ref playerMin, ref playerMax);
	}

	/// <summary>
	/// Finds the first slot whose current attachment is this box; returns null if none matches.
	/// </summary>
	private Bone getBoneFor(BoundingBoxAttachment box)
	{
		foreach (Slot slot in mSkeletonAnimation.skeleton.Slots)
		{
			if (slot.Attachment == box)
			{
				return slot.Bone;
			}
		}
		return null;
	}
	
	/// <summary>
	/// The cooldown runs faster or slower with speedMultiplier. When a player is hit the cooldown
	/// resets to MeleeAttackDelay; otherwise it is set to 0, so the test runs again next frame.
	/// </summary>
	override protected void updateAttack()
	{
		mLastMeleeAttackTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
		if (mLastMeleeAttackTimeLeft > 0f)
		{
			return;
		}
		
		// Passing true also computes the AABB that checkMinimal relies on.
		mSkeletonBounds.Update(mSkeletonAnimation.skeleton, true);
		bool	attacked = false;
		foreach (PlayerController player in PlayerManager.getInstance().getPlayerList())
		{
			BoundingBoxAttachment	box = getIntersectingBox(player);
			if (box != null)
			{
				Bone	bone = getBoneFor(box);
				// Damage is applied at the world position of the bone owning the touched box.
				Vector2	worldPos = this.mSkeletonAnimation.transform.transform.TransformPoint(new Vector2(bone.WorldX, bone.WorldY));
				
				mLastMeleeAttackTimeLeft = MeleeAttackDelay;
				player.dealDamage(MeleeDamage, worldPos);
				attacked = true;
			}
		}
		if (!attacked)
		{
			mLastMeleeAttackTimeLeft = 0f;
		}
	}
	
	/// <summary>
	/// Fires along the mouth bone's world rotation. At 270 degrees the direction is (0,-1), so with
	/// BulletVelocity 9 the bullet moves at (0,-9).
	/// </summary>
	private void fire()
	{
		Bone	mouth = mSkeletonAnimation.skeleton.FindBone("mouth");
		
		Vector3	pos = new Vector3(mouth.WorldX, mouth.WorldY, 0);
		pos = mSkeletonAnimation.transform.TransformPoint(pos);
		pos.z = -2;
		GameObject	bulletObj = GameObject.Instantiate(_bulletPrefab) as GameObject;
		bulletObj.transform.position = pos;
		
		float	angle = mouth.WorldRotation * Mathf.Deg2Rad;
		Vector2	dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		
		Bullet	bullet = bulletObj.GetComponent<Bullet>();
		bullet.setVelocity(dir * BulletVelocity);
		bullet.Owner = gameObject;
		
		AudioManager.playOneShot(_fireSound, true);
	}
	
	/// <summary>
	/// Only the shooting phases react to the end of a turn.
	/// </summary>
	private void onTurnComplete()
	{
		switch (mBossPhase)
		{
		case BossPhase.Appearing:
			break;
		case BossPhase.Phase_1:
			break;
		case BossPhase.Phase_2:
			onPhase2Step();
			break;
		case BossPhase.Phase_3:
			break;
		case BossPhase.Phase_4:
			onPhase4Step();
			break;
		}
	}
	
	/// <summary>
	/// Overrides any animated mouth rotation on every update. The eased world angle becomes local
	/// by subtracting the parent's world rotation: a target of 270 with a parent at 30 gives 240.
	/// </summary>
	override protected void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		base.onUpdateSkeleton(skeletonRenderer);
		{
			Bone	mouth = mSkeletonAnimation.skeleton.FindBone("mouth");
			
			float	angle = EaseUtils.easeInOutSine(mStartAngle, mTargetAngle, mAngleRatio);
			mouth.Rotation = angle - mouth.Parent.WorldRotation;
			
			// The step handlers move the state off Turning, so each turn triggers onTurnComplete
			// only once.
			if (mBossState == BossState.Turning && mAngleRatio >= 1f)
			{
				onTurnComplete();
			}
		}
	}
	private void onUpdatedSkeleton(SkeletonRenderer skeletonRenderer)
	{
		foreach (BoneReplace boneReplace in mFrontObjects)
		{
			boneReplace.updateTransform();
		}
		
		foreach (BossSpitter spitter in _spitters)
		{
			spitter.updateTransform();
		}
	}
	
	/// <summary>
	/// Events are ignored while appearing or dead.
	/// </summary>
	private void onAnimationEvent(AnimationState state, int trackIndex, Event e)
	{
		switch (mBossPhase)
		{
		case BossPhase.Appearing:
			break;
		case BossPhase.Phase_1:
			onAnimationEventPhase1(state, trackIndex, e);
			break;
		case BossPhase.Phase_2:
			onAnimationEventPhase2(state, trackIndex, e);
			break;
		case BossPhase.Phase_3:
			onAnimationEventPhase3(state, trackIndex, e);
			break;
		case BossPhase.Phase_4:
			onAnimationEventPhase4(state, trackIndex, e);
			break;
		}
	}
	
	/// <summary>
	/// Only counts while Attacking; onLegHit ignores animations that are not leg attacks.
	/// </summary>
	private void onAnimationEventPhase1(AnimationState state, int trackIndex, Event e)
	{
		switch (e.Data.Name)
		{
		case "camera_shake":
			if (mBossState == BossState.Attacking)
			{
				onLegHit(state.GetCurrent(trackIndex).Animation);
			}
			break;
		}
	}
	
	/// <summary>
	/// Pimple_Appears runs on track 2, and the end of that animation opens pimple 2 in
	/// onAnimationCompletePhase2.
	/// </summary>
	private void onAnimationEventPhase2(AnimationState state, int trackIndex, Event e)
	{
		switch (e.Data.Name)
		{
		case "pimple_appears":
			if (!isPlayingAnimation((int)AnimationType.Pimple_Appears, 2))
			{
				setAnimation((int)AnimationType.Pimple_Appears, 2);
			}
			break;
		case "fire":
			fire();
			break;
		}
	}
	
	private void onAnimationEventPhase3(AnimationState state, int trackIndex, Event e)
	{
		switch (e.Data.Name)
		{
		// Track n carries spitter n-1's entry animation, so the track picks the spitter.
		case "spitter_show":
			_spitters[trackIndex - 1].switchZ();
			break;
		}
	}
	
	private void onAnimationEventPhase4(AnimationState state, int trackIndex, Event e)
	{
		switch (e.Data.Name)
		{
		case "fire":
			fire();
			break;
		case "eye_open":
			_bossEye.gameObject.SetActive(true);
			break;
		}
	}
	
	/// <summary>
	/// Returns false when the track is empty.
	/// </summary>
	private bool isPlayingAnimation(int animation, int trackIndex)
	{
		TrackEntry	entry = mSkeletonAnimation.state.GetCurrent(trackIndex);
		if (entry == null)
		{
			return false;
		}
		Spine.Animation	anim = mAnimations[animation];
		return entry.Animation == anim;
	}
	
	/// <summary>
	/// A looping animation that is already current is left running; a non-looping one always
	/// restarts, so calling Shoot twice replays it while calling Idle twice does not.
	/// </summary>
	private void setAnimation(int animation, int trackIndex)
	{
		bool		isLoopable = isLoopableAnimation(animation);
		Spine.Animation	anim = mAnimations[animation];
		TrackEntry	entry = mSkeletonAnimation.state.GetCurrent(trackIndex);
		Spine.Animation	currentAnim = (entry != null) ? entry.Animation : null;
		if (!isLoopable || currentAnim == null || currentAnim != anim)
		{
			SpineUtils.setAnimation(mSkeletonAnimation, trackIndex, anim, isLoopable, 0, true, false);
		}
	}
	
	override protected void onAnimationComplete(AnimationState state, int trackIndex, int loopCount)
	{
		switch (mBossPhase)
		{
		case BossPhase.Appearing:
			break;
		case BossPhase.Phase_1:
			onAnimationCompletePhase1(state, trackIndex, loopCount);
			break;
		case BossPhase.Phase_2:
			onAnimationCompletePhase2(state, trackIndex, loopCount);
			break;
		case BossPhase.Phase_3:
			onAnimationCompletePhase3(state, trackIndex, loopCount);
			break;
		case BossPhase.Phase_4:
			onAnimationCompletePhase4(state, trackIndex, loopCount);
			break;
		}
	}
	
	/// <summary>
	/// The switch to phase 2 is only checked when a main-track animation completes, so it waits for
	/// the end of an Idle cycle.
	/// </summary>
	private void onAnimationCompletePhase1(AnimationState state, int trackIndex, int loopCount)
	{
		if (trackIndex == 1)	// Attack spot
		{
			onPhase1Step();
		}
		else if (trackIndex == 0)	// Main track
		{
			if (_pimple1.isDestroyed())
			{
				setPhase(2);
			}
		}
	}
	
	/// <summary>
	/// After Hurt ends (Appearing_1), bursts start with mIndex -1 and a zero timer, so updatePhase2
	/// picks the first burst on its next frame. Track 1 is Shoot and track 2 is the pimple
	/// animation.
	/// </summary>
	private void onAnimationCompletePhase2(AnimationState state, int trackIndex, int loopCount)
	{
		switch (trackIndex)
		{
		case 0:	// Main
			if (_pimple2.isDestroyed())
			{
				setPhase(3);
			}
			else if (mBossState == BossState.Appearing_1)
			{
				mIndex = -1;
				mTimeLeft = 0;
				mBossState = BossState.Idle;
				setAnimation((int)AnimationType.Idle, 0);
				onPhase2Step();
			}
			break;
		case 1: // attack
			onPhase2Step();
			break;
		case 2:	// pimple
			_pimple2.open();
			break;
		}
	}

	/// <summary>
	/// Runs the intro chain Hurt, then Whistle, then Idle with every spitter entering on tracks 1
	/// and up, then regular rounds once no spitter is still entering.
	/// </summary>
	private void onAnimationCompletePhase3(AnimationState state, int trackIndex, int loopCount)
	{
		switch (mBossState)
		{
		case BossState.Appearing_1:
			if (trackIndex == 0)
			{
				mBossState = BossState.Appearing_2;
				setAnimation((int)AnimationType.Whistle, 0);
			}
			break;
		case BossState.Appearing_2:
			if (trackIndex == 0)
			{
				mBossState = BossState.Appearing_3;
				setAnimation((int)AnimationType.Idle, 0);
				foreach (BossSpitter spitter in _spitters)
				{
					spitter.gameObject.SetActive(true);
					spitter.setEntering();
				}
				// Spitter a plays Spitter_Enter_1 + a on track a + 1; the four Spitter_Enter
				// values cover spitters 0 to 3.
				for (int a = _spitters.Length - 1; a >= 0; --a)
				{
					setAnimation((int)AnimationType.Spitter_Enter_1 + a, a + 1);
				}
			}
			break;
		case BossState.Appearing_3:
			if (trackIndex == 0)
			{
				setAnimation((int)AnimationType.Idle, 0);
			}
			else
			{
				_spitters[trackIndex - 1].setIdle();
				
				bool	done = true;
				foreach (BossSpitter spitter in _spitters)
				{
					if (spitter.isEntering())
					{
						done = false;
						break;
					}
				}
				if (done)
				{
					// Rounds start after an idle wait, and the phase 3 spawners switch on now.
					mTimeLeft = Random.Range(Phase3MinIdleTime, Phase3MaxIdleTime);
					mIndex = -1;
					mBossState = BossState.Idle;
					setAnimation((int)AnimationType.Idle, 0);
					enableSpawners();
				}
			}
			break;
		case BossState.Idle:
		case BossState.Attacking:
			// Brings track 0 back to Idle after a one-shot, such as the Rage_Spitter played in
			// onSpitterKilled.
			if (trackIndex == 0)
			{
				setAnimation((int)AnimationType.Idle, 0);
			}
			break;
		}
	}
	
	private void onAnimationCompletePhase4(AnimationState state, int trackIndex, int loopCount)
	{
		// Rage ends into Idle_Rage. While Attacking, any completion moves the burst on through
		// onPhase4Step.
		switch (mBossState)
		{
		case BossState.Appearing_1:
			if (trackIndex == 0)
			{
				mBossState = BossState.Idle;
				setAnimation((int)AnimationType.Idle_Rage, 0);
			}
			break;
		case BossState.Idle:
			break;
		case BossState.Attacking:
			onPhase4Step();
			break;
		case BossState.Turning:
			break;
		}
	}
	
	/// <summary>
	/// Anything not listed loops, for example Idle, Idle_Rage, the stances, Attack_Right_Idle and
	/// Puke_Sideways.
	/// </summary>
	override protected bool isLoopableAnimation(int animation)
	{
		switch ((AnimationType)animation)
		{
		default:
			return true;
		case AnimationType.Attack_Left_1:
		case AnimationType.Attack_Left_2:
		case AnimationType.Attack_Left_3:
		case AnimationType.Attack_Right_1:
		case AnimationType.Attack_Right_2:
		case AnimationType.Attack_Right_3:
		case AnimationType.Boss_Appears_1:
		case AnimationType.Boss_Appears_2:
		case AnimationType.Dead:
		case AnimationType.Hurt:
		case AnimationType.Leg_Wall:
		case AnimationType.Pimple_Appears:
		case AnimationType.Rage:
		case AnimationType.Rage_Spitter:
		case AnimationType.Shoot:
		case AnimationType.Spitter_Enter_1:
		case AnimationType.Spitter_Enter_2:
		case AnimationType.Spitter_Enter_3:
		case AnimationType.Spitter_Enter_4:
		case AnimationType.Whistle:
			return false;
		}
	}
	
	private void onLegHit(Spine.Animation legAnim)
	{
		// type is only read after a match has set isLeg.
		AnimationType	type = AnimationType.Whistle;
		bool			isLeg = false;
		foreach (AnimationType legType in mLegAttacks)
		{
			if (mAnimations[(int)legType] == legAnim)
			{
				isLeg = true;
				type = legType;
			}
		}
		if (!isLeg)
		{
			return;
		}
		
		CameraFollow	cameraFollow = GameController.getInstance()._gameCameraFollow;
		cameraFollow.addCameraShake(LegHitCameraShakeTime, new Vector2(LegHitCameraShakeAmount, LegHitCameraShakeAmount));
		VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, LegHitVibrationAmount, LegHitCameraShakeTime);
		
		Bone	hitBone = null;
		switch (type)
		{
		case AnimationType.Attack_Left_1:
		case AnimationType.Attack_Left_2:
		case AnimationType.Attack_Left_3:
			hitBone = mSkeletonAnimation.skeleton.FindBone("leg_L");
			break;
		case AnimationType.Attack_Right_1:
		case AnimationType.Attack_Right_2:
		case AnimationType.Attack_Right_3:
			hitBone = mSkeletonAnimation.skeleton.FindBone("leg_L4");
			break;
		}
		if (hitBone == null)
		{
			return;
		}
		
		// Height comes from the first region attachment on the leg bone; it stays 0 if there is
		// none.
		float	height = 0;
		foreach (Slot slot in mSkeletonAnimation.skeleton.Slots)
		{
			if (slot.Bone != hitBone)
			{
				continue;
			}
			RegionAttachment	regionAttachment = slot.Attachment as RegionAttachment;
			if (regionAttachment == null)
			{
				continue;
			}
			height = regionAttachment.Height;
			break;
		}
		
		int layerMask = (1 << LayerMask.NameToLayer("Ground"));
		
		Vector2 boneWorldPos = mSkeletonAnimation.transform.TransformPoint(new Vector3(hitBone.WorldX, hitBone.WorldY, 0));
		
		float	angle = hitBone.WorldRotation * Mathf.Deg2Rad;
		Vector2	hitRaycastStart = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		// The ray starts 70% of the attachment height along the bone direction and runs up to 1000
		// units against Ground. A height of 4 starts it 2.8 units from the bone origin, and the
		// particles appear where it hits.
		RaycastHit2D hit = Physics2D.Raycast(boneWorldPos + hitRaycastStart * height * .7f, hitRaycastStart, 1000f, layerMask);
        if (hit)
        {
            GameObject	particles = GameObject.Instantiate(_legHitParticles) as GameObject;
            particles.transform.position = new Vector3(hit.point.x, hit.point.y, -3f);
        }
	}
	
	/// <summary>
	/// Phase 1 starts attacking at once, phases 2 and 3 play Hurt in Appearing_1 so their complete
	/// handlers carry on, and phase 4 plays Rage. Phase 3 keeps the phase 2 turn speed because it
	/// never shoots.
	/// </summary>
	private void setPhase(int phase)
	{
		mBossPhase = (BossPhase)((int)BossPhase.Phase_1 + phase - 1);
		switch (mBossPhase)
		{
		case BossPhase.Phase_1:
			mIndex = -1;
			mTimeLeft = 0;
			mBossState = BossState.Idle;
			setAnimation((int)AnimationType.Idle, 0);
			onPhase1Step();
			break;
		case BossPhase.Phase_2:
			mShootTurnSpeed = ShootTurnSpeedPhase2;
			mBossState = BossState.Appearing_1;
			setAnimation((int)AnimationType.Hurt, 0);
			break;
		case BossPhase.Phase_3:
			mBossState = BossState.Appearing_1;
			setAnimation((int)AnimationType.Hurt, 0);
			break;
		case BossPhase.Phase_4:
			disableSpawners();
			mShootTurnSpeed = ShootTurnSpeedPhase4;
			mBossState = BossState.Appearing_1;
			setAnimation((int)AnimationType.Rage, 0);
			break;
		}
	}
	
	public override void fixedUpdate()
	{
		base.fixedUpdate();
		
		mHealthBar.update();
	}
	
	override protected void updateLiving()
	{
		// Runs in every phase. At speed 6 and 60 fps the ratio gains 0.1 per frame, so a turn
		// takes 10 frames; mShootTurnSpeed is 0 until phase 2.
		mAngleRatio = Mathf.Min(1, mAngleRatio + mShootTurnSpeed * Time.deltaTime);
		
		// Phases 1 to 3 each own 0.2 of the bar and phase 4 the last 0.4. For example, phase 1
		// with pimple 1 at half life shows 0.8 + 0.1 = 0.9, and phase 4 at full life shows 0.4.
		float			ratio = 1f;
		const float		PerPhaseMove = .2f;
		switch (mBossPhase)
		{
		case BossPhase.Appearing:
			updateAppearing();
			break;
		case BossPhase.Phase_1:
			updatePhase1();
			ratio = 1f - PerPhaseMove + (float)_pimple1.getLife() / _pimple1.Life * PerPhaseMove;
			break;
		case BossPhase.Phase_2:
			updatePhase2();
			ratio = 1f - PerPhaseMove * 2f + (float)_pimple2.getLife() / _pimple2.Life * PerPhaseMove;
			break;
		case BossPhase.Phase_3:
			updatePhase3();
			float	spitterRatio = 0;
			float	spitterCount = _spitters.Length;
			foreach (BossSpitter spitter in _spitters)
			{
				// Average life fraction over all spitters, dead ones included.
				spitterRatio += (float)spitter.getLifeLeft() / spitter.Life / spitterCount;
			}
			ratio = 1f - PerPhaseMove * 3f + spitterRatio * PerPhaseMove;
			break;
		case BossPhase.Phase_4:
			updatePhase4();
			ratio = (float)mLife / Life * (1f - PerPhaseMove * 3f);
			break;
		}
		
		mHealthBar.setValue(ratio);
	}
	
	/// <summary>
	/// Acts only once, from BeforeAppear: it unfreezes the intro and stops player movement.
	/// </summary>
	public void appear()
	{
		if (mBossPhase == BossPhase.Appearing && mBossState == BossState.BeforeAppear)
		{
			setAnimation((int)AnimationType.Boss_Appears_1, 0);
			mBossState = BossState.Appearing_1;
			mSkeletonAnimation.state.TimeScale = 1f;
			PlayerManager.getInstance().setPlayersMovement(false, true);
		}
	}
	
	/// <summary>
	/// Appearing_1 shakes the camera every frame until Boss_Appears_1 ends, then starts a flash and
	/// waits. Appearing_2 opens pimple 1 and enters phase 1 once Boss_Appears_2 ends.
	/// </summary>
	private void updateAppearing()
	{
		CameraFollow	cameraFollow = GameController.getInstance()._gameCameraFollow;
		switch (mBossState)
		{
		case BossState.BeforeAppear:
			break;
		case BossState.Appearing_1:
			cameraFollow.addCameraShake(.1f, new Vector2(.1f, .1f));
			if (!isPlayingAnimation((int)AnimationType.Boss_Appears_1))
			{
				GameObject	flashObj = new GameObject();
				ScreenFlash	flash = flashObj.AddComponent<ScreenFlash>();
				flash.OnFlashCovering += onFlashCover;
				flash.FadeOutTime = .25f;
				flash.ShowTime = .1f;
				flash.appear();

				mBossState = BossState.WaitForFlash;
			}
			break;
		case BossState.WaitForFlash:
			break;
		case BossState.Appearing_2:
			if (!isPlayingAnimation((int)AnimationType.Boss_Appears_2))
			{
				_pimple1.open();
				setPhase(1);
			}
			break;
		}
	}

	/// <summary>
	/// Runs while the flash covers the screen, so the cut to Boss_Appears_2, the particles, the
	/// moved players and the bar appear behind it.
	/// </summary>
	private void onFlashCover()
	{
		mBossState = BossState.Appearing_2;
		setAnimation((int)AnimationType.Boss_Appears_2, 0);
        GameObject	particles = GameObject.Instantiate(_appearParticles) as GameObject;
        particles.transform.position = new Vector3(transform.position.x, AppearParticlesY, -3f);
		centerPlayers();
		PlayerManager.getInstance().setPlayersMovement(true, true);
		mHealthBarObj.SetActive(true);
	}
	
	/// <summary>
	/// Centres the row on the boss using the first player's width for everyone. For two players of
	/// width 1 and gap 0.3, x comes out at centre -0.65 and +0.65; each player keeps its own z.
	/// </summary>
	private void centerPlayers()
	{
		List<PlayerController>	players = PlayerManager.getInstance().getPlayerList();
		if (players.Count <= 0)
		{
			return;
		}
		Vector3	startPos = new Vector3(transform.position.x, PlayerCenterY, 0);
		float	playerWidth = players[0].getPlayerSize().x;
		float	offset = PlayerOffset;
		Vector3	playerPos = startPos;
		playerPos.x = startPos.x - (players.Count * playerWidth + (players.Count - 1) * offset) * .5f + playerWidth * .5f;
		foreach (PlayerController player in players)
		{
			playerPos.z = player.transform.position.z;
			player.transform.position = playerPos;
			playerPos.x += playerWidth + offset;
		}
	}
	
	/// <summary>
	/// Minimises horizontal distance over every player and spot pair, and plays the matching leg
	/// attack on track 1. On a tie, the pair checked first wins.
	/// </summary>
	private void chooseLegAttack()
	{
		float	distance = float.MaxValue;
		int		index = -1;
		foreach (PlayerController player in PlayerManager.getInstance().getPlayerList())
		{
			Vector2	playerPos = player.getCenterPos();
			for (int a = _legAttackSpots.Length - 1; a >= 0; --a)
			{
				Vector2 attackPos = _legAttackSpots[a].transform.position;
				float	dist = Mathf.Abs(attackPos.x - playerPos.x);
				if (dist < distance)
				{
					distance = dist;
					index = a;
				}
			}
		}
		setAnimation((int)mLegAttacks[index], 1);
	}
	
	/// <summary>
	/// DeltaAngle keeps the turn under 180 degrees: from 350 to 10 the target becomes 370, a 20
	/// degree turn.
	/// </summary>
	private void turnTo(float angle)
	{
		mStartAngle = mSkeletonAnimation.skeleton.FindBone("mouth").WorldRotation;
		mTargetAngle = mStartAngle + Mathf.DeltaAngle(mStartAngle, angle);
		mAngleRatio = 0f;
	}
	
	/// <summary>
	/// Aims at the centre of the player horizontally nearest the mouth. onTurnComplete continues
	/// the sequence once the turn ends.
	/// </summary>
	private void chooseShootAttack()
	{
		float	distance = float.MaxValue;
		Vector2	targetPos = Vector2.zero;
		
		Bone	mouth = mSkeletonAnimation.skeleton.FindBone("mouth");
		Vector2	mouthPos = new Vector2(mouth.WorldX, mouth.WorldY);
		mouthPos = mSkeletonAnimation.transform.TransformPoint(mouthPos);
		foreach (PlayerController player in PlayerManager.getInstance().getPlayerList())
		{
			Vector2	playerPos = player.getCenterPos();
			float	dist = Mathf.Abs(mouthPos.x - playerPos.x);
			if (dist < distance)
			{
				distance = dist;
				targetPos = playerPos;
			}
		}
		
		Vector2	dir = targetPos - mouthPos;
		float	angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		
		turnTo(angle);
		mBossState = BossState.Turning;
	}
	
	private void updatePhase1()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0 && !_pimple1.isDestroyed())
			{
				++mIndex;
				if (mIndex >= _phase1AttackCounts.Length)
				{
					mIndex = mIndex % _phase1AttackCounts.Length + 1;	// skip the first entry when wrapping around
				}
				mBossState = BossState.Attacking;
				mActionsCountLeft = _phase1AttackCounts[mIndex] - 1;
				chooseLegAttack();
			}
			break;
		case BossState.Attacking:
			break;
		}
	}
	
	/// <summary>
	/// Called when each leg attack completes. With a count of 3, the field starts at 2, and the
	/// decrements give 1 and 0, then -1 ends the burst, so three attacks in all.
	/// </summary>
	private void onPhase1Step()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			break;
		case BossState.Attacking:
			if (--mActionsCountLeft >= 0 && !_pimple1.isDestroyed())
			{
				chooseLegAttack();
			}
			else
			{
				mBossState = BossState.Idle;
				mTimeLeft = Random.Range(Phase1MinIdleTime, Phase1MaxIdleTime);
			}
			break;
		}
	}
	
	/// <summary>
	/// Starting a burst only starts a turn. After the turn comes DelayBeforeAttack, then Shoot on
	/// track 1, whose fire event spawns the bullet.
	/// </summary>
	private void updatePhase2()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0 && !_pimple2.isDestroyed())
			{
				++mIndex;
				if (mIndex >= _phase2AttackCounts.Length)
				{
					mIndex = mIndex % _phase2AttackCounts.Length + 1;	// skip the first entry when wrapping around
				}
				mActionsCountLeft = _phase2AttackCounts[mIndex] - 1;
				chooseShootAttack();
				if (mIndex == 2)
				{
					enableSpawners();
				}
			}
			break;
		case BossState.Attacking:
			break;
		case BossState.Turning:
			break;
		case BossState.DelayBeforeAttack:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				setAnimation((int)AnimationType.Shoot, 1);
				mBossState = BossState.Attacking;
			}
			break;
		}
	}
	
	/// <summary>
	/// The cycle is Turning, then DelayBeforeAttack, then Attacking, then back to Turning until the
	/// burst is spent. The final turn back to rest happens in Idle, where this method does nothing.
	/// </summary>
	private void onPhase2Step()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			break;
		case BossState.Attacking:
			if (--mActionsCountLeft >= 0 && !_pimple2.isDestroyed())
			{
				chooseShootAttack();
			}
			else
			{
				mBossState = BossState.Idle;
				mTimeLeft = Random.Range(Phase2MinIdleTime, Phase2MaxIdleTime);
				turnTo(ShootStoppedAngle);
			}
			break;
		case BossState.Turning:
			mTimeLeft = ShootDelayBeforeFirePhase2;
			mBossState = BossState.DelayBeforeAttack;
			break;
		case BossState.DelayBeforeAttack:
			break;
		}
	}
	
	/// <summary>
	/// Every frame, each spitter aims at the player horizontally closest to it, whatever the state.
	/// </summary>
	private void updatePhase3()
	{
		List<PlayerController>	players = PlayerManager.getInstance().getPlayerList();
		foreach (BossSpitter spitter in _spitters)
		{
			int		index = -1;
			float	dist = float.MaxValue;
			for (int a = players.Count - 1; a >= 0; --a)
			{
				float	curDist = Mathf.Abs(players[a].transform.position.x - spitter.transform.position.x);
				if (curDist < dist)
				{
					dist = curDist;
					index = a;
				}
			}
			spitter.setFireTarget(players[index].getCenterPos());
		}
		
		switch (mBossState)
		{
		case BossState.Appearing_1:
			break;
		case BossState.Appearing_2:
            // The camera keeps shaking for as long as Whistle plays.
            CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
            cameraFollow.addCameraShake(WhistleCameraShakeTime, new Vector2(WhistleCameraShakeAmount, WhistleCameraShakeAmount));
            VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, WhistleVibrationAmount, WhistleCameraShakeTime);
			break;
		case BossState.Appearing_3:
			break;
		case BossState.Idle:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				mIndex = (mIndex + 1) % _phase3AttackCounts.Length;
				fillSpitterList();
				// A zero timer makes the first spitter fire on the next frame.
				mTimeLeft = 0;
				mBossState = BossState.Attacking;
			}
			break;
		case BossState.Attacking:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				mTimeLeft = _phase3TimeBetweenSpitters[mIndex];
				int	spitterIndex = mSpitterShootList[0];
				mSpitterShootList.RemoveAt(0);
				
				int		attacksCount = _phase3AttackCounts[mIndex];
				float	delayBetweenAttacks = _phase3TimeBetweenShots[mIndex];
				_spitters[spitterIndex].startFiring(attacksCount, delayBetweenAttacks);
				
				if (mSpitterShootList.Count <= 0)
				{
					mBossState = BossState.Idle;
					// The idle wait also covers the last spitter's firing. At mIndex 1, 3 shots
					// 0.2 s apart add 0.6 s; with a 0 gap at mIndex 2, spitters start on
					// consecutive frames.
					mTimeLeft = Random.Range(Phase3MinIdleTime, Phase3MaxIdleTime) + attacksCount * delayBetweenAttacks;
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Only living spitters are queued, and their order is shuffled each round.
	/// </summary>
	private void fillSpitterList()
	{
		mSpitterShootList.Clear();
		for (int a = _spitters.Length - 1; a >= 0; --a)
		{
			if (!_spitters[a].isDead())
			{
				mSpitterShootList.Add(a);
			}
		}
		Utils.shuffle(mSpitterShootList);
	}
	
	/// <summary>
	/// Same cycle as phase 2 but without a pimple check, so bursts only end by count.
	/// </summary>
	private void onPhase4Step()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			break;
		case BossState.Attacking:
			if (--mActionsCountLeft >= 0)
			{
				chooseShootAttack();
			}
			else
			{
				mBossState = BossState.Idle;
				mTimeLeft = Random.Range(Phase4MinIdleTime, Phase4MaxIdleTime);
				turnTo(ShootStoppedAngle);
			}
			break;
		case BossState.Turning:
			mTimeLeft = _phase4TimeBetweenShots[mIndex];
			mBossState = BossState.DelayBeforeAttack;
			break;
		case BossState.DelayBeforeAttack:
			break;
		}
	}
	
	private void updatePhase4()
	{
		switch (mBossState)
		{
		case BossState.Idle:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				// mIndex carries over from phase 3, and the modulo keeps it in range: 2 becomes
				// (2+1)%2 = 1.
				mIndex = (mIndex + 1) % _phase4AttackCounts.Length;
				mActionsCountLeft = _phase4AttackCounts[mIndex] - 1;
				chooseShootAttack();
			}
			break;
		case BossState.Attacking:
			break;
		case BossState.Turning:
			break;
		case BossState.DelayBeforeAttack:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				setAnimation((int)AnimationType.Shoot, 1);
				mBossState = BossState.Attacking;
			}
			break;
		}
	}
	
	/// <summary>
	/// Only pimple 2 during phase 2 matters. A Shoot already playing is left to finish, and
	/// onPhase2Step then sees the pimple gone. The phase change itself waits for the next
	/// main-track completion.
	/// </summary>
	public void onPimpleDestroyed(BossPimple pimple)
	{
		if (mBossPhase != BossPhase.Phase_2 || pimple != _pimple2)
		{
			return;
		}
		disableSpawners();
		
		if (mBossState == BossState.Attacking && isPlayingAnimation((int)AnimationType.Shoot))
		{
			return;
		}
		mBossState = BossState.Idle;
		turnTo(ShootStoppedAngle);
	}
					
	/// <summary>
	/// Hides the spitter, then either moves to phase 4 or plays Rage_Spitter on track 0.
	/// </summary>
	private void onSpitterKilled(Enemy enemy)
	{
		enemy.gameObject.SetActive(false);
		
		bool	allDead = true;
		foreach (BossSpitter spitter in _spitters)
		{
			if (!spitter.isDead())
			{
				allDead = false;
				break;
			}
		}
		if (allDead)
		{
			setPhase(4);
		}
		else
		{
			setAnimation((int)AnimationType.Rage_Spitter, 0);
		}
	}
	
	/// <summary>
	/// Passes the same value to the front sprites and both pimples so they match the body.
	/// </summary>
	override protected void updateOverrideRatio(float value)
	{
		base.updateOverrideRatio(value);
		
		foreach (BoneReplace boneReplace in mFrontObjects)
		{
			boneReplace.updateOverrideRatio(value);
		}
		
		_pimple1.updateOverrideRatio(value);
		_pimple2.updateOverrideRatio(value);
	}
	
	/// <summary>
	/// Setting BossPhase.Dead stops all phase routing. Coins spawn at the eye, and the dying
	/// sequence starts from DelayBeforeFlash.
	/// </summary>
	override protected void die()
	{
		mLife = 0;
		mBossPhase = BossPhase.Dead;
		mLifeState = LifeState.Dying;
		mTimeLeft = TimeBeforeDeathAnimation;
		mDyingState = DyingState.DelayBeforeFlash;
		
		playDeadAnimation();
		
		UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
		CoinManager.getInstance().spawnCoins(CoinValue, _bossEye.transform.position);
		launchGibs();
		if (onKilled != null)
		{
			onKilled(this);
		}
		if (_deathSound != null)
		{
			AudioManager.playOneShot(_deathSound, getCenter(), true);
		}
		_bossEye.burst();
		mHealthBar.setValue(0f);
		LogManager.getInstance().onBossKilled(this);
	}
	
	override protected void playDeadAnimation()
	{
		EffectsPrefabsManager	manager = EffectsPrefabsManager.getInstance();
		GameObject	partObj;
		
		// Five effects in a row centred on the eye, spaced by the burst sprite's width. A width of
		// 2 gives offsets -4, -2, 0, 2 and 4.
		float	width = (_bossEye._burstObject.GetComponent<tk2dSprite>() as tk2dBaseSprite).GetBounds().size.x;
		int		count = 5;
		float	pos = -width * count * 0.5f + width * 0.5f;
		for (int a = 0; a < count; ++a)
		{
			partObj = GameObject.Instantiate(manager.getBigEnemyDeathPrefab()) as GameObject;
			partObj.transform.position = _bossEye.transform.position + new Vector3(pos, 0, -.5f);
			pos += width;
		}
	}

	private enum DyingState
	{
		DelayBeforeFlash = 0,
		Flashing,
		DelayBeforeOrb,
		OrbAnimation
	}
	
	/// <summary>
	/// The sequence is a delay, then a flash, then onDyingFlash behind it, then a wait for the
	/// death animations, then players may move again. OrbAnimation does nothing further here.
	/// </summary>
	override protected void updateDying()
	{
		switch (mDyingState)
		{
		case DyingState.DelayBeforeFlash:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				GameObject	flashObj = new GameObject();
				ScreenFlash	flash = flashObj.AddComponent<ScreenFlash>();
				flash.OnFlashCovering += onDyingFlash;
				flash.FadeOutTime = .25f;
				flash.ShowTime = .1f;
				flash.appear();

				mDyingState = DyingState.Flashing;
			}
			break;
		case DyingState.Flashing:
			break;
		case DyingState.DelayBeforeOrb:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				mDyingState = DyingState.OrbAnimation;
				PlayerManager.getInstance().setPlayersMovement(true, true);
			}
			break;
		case DyingState.OrbAnimation:
			break;
		}
	}

	private void onDyingFlash()
	{
		centerPlayers();
		PlayerManager.getInstance().setPlayersMovement(false, true);
		setAnimation((int)AnimationType.Dead, 0);
		setAnimation((int)AnimationType.Leg_Wall, 1);
		// Waits for the longer of the two animations plus TimeAfterDeadAnimation. For example,
		// Dead at 2 s, Leg_Wall at 3 s and 1 s after gives 4 s.
		float	time = Mathf.Max(mAnimations[(int)AnimationType.Dead].Duration, mAnimations[(int)AnimationType.Leg_Wall].Duration);
		mTimeLeft = time + TimeAfterDeadAnimation;
		mDyingState = DyingState.DelayBeforeOrb;
		mHealthBarObj.SetActive(false);
	}
}
