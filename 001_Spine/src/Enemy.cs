using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base enemy. fixedUpdate drives a Living, Dying, Dead state machine, and shouldDestroy reports
/// when the object can be removed.
/// </summary>
public abstract class Enemy : DamageReceiver
{
	public AudioClip _deathSound;
	
	public System.Action<Enemy> onKilled = null;
	
	public string EnemyId;
	
	protected bool mShouldDestroy;
	
	[HideInInspector]
	public int CoinValue;
	
	[HideInInspector]
	public int Life;
	
	protected int mLife;
	
	public PlayerDetect _attackArea;
	protected float mLastMeleeAttackTimeLeft;
	
	public bool IgnorePlayerScream;
	
	public Transform[] _modifierParticlesHeadPosition;
	public Transform[] _modifierParticlesFeetPosition;
	public bool _canAttachModifier = false;
	
	protected enum LifeState
	{
		Living,
		Dying,
		Dead
	}
	
	protected LifeState mLifeState;
	
	protected float mDeathAnimationTimeLeft;
	protected float DeathAnimationTime;
	
	public GameObject _renderObject = null;
	public GameObject _gibLauncher = null;
	
	protected bool mCanLaunchGibs = true;
	
	protected ParticlesController[] mModifierParticles = null;
	
	public GameObject _deathEffectPrefab;
	
	protected Rigidbody2D mRigidbody;
	
	protected HashSet<MovingPlatform> mMovingPlatforms = new HashSet<MovingPlatform>();
	protected Vector2 mPlatformsVelocity = Vector2.zero;
	protected Vector2 mLastPlatformsVelocity = Vector2.zero;
	
	protected Collider2D mMainCollider;
	
	protected Renderer mRenderer;
	
	protected static string FlashAnimationName = "BodyFlash";
	
	public float _zPosAfterDeath = 0.9f;
	
	public float FlashFadeInTime = 0.01f;
	public float FlashFadeShowTime = 0.045f;
	public float FlashFadeOutTime = 0.01f;
	
	[HideInInspector]
	public int MeleeDamage = 10;
	
	public float MeleeAttackDelay = 0.5f;
	
	public float RepulseCheckInterval = 0.0f;
	public float RepulseCheckRadius = 0.0f;
	public float RepulseForce = 0.0f;
	
	public bool DieByExplosions = false;
	
	public float ExplosionsTotalTimeMin = 0.0f;
	public float ExplosionsTotalTimeMax = 0.0f;
	
	public float ExplosionsTimeBetweenMin = 0.0f;
	public float ExplosionsTimeBetweenMax = 0.0f;
	
	public GameObject _explosionsPrefab;
	
	protected float mRepulseCheckTimeLeft;
	protected float mTimeLeftForNextExplosion;
	
	protected int mMaxCoinValue = -1; // Negative: Don't care, >= 0 Limit coin drop
	
	/// <summary>
	/// Only enemies with all three repulse settings above zero are registered for repulsion.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		mRigidbody = GetComponent<Rigidbody2D>();
		mMainCollider = GetComponent<Collider2D>();
		
		mRenderer = _renderObject == null ? null : _renderObject.GetComponent<Renderer>();
			
		updateEnemyInfo();
		
		foreach(Transform t in _modifierParticlesHeadPosition)
		{
			t.gameObject.SetActive(false);
		}
		
		foreach(Transform t in _modifierParticlesFeetPosition)
		{
			t.gameObject.SetActive(false);
		}
		
