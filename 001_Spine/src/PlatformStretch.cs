/*
 * Drives a ground enemy that patrols, and on seeing a player rises on a stretched neck, dashes
 * toward them, then lowers back. updateLiving moves it from Walking into Rising, Dashing and
 * Lowering, while onAnimationComplete ends Rising and Lowering when their non-looping animations
 * finish. setState switches the animation, drag and enabled collider set for each state. While
 * stretched, onUpdateSkeleton refits the neck and head colliders to the animated bones on every
 * skeleton update. The body ignores bullets and direct damage, so only the separate vulnerable
 * area, shown and hidden by Spine animation events, passes hits on, and hiding it also fires a
 * bullet wave upward.
 */
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine;

public class PlatformStretch : EnemySkeleton
{	
	/// <summary>
	/// setAnimation and isLoopableAnimation receive these as int, so reordering the members changes
	/// the numbers passed.
	/// </summary>
	private enum AnimationType
	{
		Walking,
		Idle,
		DashStart,
		DashRun,
		DashEnd,
		Death
	}
	
	/// <summary>
	/// Idle and Walking count as unstretched; updateAttack and getRandomPointOnBody treat Rising,
	/// Dashing and Lowering as stretched, though setState enables the stretched colliders only in
	/// Dashing.
	/// </summary>
	private enum StretchState
	{
		Idle,
		Walking,
		Rising,
		Dashing,
		Lowering
	}
	
	public AudioClip _stretchUpSound;
	public AudioClip _stretchDownSound;
	public AudioClip _fireSound;
	/// <summary>
	/// Seconds passed to AudioManager.playDelayed when the close wave fires.
	/// </summary>
	public float DelayBeforeFireSound = 0.1f;
	public GameObject _fireParticles;
	
	public float WalkVelocity;
	public float WalkForce;
	public float DashVelocity;
	/// <summary>
	/// Each variation is the half-width of a random range around its base value: DashVelocity 4
	/// with variation 0.5 gives a cap between 3.5 and 4.5, rolled again every dashing frame along
	/// with the force.
	/// </summary>
	public float DashVelocityVariation = 0.5f;
	public float DashForce;
	public float DashForceVariation = 1.0f;
	public float StopDrag;
	public bool IgnoreGroundCheckWhileWalking;
	public bool IgnoreGroundCheckWhileDashing;
	/// <summary>
	/// Rolled once on entering Dashing as DashTime plus or minus DashTimeVariation.
	/// </summary>
	public float DashTime;
	public float DashTimeVariation = 0.5f;
	/// <summary>
	/// Extra seconds granted each time the dash timer runs out while a player is still visible
	/// ahead.
	/// </summary>
	public float DashTimeChaseExtension;
	public float DashTimeChaseExtensionVariation = 0.5f;
	
	public BulletWave _closeBulletWave;
	public GameObject _closeBulletPrefab;
	public int _closeBulletDamage;
	
	public PlayerDetect _playerDetect;
	public PlatformStretchVulnerable _vulnerableArea;
	
	/// <summary>
	/// Hides the base field of the same name; this is the only collider in the normal set.
	/// </summary>
	public new BoxCollider2D _normalCollider;
	public BoxCollider2D _stretchedBottomCollider;
	public BoxCollider2D _stretchedNeckCollider;
	public BoxCollider2D _stretchedHeadCollider;
	/// <summary>
	/// Head bounds are scaled by this and shifted by _headCollisionOffset in render object space;
	/// _heartCollisionOffset is added to the heart bone position.
	/// </summary>
	public float _headCollisionScale = 1.0f;
	public Vector2 _headCollisionOffset;
	public Vector2 _heartCollisionOffset;

	/// <summary>
	/// Neck bones are found as _neckBonePrefix followed by 1 through NeckBoneCount, so prefix P
	/// with count 3 looks up P1, P2 and P3.
	/// </summary>
	public int NeckBoneCount;
	public string _neckBonePrefix;
	public string _headBoneName;
	public string _heartBoneName;
	
