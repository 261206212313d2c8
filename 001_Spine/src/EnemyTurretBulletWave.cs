/*
 * Implements a turret whose shots are bullet-wave patterns. Each fire() reconfigures every
 * BulletWave with the current direction, spawn point, owner, prefab and damage, then restarts it,
 * and the next shot waits until no wave is still spawning. ShellState models a shell that opens
 * and closes. With _onlyOpenWhenFiring, the turret hides while idle, opens when a player is found,
 * and fires only once the opening animation completes. A player's bullet hitting it outside a
 * burst schedules a BulletReaction after a random delay. The turret is vulnerable only while its
 * shell is open or opening.
 */
using UnityEngine;
using System;
using Spine;

public class EnemyTurretBulletWave : EnemyTurret
{
	public PlayerDetect _playerDetect;
	public float MinReactionTime;
	public float MaxReactionTime;
	public BulletWave[] _bulletWaves;
	public bool _facePlayerToFire;
	public Vector2 _fireDirection;
	public bool _onlyOpenWhenFiring;
	public bool _ignoreLineOfSight;

	private ShellState mShellState;

	protected override void Start()
	{
		base.Start();

		// Starting in Closing means onAnimationComplete moves the shell to Closed once the hide
		// clip ends.
		if (_onlyOpenWhenFiring)
		{
			// Force close.
			setAnimation((int)AnimationType.Hide);
			mShellState = ShellState.Closing;
		}
		else
		{
			setAnimation((int)AnimationType.Idle);
			mShellState = ShellState.Open;
		}
	}

	private
	void open()
	{
		switch (mShellState)
		{
		case ShellState.Open:
		case ShellState.Opening:
			// Do nothing.
			break;

		case ShellState.Closed:
		case ShellState.Closing:
			mShellState = ShellState.Opening;
			setAnimation((int)AnimationType.Open);
			break;
		}
	}

	private
	void close()
	{
		switch (mShellState)
		{
		case ShellState.Open:
		case ShellState.Opening:
			mShellState = ShellState.Closing;
			setAnimation((int)AnimationType.Hide);
			break;

		case ShellState.Closed:
		case ShellState.Closing:
			// Do nothing.
			break;
		}
	}

	protected override void updateWaiting()
	{
		// The turret stays in Waiting while no player is found or ShotsAmount is zero or below.
		if (ShotsAmount <= 0 || getClosestPlayer() == null)
		{
			return; // Do not fire.
		}

		if (_onlyOpenWhenFiring)
		{
			// The state is set to Firing before opening so that onAnimationComplete calls
			// startFiring when the shell reaches Open.
			mTurretState = TurretState.Firing;
			open();
		}
		else
		{
			startFiring();
		}
	}

	protected override void updateStopped()
	{
		mTimeLeft -= Time.deltaTime;
		if (mTimeLeft > 0f)
		{
			return;
		}
		
		// Once StopTimeAfterFire has elapsed, the turret either starts a new burst against the
		// nearest player or returns to Waiting, closing the shell if configured.
		if (ShotsAmount <= 0 || getClosestPlayer() == null)
		{
			mTurretState = TurretState.Waiting;
			if (_onlyOpenWhenFiring)
			{
				close();
			}
			else
			{
				setAnimation((int)AnimationType.Idle);
			}
		}
		else
		{
			startFiring();
		}		
	}

	protected override void updateBulletReaction()
	{
		mTimeLeft -= Time.deltaTime;
		if (mTimeLeft <= 0f)
		{
			mTurretState = TurretState.Firing;
			// Resetting the shot count and the timer makes the reaction a fresh burst aimed at the
			// target set in onBulletHit.
			mShotsFired = 0;
			mTimeLeft = 0f;
			// Play dark animation right before firing.
			startFireAnimation();
		}
	}

	protected override void updateScreamReaction()
	{
		// Ignore.
	}

	private PlayerController getClosestPlayer()
	{
		if (_ignoreLineOfSight)
		{
			// With _ignoreLineOfSight, the nearest player is taken whatever lies between;
			// otherwise ground on the Ground layer can hide a player.
			return _playerDetect.getClosestPlayer(_firePosition.position);
		}

		int mask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Player"));
		return _playerDetect.getClosestVisiblePlayer(_firePosition.position, mask);
	}

	private bool isShooting()
	{
		foreach (BulletWave bw in _bulletWaves)
		{
			if (bw.isSpawningBullets())
			{
				return true;
			}
		}

		return false;
	}

	protected override float getFireAngle(Spine.Bone bone)
	{
		if (_facePlayerToFire)
		{
			return base.getFireAngle(bone);
		}

		// The configured world-space direction is converted into the turret's local space before
		// its angle is taken. On an unrotated turret, (0,-1) gives -90.
		Vector3 dir = transform.InverseTransformDirection(_fireDirection.normalized);
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		return angle;
	}