		if(RepulseCheckInterval > 0.0f && RepulseCheckRadius > 0.0f && RepulseForce > 0.0f)
		{
			EnemiesManager.getInstance().addToEnemiesList(this);
		}
	}
	
	/// <summary>
	/// Life keeps the configured maximum, which caps healing. mLife is the current value.
	/// </summary>
	public virtual void updateEnemyInfo ()
	{
		EnemiesManager.EnemyInfo info = EnemiesManager.getInstance().getInfoFor(EnemyId);
		
		Life = mLife = info.life;	
		MeleeDamage = info.meleeDamage;	
		
		CoinValue = info.coinValue;
		
		if(mMaxCoinValue >= 0 && CoinValue > mMaxCoinValue)
		{
			CoinValue = mMaxCoinValue;
		}
	}
	
	protected override void OnDestroy()
	{
		Modifier[] modifiers = gameObject.GetComponents<Modifier>();
		foreach(Modifier modifier in modifiers)
		{
			modifier.OnModifierRemoved -= onModifierRemoved;
		}
		
		EnemiesManager.getInstance().removeFromEnemiesList(this);
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// The cap applies now and on later updateEnemyInfo calls. A negative value stops capping but
	/// does not restore coins already cut.
	/// </summary>
	public void setMaxCoinValue(int maxCoinValue)
	{
		mMaxCoinValue = maxCoinValue;
		
		if(mMaxCoinValue >= 0 && CoinValue > mMaxCoinValue)
		{
			CoinValue = mMaxCoinValue;
		}
	}
	
	public Rigidbody2D getRigidbody()
	{
		return mRigidbody;
	}
	
	public Collider2D getMainCollider()
	{
		return mMainCollider;
	}
	
	public virtual bool isDead()
	{
		return mLifeState != LifeState.Living;
	}
	
	public override  bool shouldDestroy()
	{
		return mShouldDestroy;
	}
	
	public virtual void setFacingDirection(float dir)
	{
		Vector3 scale = _renderObject.transform.localScale;
		scale.x = Mathf.Sign(dir)*Mathf.Abs(scale.x);
		_renderObject.transform.localScale = scale;
	}
	
	/// <summary>
	/// Removes last step's platform velocity so carried speed does not pile up. Example: x velocity
	/// 3 on a platform moving 2 becomes 1. With velocity 1 the result would flip sign, so x is
	/// zeroed instead.
	/// </summary>
	protected void preCheckPlatforms()
	{
		if(mRigidbody == null || mMainCollider == null) return;
		
		Vector2 currVel = mRigidbody.velocity;
	
		mPlatformsVelocity = checkMovingPlatforms();
		
		Vector2 lastPlatformsVelocity = mLastPlatformsVelocity;
		mLastPlatformsVelocity = mPlatformsVelocity;
		
		if(Utils.approximately(Mathf.Sign(currVel.x), Mathf.Sign(currVel.x-lastPlatformsVelocity.x), 0.00001f))
		{
			currVel.x -= lastPlatformsVelocity.x;
		}
		else
		{
			currVel.x = 0;
		}
		
		if(mMovingPlatforms.Count > 0)
		{
			currVel.y = 0;
			
			// Platform with custom movement, if this object is not doing it, adjust it's target path
			if(!isMoving())
			{
				// Pushes down at 1.5 times the platform's vertical speed to keep a still enemy
				// pressed onto it.
				mPlatformsVelocity.y = -Mathf.Abs(mPlatformsVelocity.y)*1.5f;
			}
		}
		
		mRigidbody.velocity = currVel;
	}
	
	protected void postCheckPlatforms()
	{
		if(mRigidbody == null || mMainCollider == null) return;
		
		// Re-added after the state update, so this step's motion includes the platform.
		mRigidbody.velocity += mPlatformsVelocity;
	}
	
	/// <summary>
	/// Order matters: strip platform velocity, run state logic, apply modifiers, then add platform
	/// velocity back.
	/// </summary>
	public override void fixedUpdate()
	{	
		if(!mInitialized)
		{
			return;
		}
		
		if(!isAirborne())
		{
			preCheckPlatforms();
		}
		
		Modifier[] modifiers = fillModifierAttributes();
		
		switch(mLifeState)
		{
			case LifeState.Living: 
				updateLiving ();
				updateAttack ();
				break;
			case LifeState.Dying: updateDying (); break;
			case LifeState.Dead: updateDead (); break;
			default: break;
		}
		
		updateModifiers(modifiers);
		
		if(!isAirborne())
		{
			postCheckPlatforms();
		}
	}
	
	protected virtual void updateLiving()
	{
		updateRepulseCheck();
	}
	
	protected virtual void updateRepulseCheck()
	{
		if(RepulseCheckInterval <= 0.0f || RepulseCheckRadius <= 0.0f || RepulseForce <= 0.0f)
		{
			return;
		}
		
		mRepulseCheckTimeLeft -= Time.deltaTime;
		if(mRepulseCheckTimeLeft <= 0.0f)
		{
			repulseFromOthers();
			
			mRepulseCheckTimeLeft = RepulseCheckInterval;
		}
	}
	
	protected virtual void updateAttack()
	{
		if(_attackArea == null || MeleeDamage == 0)
		{
			return;
		}
		
		// The cooldown runs slower or faster with the speed multiplier.
		mLastMeleeAttackTimeLeft -= Time.deltaTime*mModifiersAttributes.speedMultiplier;
		
		if(mLastMeleeAttackTimeLeft > 0)
		{
			return;
		}
		
		List<PlayerController> players = _attackArea.getPlayerList();
		
		if(players.Count <= 0)
		{
			// With no player in range the timer stays at 0, so a player who enters is hit
			// immediately.
			mLastMeleeAttackTimeLeft = 0;
			return;
		}
		
		mLastMeleeAttackTimeLeft = MeleeAttackDelay;
		
		foreach(PlayerController player in players)
		{
			// Damage is floored: 10 times 1.25 gives 12.
			player.dealDamage(Mathf.FloorToInt(MeleeDamage*mModifiersAttributes.damageDoneMultiplier), getCenter());
		}
	}
	
	protected virtual void updateDying()
	{
		mDeathAnimationTimeLeft -= Time.deltaTime;
		
		if(DieByExplosions)
		{
			updateDeathByExplosions();
		}
		
		if(mDeathAnimationTimeLeft <= 0)
		{
			if(DieByExplosions)
			{
				launchGibs();
			}
			
			mLifeState = LifeState.Dead;
		}
	}
	
	protected virtual Vector3 getRandomPointOnBody()
	{	
		if(mMainCollider != null)
		{
			return Utils.getRandomPointOnCollider(mMainCollider);
		}
		else
		{
			return getCenter();
		}
	}
	
	protected virtual void updateDeathByExplosions()
	{
		mTimeLeftForNextExplosion -= Time.deltaTime;
		if(mTimeLeftForNextExplosion > 0.0f)
		{
			return;
		}
		
		Vector3 posLimitsMiddle = getRandomPointOnBody();
		posLimitsMiddle.z -= 0.5f;
		
		Instantiate(_explosionsPrefab, posLimitsMiddle, Quaternion.identity);
		
		mTimeLeftForNextExplosion = Random.Range(ExplosionsTimeBetweenMin, ExplosionsTimeBetweenMax);
	}
	
	protected virtual void updateDead()
	{
		mShouldDestroy = true;
	}
	
	/// <summary>
	/// Hits are ignored unless the enemy is living, initialized and not flagged for destruction.
	/// </summary>
	public virtual void dealDamage(int damage)
	{
		if(mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		
		// Floored after the multiplier: 7 damage at 0.5 takes 3 life.
		mLife -= Mathf.FloorToInt (damage*mModifiersAttributes.damageTakenMultiplier);
		
		if(mLife <= 0)
		{
			// Stops any flash and clears the override so the body does not stay lit after death.
			iTween.Stop(gameObject, FlashAnimationName);
			updateOverrideRatio(0);
			
			die();
		}
		else
		{
			flashBody();
		}
		
		playHitSound();
	}
	
	protected virtual void playHitSound()
	{
		AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getEnemyHitSound(), transform.position);
	}
	
	/// <summary>
	/// Flash chain: fade in, hold, fade out. A hit during a running flash does not restart it.
	/// </summary>
	protected virtual void flashBody()
	{
		if(!iTween.IsRunningByName (gameObject, FlashAnimationName))
		{
			iTween.ValueTo(gameObject, iTween.Hash(
				"name", FlashAnimationName,
				"time", FlashFadeInTime,
				"from", 0f, "to", 1f, 
				"onupdate", "updateOverrideRatio",
				"oncomplete", "onFlashFadeIn"
			));
		}	
	}
	
	protected virtual void updateOverrideRatio(float value)
	{
		mRenderer.material.SetFloat("_OverrideRatio", value);
	}
	
	private void onFlashFadeIn()
	{		
		// Tweening 1 to 1.001 only serves as a timer for the hold before fading out.
		iTween.ValueTo(gameObject, iTween.Hash(
			"name", FlashAnimationName,
			"time", FlashFadeShowTime,
			"from", 1f, "to", 1.001f,
			"onupdate", "updateOverrideRatio",
			"oncomplete", "onFlashDelayDone"
		));
	}
	
	private void onFlashDelayDone()
	{
		iTween.ValueTo(gameObject, iTween.Hash(
			"name", FlashAnimationName,
			"time", FlashFadeOutTime,
			"from", 1f, "to", 0f,
			"onupdate", "updateOverrideRatio"
		));
	}
	
	/// <summary>
	/// Coins spawn and gibs launch before onKilled listeners run.
	/// </summary>
	protected virtual void die()
	{
		mLife = 0;
		
		mLifeState = LifeState.Dying;
		
		playDeadAnimation();
		
		UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
		
		Vector3 pos = transform.position;
		pos.z = _zPosAfterDeath;
		transform.position = pos;
		
		CoinManager.getInstance().spawnCoins(CoinValue, getCoinSpawnPosition());
		
		if(!DieByExplosions)
		{
			launchGibs();
		}
		
		if(onKilled != null)
		{
			onKilled(this);
		}
		
		if(_deathSound != null)
		{
			AudioManager.playOneShot(_deathSound, getCenter());
		}
	}
	
	/// <summary>
	/// Skips the Dying state: everything happens now and the object is flagged for destruction.
	/// </summary>
	protected virtual void dieInstantly()
	{
		mLife = 0;
		mLifeState = LifeState.Dead;
		
		if(_deathEffectPrefab != null)
		{
			Instantiate(_deathEffectPrefab, getCenter()+new Vector3(0,0,-0.5f), Quaternion.identity);
		}
		
		UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
		
		transform.position += new Vector3(0,0,0.5f);
		
		CoinManager.getInstance().spawnCoins(CoinValue, getCoinSpawnPosition());
		
		launchGibs();
		
		if(onKilled != null)
		{
			onKilled(this);
		}
		
		if(_deathSound != null)
		{
			AudioManager.playOneShot(_deathSound, getCenter());
		}
		
		mShouldDestroy = true;
	}
	
	protected virtual void launchGibs()
	{
		if(!mCanLaunchGibs || _gibLauncher == null)
		{
			return;
		}
		
		GameObject obj = (GameObject)Instantiate(_gibLauncher, getCenter(), Quaternion.identity);
		
		GibsLauncher gibs = obj.GetComponent<GibsLauncher>();
		
		gibs.launchGibs();
	}
	
	/// <summary>
	/// Sets the Dying duration, a random time when dying by explosions.
	/// </summary>
	protected virtual void playDeadAnimation()
	{
		if(DieByExplosions)
		{
			mDeathAnimationTimeLeft = Random.Range(ExplosionsTotalTimeMin, ExplosionsTotalTimeMax);
		}
		else
		{
			mDeathAnimationTimeLeft = DeathAnimationTime;
			
			if(_deathEffectPrefab != null)
			{
				Instantiate(_deathEffectPrefab, getCenter()+new Vector3(0,0,-0.5f), Quaternion.identity);
			}
		}
	}
	
	public virtual int getLifeLeft()
	{
		return mLife;
	}
	
	public virtual Vector3 getCenter()
	{	
		// Should be overriden in subclasses!
		return transform.TransformPoint(((BoxCollider2D)mMainCollider).offset);
	}
	
	protected virtual Vector3 getCoinSpawnPosition()
	{
		return getCenter() - new Vector3(0,0,0.1f);
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{	
		if(mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		
		dealDamage(damage);
		
		if(mLifeState == LifeState.Living)
		{
			Vector2 dir = (Vector2)(bulletPosition-getCenter());
			float angle = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg-90;
				
			GameObject dummy = EffectsPrefabsManager.getInstance().getEnemyHitPrefab();
			GameObject hitEffect = (GameObject)Instantiate(dummy, bulletPosition + new Vector3(0,0,-0.5f), dummy.transform.rotation);
			hitEffect.transform.Rotate(new Vector3(0,0,angle), Space.World);
		}
	}
	
	public override void onBulletHit(Bullet bullet, Collider2D collider)
	{
		onBulletHit (bullet.Owner, bullet.transform.position, bullet.Damage, collider);
	}

	public override void onScreamReached(PlayerController sender)
	{
	}
	
	public override void onPlayerCallReached(PlayerController sender, bool shake)
	{
	}
	
	public override void onHealthGiven(int amount)
	{
		if(!mInitialized)
		{
			return;
		}
		
		// Healing never exceeds the configured Life.
		mLife = Mathf.Min(mLife+amount, Life);
	}
	
	public override void onHealthTaken(int amount)
	{
		if(!mInitialized)
		{
			return;
		}
		
		dealDamage(amount);
	}	
	
	public virtual void killNormal()
	{
		kill(KillReason.Normal);
	}
	
	public virtual void killSpikes()
	{
		kill(KillReason.Spikes);
	}
	
	public override void kill(KillReason reason)
	{
		switch(reason)
		{
			// Normal kills go through dealDamage, so they are ignored unless living and they play
			// the death animation.
			case KillReason.Normal: onHealthTaken(int.MaxValue); break; // Death animation!
			case KillReason.Spikes: dieInstantly(); break;
		}
	}
	
	public override bool canAttachModifier()
	{
		return mLifeState == LifeState.Living && _canAttachModifier;
	}
	
	public override void onModifierAttached(Modifier modifier)
	{
		modifier.OnModifierRemoved += onModifierRemoved;
		
		launchModifierParticles(modifier._particlesEnemyPrefabUp, _modifierParticlesHeadPosition);
		launchModifierParticles(modifier._particlesEnemyPrefabDown, _modifierParticlesFeetPosition);
	}
	
	protected virtual void launchModifierParticles(GameObject particlesPrefab, Transform[] positions)
	{
		if(particlesPrefab == null)
		{
			return;
		}
		
		int numParticles = positions == null ? 0 : positions.Length;
		
		if(numParticles <= 0)
		{
			return;
		}
		
		mModifierParticles = new ParticlesController[numParticles];
		
		for (int i = 0; i < numParticles; ++i)
		{
			GameObject obj = (GameObject)Instantiate(particlesPrefab, positions[i].position, positions[i].rotation);
			obj.transform.parent = positions[i].parent;
			mModifierParticles[i] = obj.GetComponent<ParticlesController>();
		}
	}
	
	protected virtual void onModifierRemoved(Modifier modifier)
	{
		if(mModifierParticles == null)
		{
			return;
		}
		
		foreach(ParticlesController particle in mModifierParticles)
		{
			particle.stopEmitting();
		}
		
		mModifierParticles = null;
	}
	
	public virtual bool isVisible()
	{
		return mRenderer.isVisible;
	}

	public virtual bool isAirborne()
	{
		return false;
	}
	
	public virtual bool isMoving()
	{
		return true;
	}
	
	public virtual bool addMovingPlatform(MovingPlatform platform)
	{		
		// Airborne enemies never ride platforms.
		if(mRigidbody == null || mMainCollider == null || isAirborne()) return false;
		
		mMovingPlatforms.Add (platform);
		return true;
	}
	
	protected virtual void removeMovingPlatform(MovingPlatform platform)
	{
		if(mRigidbody == null || mMainCollider == null || isAirborne()) return;
		
		platform.detachCollider(mMainCollider);
		mMovingPlatforms.Remove(platform);
	}
	
	protected virtual void detachMovingPlatforms()
	{
		if(mRigidbody == null || mMainCollider == null || isAirborne()) return;
		
		mLastPlatformsVelocity = Vector2.zero;
	
		foreach(MovingPlatform platform in mMovingPlatforms)
		{
			platform.detachCollider(mMainCollider);
		}
		
		mMovingPlatforms.Clear();
	}
	
	public virtual Vector2 checkMovingPlatforms()
	{	
		if(mRigidbody == null || mMainCollider == null || isAirborne()) return Vector2.zero;
		
		Vector2 vel = Vector2.zero;
		
		// Removal is deferred because changing a HashSet while iterating it throws.
		List<MovingPlatform> toRemove = new List<MovingPlatform>();
		foreach(MovingPlatform platform in mMovingPlatforms)
		{
			if(platform.contains(mMainCollider))
			{
				vel += platform.getVelocity();
			}
			else
			{
				toRemove.Add (platform);	
			}
		}
		
		foreach(MovingPlatform platform in toRemove)
		{
			removeMovingPlatform(platform);
		}
		
		return vel;
	}
	
	protected virtual void repulseFromOthers()
	{
		if(isAirborne())
		{
			repulseFromOthersAir();
		}
		else
		{
			repulseFromOthersGround();
		}
	}
	
	protected virtual void repulseFromOthersGround()
	{
		List<Enemy> allEnemies = EnemiesManager.getInstance().getEnemiesList(this);
		if(allEnemies == null)
		{
			return;
		}
		
		Vector2 pos = getCenter();
		Vector2 vel = mRigidbody.velocity;
		
		float sqrRepulseCheckRadius = RepulseCheckRadius * RepulseCheckRadius;
		
		Vector2 repulseAccumulation = Vector2.zero;
		int repulseAccumulationCount = 0;
		
		foreach(Enemy enemy in allEnemies)
		{
			if(!shouldRepulseFrom(enemy))
			{
				continue;
			}
			
			Vector2 enemyPos = enemy.getCenter();
			
			if((enemyPos - pos).sqrMagnitude > sqrRepulseCheckRadius)
			{
				continue;
			}
			
			Vector2 enemyVel = enemy.getRigidbody().velocity;
			
			// check if the enemy is repulsing in the same direction, but not on the same path
			if(Utils.approximately(
				Mathf.Sign(enemyVel.x), 
				Mathf.Sign(vel.x), 
				0.00001f))
			{
				repulseAccumulation.x += (pos.x - enemyPos.x);
				repulseAccumulationCount++;
			}
		}
		
		if(repulseAccumulationCount > 0)
		{
			Vector2 repulseDir = new Vector2(Mathf.Sign(repulseAccumulation.x), 0);
			// Neighbours balanced on both sides push toward a random side to break the tie.
			if(Utils.approximately(repulseAccumulation.x, 0, 0.00001f))
			{
				repulseDir.x = Mathf.Sign(Random.Range(-1f, 1f));
			}
			
			mRigidbody.AddForce(repulseDir * RepulseForce, ForceMode2D.Force);
		}
	}
	
	protected virtual void repulseFromOthersAir()
	{
		List<Enemy> allEnemies = EnemiesManager.getInstance().getEnemiesList(this);
		if(allEnemies == null)
		{
			return;
		}
		
		Vector2 pos = getCenter();
		
		Vector2 repulseAccumulation = Vector2.zero;
		int repulseAccumulationCount = 0;
		
		float sqrRepulseCheckRadius = RepulseCheckRadius * RepulseCheckRadius;
		
		foreach(Enemy enemy in allEnemies)
		{
			if(!shouldRepulseFrom(enemy))
			{
				continue;
			}
			
			Vector2 enemyPos = enemy.getCenter();
			
			if((enemyPos - pos).sqrMagnitude > sqrRepulseCheckRadius)
			{
				continue;
			}
			
			repulseAccumulation += (pos - enemyPos);
			repulseAccumulationCount++;
		}
		
		if(repulseAccumulationCount > 0)
		{
			// Airborne repulsion pushes away from the summed 2D offset at a fixed force.
			mRigidbody.AddForce(repulseAccumulation.normalized * RepulseForce, ForceMode2D.Force);
		}
	}
	
	protected virtual bool shouldRepulseFrom(Enemy enemy)
	{
		return enemy != this && !enemy.isDead() && enemy.gameObject.activeInHierarchy;
	}
}