	private StretchState mStretchState;
	/// <summary>
	/// Facing direction, +1 or -1; it multiplies the move force and is compared with the sign of
	/// player offsets.
	/// </summary>
	private float mSide;
	/// <summary>
	/// Remaining dash seconds, counted down only while Dashing.
	/// </summary>
	private float mTimeLeft;
	private Bone mHeadBone;
	private Bone[] mNeckBones;
	private Bone mHeartBone;
	/// <summary>
	/// Built once in Start; setStretchedCollisions keeps the two sets enabled as opposites, and
	/// updateAttack and getRandomPointOnBody choose one by state.
	/// </summary>
	private BoxCollider2D[] mNormalColliders;
	private BoxCollider2D[] mStretchedColliders;
	
	protected override void Start()
	{
		base.Start();
		
		mNeckBones = new Bone[NeckBoneCount];
		for(int i = 0; i < NeckBoneCount; i++)
		{
			mNeckBones[i] = mSkeletonAnimation.skeleton.FindBone(_neckBonePrefix + (i+1));
		}
		
		mHeadBone = mSkeletonAnimation.skeleton.FindBone(_headBoneName);
		mHeartBone = mSkeletonAnimation.skeleton.FindBone(_heartBoneName);
		// Animation events drive the vulnerable area, the close wave and the stretch sounds.
		mSkeletonAnimation.state.Event += onAnimationEvent;
		
		// Hidden until a heart_appear event, so the enemy cannot be damaged before then.
		_vulnerableArea.gameObject.SetActive(false);
		
		mNormalColliders = new BoxCollider2D[]
		{
			_normalCollider
		};
		
		mStretchedColliders = new BoxCollider2D[]
		{
			_stretchedBottomCollider,
			_stretchedNeckCollider,
			_stretchedHeadCollider
		};
		
		// Mathf.Sign returns 1 for zero, so a zero or unflipped scale starts facing positive x.
		mSide = Mathf.Sign(_renderObject.transform.localScale.x);
		
		// Enters Walking, or Idle when walk speed or force is near zero; setState also enables the
		// matching colliders.
		startMoving();
	}
	
	/// <summary>
	/// Runs the current state's step, then faces the render object along mSide, then lets the base
	/// living update run only while moving.
	/// </summary>
	protected override void updateLiving()
	{
		switch(mStretchState)
		{
		case StretchState.Idle:
			break;
		case StretchState.Walking:
		{
			// A visible player on either side triggers a dash toward that side; otherwise
			// patrolling continues.
			int playerSide = checkForVisiblePlayer(false);
			if(playerSide != 0) //player detected on side
			{
				startDashing(playerSide);
			}
			else
			{
				updateMoving(WalkForce, WalkVelocity, IgnoreGroundCheckWhileWalking);
			}
		}
			break;
		case StretchState.Rising:
			break;
		case StretchState.Dashing:
		{
			// When time is up the dash goes on only while a player is still visible in the current
			// direction, with the extension re-rolled each time.
			mTimeLeft -= Time.deltaTime;
			if(mTimeLeft <= 0.0f)
			{
				if(checkForVisiblePlayer(true) != 0)
				{
					mTimeLeft = DashTimeChaseExtension + UnityEngine.Random.Range(-DashTimeChaseExtensionVariation, DashTimeChaseExtensionVariation);
				}
				else
				{				
					setState(StretchState.Lowering);
				}
			}
			else
			{
				// Force and speed cap are re-randomized every frame, so dash speed jitters within
				// the variation ranges.
				updateMoving(DashForce + UnityEngine.Random.Range(-DashForceVariation, DashForceVariation), 
				             DashVelocity + UnityEngine.Random.Range(-DashVelocityVariation, DashVelocityVariation), 
				             IgnoreGroundCheckWhileDashing);
			}
		}
			break;
		case StretchState.Lowering:
			break;
		}
		
		updateRenderObjectDirection();
		
		// Idle, Rising and Lowering skip the base update.
		switch(mStretchState)
		{
		case StretchState.Walking:
		case StretchState.Dashing:
			base.updateLiving();
			break;
		}
	}
	