	protected override void updateFiring()
	{
		// Firing also needs the shell fully open, so a shell that is still opening delays the
		// burst.
		if (!mCanFire || mShellState != ShellState.Open)
		{
			return;
		}
		
		if (mShotsFired >= ShotsAmount)
		{
			mTimeLeft = StopTimeAfterFire;
			mTurretState = TurretState.Stopped;
			setAnimation((int)AnimationType.Idle);
			
			mBulletScale = mBulletInitialScale;
			mBulletVelocity = BulletVelocity;
		}
		else if (!isShooting()) // Wait to complete previous shot.
		{
			// The delay counts down only while no wave is spawning, so it starts after the
			// previous pattern finishes.
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				fire();
			}
		}
	}

	private void startFiring()
	{
		mTurretState = TurretState.Firing;
		mShotsFired = 0;
		PlayerController player = getClosestPlayer();
		if (player == null)
		{
			// With no player left, the turret falls back to Waiting and closes or idles, so no
			// burst starts.
			mTurretState = TurretState.Waiting;

			if (_onlyOpenWhenFiring)
			{
				close();
			}
			else
			{
				setAnimation((int)AnimationType.Idle);
			}
		}
		else
		{
			setFireTarget(player);
			mTimeLeft = 0f;
			// Play dark animation right before firing.
			startFireAnimation();
		}
	}

	protected override void fire()
	{
		mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
		mShotsFired++;

		if (!mModifiersAttributes.canFire)
		{
			return;
		}
		
		GameObject bulletPrefab = getBulletPrefab();

		// Damage is computed once from the prefab's Bullet component and handed to every wave. For
		// example, 10 × 2 × 1 gives 20.
		int bulletDamage = Mathf.FloorToInt(bulletPrefab.GetComponent<Bullet>().Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);
		// In fixed-direction mode, _fireDirection is passed exactly as set, without normalising.
		Vector2 direction = (_facePlayerToFire ? ((Vector2)mTarget - (Vector2)_firePosition.position).normalized : _fireDirection);

		// The bullet waves handle the fire sound.
		foreach (BulletWave bw in _bulletWaves)
		{
			bw.setMainDirection(direction);
			bw.setFirePos(_firePosition.position + new Vector3(0f, 0f, -1f));
			bw._bulletOwner = gameObject;
			bw._bulletPrefab = bulletPrefab;
			bw._bulletDamage = bulletDamage;
			bw.restart();
		}
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}
		
		// A closed or closing shell plays the invulnerable hit sound at the bullet's position and
		// takes no damage.
		if (!isVulnerable())
		{
			// Play invulberable sound.
			AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), (Vector2)bulletPosition, true);
			return;
		}

		base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		
		if (bulletOwner == null)
		{
			return;
		}
		
		PlayerController player = bulletOwner.GetComponent<PlayerController>();
		// Reactions are scheduled only for player-owned bullets, and only while the turret is
		// still living after the base handling.
		if (ShotsAmount <= 0 || player == null || mLifeState != LifeState.Living)
		{
			return;
		}

		// A hit during a burst or during a pending reaction doesn't reschedule it.
		switch (mTurretState)
		{
		case TurretState.Firing:
		case TurretState.BulletReaction:
			// Do not override.
			return;
		}

		mTurretState = TurretState.BulletReaction;
		mTimeLeft = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
		setFireTarget(player);
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
		{
			return;
		}

		// Without _onlyOpenWhenFiring the shell stays Open, so clip completions have no shell
		// transition to finish.
		if (!_onlyOpenWhenFiring)
		{
			return; // Ignore.
		}

		switch (mShellState)
		{
		case ShellState.Closing:
			mShellState = ShellState.Closed;
			break;
		case ShellState.Opening:
			mShellState = ShellState.Open;
			// When opening completes and a burst is pending, the burst starts now.
			if (mTurretState == TurretState.Firing)
			{
				startFiring(); // Force start firing.
			}
			break;
		}
	}

	public override bool isVulnerable()
	{
		switch (mShellState)
		{
		case ShellState.Closed:
		case ShellState.Closing:
			return false;
		}

		return true;
	}

	public override void dealDamage(int damage)
	{
		if (isVulnerable())
		{
			base.dealDamage(damage);
		}
	}

	protected override void targetPlayer()
	{
		// Tracking happens only while Stopped and while no wave is spawning, so the aim is
		// refreshed between bursts but fixed during one.
		if (mTurretState != TurretState.Stopped)
		{
			return;
		}

		if (!isShooting())
		{
			PlayerController player = getClosestPlayer();
			if (player != null)
			{
				setFireTarget(player);
			}
		}
	}

	protected override bool willShoot()
	{
		// The nozzle aims only while the turret is not waiting and the shell is open; otherwise it
		// points straight down.
		return mTurretState != TurretState.Waiting && mShellState == ShellState.Open;
	}

	protected override void die()
	{
		base.die();

		// Dying stops every wave so none keeps spawning bullets.
		foreach (BulletWave bw in _bulletWaves)
		{
			bw.stop();
		}
	}

	private enum ShellState
	{
		Open = 0,
		Closed,
		Opening,
		Closing
	}
}