	/// <summary>
	/// Repulsion is limited to other PlatformStretch enemies that are walking or dashing, and only
	/// once the base check allows it.
	/// </summary>
	protected override bool shouldRepulseFrom(Enemy enemy)
	{
		if(!base.shouldRepulseFrom(enemy))
		{
			return false;
		}
		
		PlatformStretch stretch = enemy as PlatformStretch;
		if(stretch == null)
		{
			return false;
		}
		
		switch(stretch.mStretchState)
		{
		case StretchState.Dashing:
		case StretchState.Walking:
			break;
		default:
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns -1, 0 or 1. With sameDirection false it takes the closest visible player anywhere
	/// and gives that player's side, a player at equal x counting as 1. With true it only counts
	/// visible players on the mSide side and returns mSide if any exist, so 0 means nobody ahead.
	/// Both pass the detector a mask of the ground and player layers.
	/// </summary>
	private int checkForVisiblePlayer(bool sameDirection)
	{
		Vector2 pos = getCenter();
		int mask = 1 << Utils.GroundLayer | 1 << LayerMask.NameToLayer("Player");
		
		if(!sameDirection)
		{
			PlayerController player = _playerDetect.getClosestVisiblePlayer(pos, mask);
			if(player == null)
			{
				return 0;
			}
			
			return player.getCenterPos().x - pos.x < 0.0f ? -1 : 1;
		}
		else
		{
			List<PlayerController> playerList = _playerDetect.getVisiblePlayers(pos, mask);
			if(playerList == null || playerList.Count <= 0)
			{
				return 0;
			}
			
			// The nearest qualifying player is tracked, but only whether one exists affects the
			// result.
			PlayerController bestPlayer = null;
			float bestDistSqr = float.MaxValue;
			
			foreach(PlayerController player in playerList)
			{
				Vector2 playerPos = player.getCenterPos();
				if(!Utils.approximately(Mathf.Sign(playerPos.x - pos.x), mSide))
				{
					continue;
				}
				
				float distSqr = (playerPos - pos).sqrMagnitude;
				if(distSqr < bestDistSqr)
				{
					bestDistSqr = distSqr;
					bestPlayer = player;
				}
			}

			return bestPlayer == null ? 0 : Mathf.RoundToInt(mSide);
		}
	}
	
	/// <summary>
	/// Pushes along mSide with moveForce and caps horizontal speed at moveVelocity, both scaled by
	/// the speed multiplier, but only while grounded and not moving vertically. A wall, or a
	/// missing ground ahead unless ignoreGroundCheck is set, is reported before the push: walking
	/// turns mSide around, dashing switches to Lowering. Example: force 20, multiplier 0.5 and
	/// mSide -1 add -10 on x; velocity 3 then clamps x speed to between -1.5 and 1.5.
	/// </summary>
	private void updateMoving(float moveForce, float moveVelocity, bool ignoreGroundCheck)
	{
		BoxCollider2D collider = (BoxCollider2D)mMainCollider;
		
		if(!Utils.isTouchingGround(collider))
		{
			return;
		}
		
		if(!Utils.approximately(mRigidbody.velocity.y, 0.0f))
		{
			return;
		}
		
		if(Utils.isTouchingWall(collider, mSide))
		{
			onTouchingWall();
		}
		else if(!ignoreGroundCheck && !Utils.hasGround(collider, mSide))
		{
			onReachedGroundLimit();
		}
		
		//update movement
		float moveX = mSide * moveForce * mModifiersAttributes.speedMultiplier;
		mRigidbody.AddForce(new Vector2(moveX, 0.0f));
		
		float velocity = moveVelocity * mModifiersAttributes.speedMultiplier;
		Vector2 velocityVector = mRigidbody.velocity;
		velocityVector.x = Mathf.Clamp(velocityVector.x, -velocity, velocity);
		mRigidbody.velocity = velocityVector;
	}
	
	protected override void updateAttack()
	{
		if(!mInitialized || MeleeDamage <= 0)
		{
			return;
		}
		
		// The melee cooldown runs faster or slower with the speed multiplier.
		mLastMeleeAttackTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
		if(mLastMeleeAttackTimeLeft > 0.0f)
		{
			return;
		}
		
		// A player overlapping several body colliders is collected once and damaged once.
		HashSet<PlayerController> playersWithNoDuplicates = new HashSet<PlayerController>();
		
		BoxCollider2D[] colliders = null;
		
		switch(mStretchState)
		{
		case StretchState.Idle:
		case StretchState.Walking:
			colliders = mNormalColliders;
			break;
		case StretchState.Rising:
		case StretchState.Dashing:
		case StretchState.Lowering:
			colliders = mStretchedColliders;
			break;
		}
		
		// The single attack area collider is moved and resized onto each body collider in turn,
		// and its player list is read for that shape.
		foreach(BoxCollider2D collider in colliders)
		{
			BoxCollider2D attackCollider = (BoxCollider2D)_attackArea.getCollider();
			attackCollider.offset = collider.offset;
			attackCollider.size = collider.size;
			
			List<PlayerController> playerList = _attackArea.getPlayerList();
			foreach(PlayerController player in playerList)
			{
				playersWithNoDuplicates.Add(player);
			}
		}
		
		if(playersWithNoDuplicates.Count <= 0)
		{
			// With nobody in reach the cooldown stays at zero, so the check repeats next frame
			// instead of waiting MeleeAttackDelay.
			mLastMeleeAttackTimeLeft = 0.0f;
			return;
		}
		
		mLastMeleeAttackTimeLeft = MeleeAttackDelay;
		
		foreach(PlayerController player in playersWithNoDuplicates)
		{
			// Damage is floored after the multiplier: MeleeDamage 10 with multiplier 1.25 deals
			// 12.
			player.dealDamage(Mathf.FloorToInt(MeleeDamage * mModifiersAttributes.damageDoneMultiplier), getCenter());
		}
	}
	
	private void updateRenderObjectDirection()
	{
		setFacingDirection(mSide);
	}
	
	private void onTouchingWall()
	{
		switch(mStretchState)
		{
		case StretchState.Walking:
			mSide = -mSide;
			break;
		case StretchState.Dashing:
			setState(StretchState.Lowering);
			break;
		}
	}
	
	private void onReachedGroundLimit()
	{
		switch(mStretchState)
		{
		case StretchState.Walking:
			mSide = -mSide;
			break;
		case StretchState.Dashing:
			setState(StretchState.Lowering);
			break;
		}
	}
	
	/// <summary>
	/// The body is never vulnerable, which also makes it block view; damage arrives only through
	/// the vulnerable-area callbacks below.
	/// </summary>
	public override bool isVulnerable()
	{
		return false;
	}
	
	public override bool blocksView()
	{
		return !isVulnerable();
	}
	
	/// <summary>
	/// Bullets on the body do nothing; only hits on the vulnerable area count.
	/// </summary>
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
	}
	
	/// <summary>
	/// Direct damage is ignored; onHealthTakenVulnerable reaches base.dealDamage instead.
	/// </summary>
	public override void dealDamage(int damage)
	{
	}
	
	/// <summary>
	/// Completion of the non-looping Rising and Lowering animations advances the state: Rising to
	/// Dashing, Lowering back to Walking or Idle. Nothing changes once the enemy is no longer
	/// living.
	/// </summary>
	protected override void onAnimationComplete (Spine.AnimationState state, int trackIndex, int loopCount)
	{
		if(mLifeState != LifeState.Living)
		{
			return;
		}
		
		switch(mStretchState)
		{
		case StretchState.Rising:
		{
			setState(StretchState.Dashing);
		}
			break;
		case StretchState.Lowering:
		{
			startMoving();
		}
			break;
		}
	}
	
	/// <summary>
	/// DashStart and DashEnd are the non-looping ones whose completion onAnimationComplete acts on.
	/// </summary>
	protected override bool isLoopableAnimation(int animation)
	{
		AnimationType anim = (AnimationType)animation;
		switch(anim)
		{
		case AnimationType.Walking:
		case AnimationType.Idle:
		case AnimationType.DashRun:
		case AnimationType.Death:
			return true;
		default:
			return false;
		}
	}
	
	/// <summary>
	/// Sets this enemy as the wave's owner, aims it straight up from the wave's own position and
	/// restarts it; particles spawn at the same spot, 0.2 lower on z.
	/// </summary>
	private void fireCloseWave()
	{
		_closeBulletWave._bulletOwner = this.gameObject;
		_closeBulletWave._bulletPrefab = _closeBulletPrefab;
		_closeBulletWave._bulletDamage = _closeBulletDamage;		
		_closeBulletWave.setFirePos(_closeBulletWave.transform.position);		
		_closeBulletWave.setMainDirection(new Vector2(0.0f, 1.0f));
		_closeBulletWave.restart();
		
		AudioManager.playDelayed(_fireSound, DelayBeforeFireSound);
		GameObject.Instantiate(_fireParticles, _closeBulletWave.transform.position - new Vector3(0.0f, 0.0f, 0.2f), Quaternion.identity);
	}
	
	private void startMoving()
	{
		// Settings below 0.00001 count as zero and leave the enemy standing idle.
		if(WalkVelocity < 0.00001f || WalkForce < 0.00001f)
		{
			setState(StretchState.Idle);
		}
		else
		{
			setState(StretchState.Walking);
		}
	}
	
	/// <summary>
	/// Turns to the player's side before Rising, so the dash starts facing them.
	/// </summary>
	private void startDashing(float side)
	{
		mSide = side;
		updateRenderObjectDirection();
		
		setState(StretchState.Rising);
	}
	
	/// <summary>
	/// Each state sets its animation, drag and collider set. StopDrag brakes the body in Idle,
	/// Rising and Lowering, while Walking and Dashing move with no drag. The state field is written
	/// last.
	/// </summary>
	private void setState(StretchState state)
	{
		switch(state)
		{
		case StretchState.Idle:
		{
			setAnimation((int)AnimationType.Idle);
			mRigidbody.drag = StopDrag;
			setStretchedCollisions(false);
		}
			break;
		case StretchState.Walking:
		{
			setAnimation((int)AnimationType.Walking);
			mRigidbody.drag = 0.0f;
			setStretchedCollisions(false);
		}
			break;
		case StretchState.Rising:
		{
			setAnimation((int)AnimationType.DashStart);
			mRigidbody.drag = StopDrag;
			setStretchedCollisions(false);
		}
			break;
		case StretchState.Dashing:
		{
			setAnimation((int)AnimationType.DashRun);
			mRigidbody.drag = 0.0f;
			// DashTime 2 with variation 0.5 gives between 1.5 and 2.5 seconds.
			mTimeLeft = DashTime + UnityEngine.Random.Range(-DashTimeVariation, DashTimeVariation);
			setStretchedCollisions(true);
		}
			break;
		case StretchState.Lowering:
		{
			setAnimation((int)AnimationType.DashEnd);
			mRigidbody.drag = StopDrag;
			setStretchedCollisions(false);
		}
			break;
		}
		
		mStretchState = state;
	}

	/// <summary>
	/// The sets are always opposite: true turns on the three stretched colliders and turns off the
	/// normal one.
	/// </summary>
	private void setStretchedCollisions(bool enable)
	{
		foreach(BoxCollider2D normalCollider in mNormalColliders)
		{
			normalCollider.enabled = !enable;
		}
		
		foreach(BoxCollider2D stretchedCollider in mStretchedColliders)
		{
			stretchedCollider.enabled = enable;
		}
	}
	
	/// <summary>
	/// Called by the vulnerable area; once initialized, health loss goes through the base damage
	/// path.
	/// </summary>
	public void onHealthTakenVulnerable(int amount)
	{
		if(!mInitialized)
		{
			return;
		}
		
		base.dealDamage(amount);
	}
	
	/// <summary>
	/// Bullet damage routed from the vulnerable area, where dir points from the heart circle's
	/// center to the bullet. The hit particle is rotated by dir's angle minus 90 degrees, so dir
	/// (1,0) gives -90. Particles spawn only if the hit did not kill.
	/// </summary>
	public void onBulletHitVulnerable(Vector3 bulletPosition, int damage, Vector2 dir)
	{
		if(mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		
		base.dealDamage(damage);
		
		if(mLifeState == LifeState.Living)
		{
			float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90.0f;

			GameObject enemyHitParticles = Instantiate(EffectsPrefabsManager.getInstance().getEnemyHitPrefab());
			enemyHitParticles.transform.position = bulletPosition + new Vector3(0.0f, 0.0f, -0.5f);
			enemyHitParticles.transform.Rotate(new Vector3(0.0f, 0.0f, angle));
		}
	}
	
	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		// After the base skeleton update, stretched states fit colliders to the animated bones;
		// Idle and Walking keep the set sizes.
		base.onUpdateSkeleton(skeletonRenderer);
		
		switch(mStretchState)
		{
		case StretchState.Idle:
		case StretchState.Walking:
			return;
		case StretchState.Rising:
		case StretchState.Lowering:
		case StretchState.Dashing:
			break;
		}
		
		//neck
		Bounds neckBounds = SpineUtils.getBounds(mSkeletonAnimation.skeleton, mNeckBones);
		_stretchedNeckCollider.size = neckBounds.size;
		// The bounds are in render object space, so the center goes to world space and back into
		// this transform's local space for the offset.
		_stretchedNeckCollider.offset = transform.InverseTransformPoint(_renderObject.transform.TransformPoint(neckBounds.center));
		
		//head
		Bounds headBounds = SpineUtils.getBounds(mSkeletonAnimation.skeleton, mHeadBone);
		_stretchedHeadCollider.size = headBounds.size * _headCollisionScale;
		_stretchedHeadCollider.offset = transform.InverseTransformPoint(_renderObject.transform.TransformPoint(((Vector2)headBounds.center) + _headCollisionOffset));
		
		//head vulnerable
		_vulnerableArea.transform.localPosition = new Vector2(mHeartBone.WorldX, mHeartBone.WorldY) + _heartCollisionOffset;
	}
	
	private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// heart_appear shows the vulnerable area, heart_disappear hides it and fires the close
		// wave, and the stretch events play sounds.
		switch(e.Data.name)
		{
		case "heart_appear":
			{
				_vulnerableArea.gameObject.SetActive(true);
			}
			break;
		case "heart_disappear":
			{
				_vulnerableArea.gameObject.SetActive(false);
				fireCloseWave();
			}
			break;
		case "stretch_up":
			{
				AudioManager.playOneShot(_stretchUpSound, true);
			}
			break;
		case "stretch_down":
			{
				AudioManager.playOneShot(_stretchDownSound, true);
			}
			break;
		}
	}
	
	protected override void die()
	{
		// After base death handling, brakes with StopDrag and plays the looping Death animation.
		base.die();
		
		mRigidbody.drag = StopDrag;
		setAnimation((int)AnimationType.Death);
	}
	
	/// <summary>
	/// Picks a random collider from the set for the current state, falling back to the base point
	/// if the set is empty.
	/// </summary>
	protected override Vector3 getRandomPointOnBody()
	{
		BoxCollider2D[] colliders = null;
		switch(mStretchState)
		{
		case StretchState.Idle:
		case StretchState.Walking:
			colliders = mNormalColliders;
			break;
		default:
			colliders = mStretchedColliders;
			break;
		}
		
		if(colliders == null || colliders.Length <= 0)
		{
			return base.getRandomPointOnBody();
		}
		
		int index = UnityEngine.Random.Range(0, colliders.Length);
		
		return getRandomPointFrom(colliders[index]);
	}
	
	private Vector3 getRandomPointFrom(BoxCollider2D collider)
	{
		Vector2 point = Vector3.zero;
		// Ranging over the full size and halving keeps the point inside the box: size (2,4) gives
		// x in -1..1 and y in -2..2, before the offset is added and the point moved to world
		// space.
		point.x = UnityEngine.Random.Range(-collider.size.x, collider.size.x) * 0.5f;
		point.y = UnityEngine.Random.Range(-collider.size.y, collider.size.y) * 0.5f;
		
		point += collider.offset;
		
		return collider.transform.TransformPoint(point);
	}
}
