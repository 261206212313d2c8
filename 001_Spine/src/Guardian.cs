/*
 * Runs a boss that appears, fades out, then cycles through three attacks while teleporting between
 * points of a path. Start builds inactive clones that carry their own bullet waves, and appear
 * plays the entrance. updateLiving then advances mGuardianState each frame. While Attacking, each
 * attack runs its own state machine that fades alpha through GuardianBase, fires BulletWave sets
 * and counts mCounter down. The fade attack leads to the star attack, which returns to the fade
 * attack unless damage drops life to a threshold. That leads to the clone attack, which restarts
 * whenever mLifeCounter is used up.
 */
using System;
using UnityEngine;


public class Guardian : GuardianBase
{

#region Serializable

	[Serializable]
	public class AttackParameters
	{
		public Pathway		path;

		public GameObject	bulletPrefab;
		public BulletWave[]	bulletWave;
		public int			bulletDamage;
		public Vector2		fixedDirection;
		public bool			useFixedDirection;

		public float		minFadeInSpeed;
		public float		maxFadeInSpeed;

		public float		minFadeOutSpeed;
		public float		maxFadeOutSpeed;

		public float		minDelayAfterFadeIn;
		public float		maxDelayAfterFadeIn;

		public float		minDelayAfterFadeOut;
		public float		maxDelayAfterFadeOut;

		public float		fadeInAlpha;
		public float		fadeOutAlpha;
	}

	[Serializable]
	public class Attack1Parameters: AttackParameters
	{
		public int minAttackCount;
		public int maxAttackCount;
	}

	[Serializable]
	public class Attack2Parameters: AttackParameters
	{
		public int		minFadesCount;
		public int		maxFadesCount;

		public float	minDelayAfterLastFadeIn;
		public float 	maxDelayAfterLastFadeIn;

		public float	lastFadeInAlpha;

		public float	minlifePercentageForNextAttack;
	}

	[Serializable]
	public class Attack3Parameters: AttackParameters
	{
		public Pathway		movementPath;

		public GameObject	guardianClonePrefab;

		public int	minFadesCount;
		public int	maxFadesCount;

		public int	minLifeForNextScramble;
		public int	maxLifeForNextScramble;

		public float	lastFadeInAlpha;

		public float	minTimeBeforeShoting;
		public float	maxTimeBeforeShoting;

		public float	minTimeBetweenShots;
		public float	maxTimeBetweenShots;		
	}

#endregion

#region Types

	enum GuardianState
	{
		Hidden,

		Appearing,
		DelayAfterAppearing,
		FadeOutBeforeAttack,

		Attacking,

		Dead
	}

	enum AttackType
	{
		Fades,
		Star,
		Tenshinhan
	}

	enum Attack1State
	{
		FadeIn,
		DelayAfterFadeIn,
		FadeOut,
		DelayAfterFadeOut
	}

	enum Attack2State
	{
		FadeIn,
		DelayAfterFadeIn,
		FadeOut,
		DelayAfterFadeOut,

		FadeOutHurt
	}

	enum Attack3State
	{
		FadeIn,
		DelayAfterFadeIn,
		FadeOut,
		DelayAfterFadeOut,

		Shooting,
		FadeOutAfterShooting
	}
		
#endregion

	public float			_delayAfterAppearing;

	public float			_appearCameraShakeDuration;
	public float			_appearCameraShakeAmount;

	public float			_fadeOutSpeedAfterAppearing;

	public Attack1Parameters _attack1Parameters;
	public Attack2Parameters _attack2Parameters;
	public Attack3Parameters _attack3Parameters;

	public PathFollower		_pathFollower;

	GuardianState	mGuardianState;

	AttackType		mAttackType;
	Attack1State	mAttack1State;
	Attack2State	mAttack2State;
	Attack3State	mAttack3State;

	/// <summary>
	/// Remaining fade cycles of the current attack, drawn in startAttack; integer Random.Range
	/// excludes its maximum, so min 2 and max 5 give 2 to 4.
	/// </summary>
	int				mCounter;
	/// <summary>
	/// Path point the guardian stands on; -1 lets the next changePosition pick any point.
	/// </summary>
	int				mCurrPathIndex;

	/// <summary>
	/// Damage the clone attack can still take before it fades out and restarts.
	/// </summary>
	int				mLifeCounter;

	/// <summary>
	/// One clone per path point except the one the guardian uses, created once in Start.
	/// </summary>
	GuardianClone[]	mGuardianClones;

	protected override void Start()
	{
		base.Start();

		setAnimation((int)AnimationType.Idle);
		setAlpha(0.0f);

		mGuardianState = GuardianState.Hidden;


		// create clones
		int count = _attack3Parameters.path.getPointsCount() - 1;
		// A path of 4 points gives 3 clones, so together with the guardian every point can be
		// filled.
		mGuardianClones = new GuardianClone[count];
		for(int i = 0; i < count; i++) {
			// create clone
			GameObject cloneGO = (GameObject)Instantiate(_attack3Parameters.guardianClonePrefab);
			// Clones stay inactive until the last cycle of the clone attack.
			cloneGO.SetActive(false);
			GuardianClone clone = cloneGO.GetComponent<GuardianClone>();
			mGuardianClones[i] = clone;

			// create it bullet waves
			int bulletWavesCount = _attack3Parameters.bulletWave.Length;
			mGuardianClones[i]._bulletWaves = new BulletWave[bulletWavesCount];
			for(int j = 0; j < bulletWavesCount; j++) {
				// Each clone gets its own copies of the attack-3 waves, parented to it, so clones
				// and guardian fire from separate wave sets.
				cloneGO = (GameObject)Instantiate(_attack3Parameters.bulletWave[j].gameObject);
				cloneGO.transform.parent = clone.transform;
				mGuardianClones[i]._bulletWaves[j] = cloneGO.GetComponent<BulletWave>();
			}
		}
	}

	public void appear()
	{
		// Nothing happens in Hidden until this is called; the end of Fade_in is picked up in
		// onAnimationComplete.
		mGuardianState = GuardianState.Appearing;

		setAlpha(1.0f);
		setAnimation((int)AnimationType.Fade_in);

		CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
		cameraFollow.addCameraShake(_appearCameraShakeDuration, Vector2.one * _appearCameraShakeAmount);
	}

	void fadeOutBeforeAttack()
	{
		startFade(0, _fadeOutSpeedAfterAppearing);
		mGuardianState = GuardianState.FadeOutBeforeAttack;
	}

	void startAttack(AttackType attack)
	{
		// mCurrPathIndex is reset so the first position of every attack can be any path point.
		mAttackType = attack;
		mCurrPathIndex = -1;
		switch(attack) {
		case AttackType.Fades:
			mCounter = UnityEngine.Random.Range(_attack1Parameters.minAttackCount,
				_attack1Parameters.maxAttackCount);
			loopFadeAttack();
			break;
		case AttackType.Star:
			mCounter = UnityEngine.Random.Range(_attack2Parameters.minFadesCount,
				_attack2Parameters.maxFadesCount);
			loopStarAttack();
			break;
		case AttackType.Tenshinhan:
			mCounter = UnityEngine.Random.Range(_attack3Parameters.minFadesCount,
				_attack3Parameters.maxFadesCount);
			mLifeCounter = UnityEngine.Random.Range(_attack3Parameters.minLifeForNextScramble,
				_attack3Parameters.maxLifeForNextScramble);
			loopTenshinhanAttack();
			break;
		}
	}

	void loopFadeAttack()
	{
		// set to a random position
		changePosition(_attack1Parameters.path);

		// start fade in
		startFade(_attack1Parameters.fadeInAlpha, UnityEngine.Random.Range(_attack1Parameters.minFadeInSpeed,
			_attack1Parameters.maxFadeInSpeed));
		mAttack1State = Attack1State.FadeIn;
	}

	/// <summary>
	/// Only the last cycle, where mCounter is 0, fades to lastFadeInAlpha, and it is the only star
	/// cycle that fires.
	/// </summary>
	void loopStarAttack()
	{
		// set to a random position
		changePosition(_attack2Parameters.path);

		// start fade in
		startFade(mCounter == 0 ? _attack2Parameters.lastFadeInAlpha : _attack2Parameters.fadeInAlpha,
			UnityEngine.Random.Range(_attack2Parameters.minFadeInSpeed, _attack2Parameters.maxFadeInSpeed));
		mAttack2State = Attack2State.FadeIn;
	}

	void loopTenshinhanAttack()
	{
		// set to a random position
		changePosition(_attack3Parameters.path);

		float fadeInSpeed = UnityEngine.Random.Range(_attack3Parameters.minFadeInSpeed,
			_attack3Parameters.maxFadeInSpeed);
		float fadeInAlpha;
		// if last attack, start clones too
		if(mCounter == 0) {
			// set movement
			_pathFollower.setPath(_attack3Parameters.movementPath);
			// Last cycle: the guardian moves along movementPath from the point after the one
			// closest to it, and each clone below does the same from its own point.
			int movement = _attack3Parameters.movementPath.getClosestPointIndex(transform.position);
			_pathFollower.setPathIndex(movement + 1);

			fadeInAlpha = _attack3Parameters.lastFadeInAlpha;

			for(int i = mGuardianClones.Length - 1; i >= 0; i--) {
				// Clones fill every path point except the guardian's: with 4 points and the
				// guardian at 1, clones 0, 1, 2 go to points 0, 2, 3.
				Vector3 pos = (Vector3)_attack3Parameters.path.getWorldPoint(i >= mCurrPathIndex ? i + 1 : i);
				mGuardianClones[i].transform.position = pos;
				mGuardianClones[i].gameObject.SetActive(true);
				mGuardianClones[i]._pathFollower.setPath(_attack3Parameters.movementPath);
				movement = _attack3Parameters.movementPath.getClosestPointIndex(pos);
				mGuardianClones[i]._pathFollower.setPathIndex(movement + 1);

				mGuardianClones[i].startFade(fadeInAlpha, fadeInSpeed);
			}
		} else {
			fadeInAlpha = _attack3Parameters.fadeInAlpha;
		}

		// start fade in
		startFade(fadeInAlpha, fadeInSpeed);
		mAttack3State = Attack3State.FadeIn;
	}

	protected override void updateLiving()
	{
		switch(mGuardianState) {
		case GuardianState.Hidden: break;
		case GuardianState.Appearing: break; // wait for animation to end
		case GuardianState.DelayAfterAppearing:
			mTimeLeft -= Time.deltaTime;
			if(mTimeLeft <= 0) {
				fadeOutBeforeAttack();
			} break;
		case GuardianState.FadeOutBeforeAttack:
			mTimeLeft -= Time.deltaTime;
			updateAlpha();
			if(mTimeLeft <= 0) {
				// The attack sequence always opens with the fade attack.
				mGuardianState = GuardianState.Attacking;
				startAttack(AttackType.Fades);
			} break;
		case GuardianState.Attacking:
			updateAttacking();
			break;
		case GuardianState.Dead: break;
		}
	}

	void updateAttacking()
	{
		switch(mAttackType) {
		case AttackType.Fades: updateAttackFades(); break;
		case AttackType.Star: updateAttackStar(); break;
		case AttackType.Tenshinhan: updateAttackTenshinhan(); break;
		}
	}

	void updateAttackFades()
	{
		// mTimeLeft is shared: in fade states it is the fade timer set by startFade, in delay
		// states it is set here.
		mTimeLeft -= Time.deltaTime;
		switch(mAttack1State) {
		case Attack1State.FadeIn:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// fire bullets
				fire(_attack1Parameters);

				// start delay after fade in
				mTimeLeft = UnityEngine.Random.Range(_attack1Parameters.minDelayAfterFadeIn,
					_attack1Parameters.maxDelayAfterFadeIn);
				mAttack1State = Attack1State.DelayAfterFadeIn;
			} break;
		case Attack1State.DelayAfterFadeIn:
			if(mTimeLeft <= 0) {
				// start fade out
				startFade(_attack1Parameters.fadeOutAlpha, UnityEngine.Random.Range(_attack1Parameters.minFadeOutSpeed,
					_attack1Parameters.maxFadeOutSpeed));
				mAttack1State = Attack1State.FadeOut;
			} break;
		case Attack1State.FadeOut:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// start delay after fade out
				mTimeLeft = UnityEngine.Random.Range(_attack1Parameters.minDelayAfterFadeOut,
					_attack1Parameters.maxDelayAfterFadeOut);
				mAttack1State = Attack1State.DelayAfterFadeOut;
			} break;
		case Attack1State.DelayAfterFadeOut:
			if(mTimeLeft <= 0) {
				// Pre-decrement: a count of 3 gives three cycles, and a count of 0 still gives one
				// before the star attack starts.
				if(--mCounter > 0) {
					loopFadeAttack();
				} else {
					startAttack(AttackType.Star);
				}
			} break;
		}
	}

	void updateAttackStar()
	{
		mTimeLeft -= Time.deltaTime;
		switch(mAttack2State) {
		case Attack2State.FadeIn:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// Post-decrement trace with mCounter 2: the cycles see 2, 1, 0; only the third
				// fires, leaving mCounter at -1.
				if(mCounter-- == 0) {
					// fire bullets forever
					fire(_attack2Parameters);

					mTimeLeft = UnityEngine.Random.Range(_attack2Parameters.minDelayAfterLastFadeIn,
						_attack2Parameters.maxDelayAfterLastFadeIn);
				} else {
					mTimeLeft = UnityEngine.Random.Range(_attack2Parameters.minDelayAfterFadeIn,
						_attack2Parameters.maxDelayAfterFadeIn);
				}

				mAttack2State = Attack2State.DelayAfterFadeIn;
			} break;
		case Attack2State.DelayAfterFadeIn:
			if(mTimeLeft <= 0) {
				// start fade out
				startFade(_attack2Parameters.fadeOutAlpha, UnityEngine.Random.Range(_attack2Parameters.minFadeOutSpeed,
					_attack2Parameters.maxFadeOutSpeed));
				mAttack2State = Attack2State.FadeOut;
			} break;
		case Attack2State.FadeOut:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// start delay after fade out
				mTimeLeft = UnityEngine.Random.Range(_attack2Parameters.minDelayAfterFadeOut,
					_attack2Parameters.maxDelayAfterFadeOut);
				mAttack2State = Attack2State.DelayAfterFadeOut;
			} break;
		case Attack2State.DelayAfterFadeOut:
			if(mTimeLeft <= 0) {
				// mCounter is -1 only after the firing cycle, so only then does control return to
				// the fade attack.
				if(mCounter >= 0) {
					loopStarAttack();
				} else {
					startAttack(AttackType.Fades);
				}
			} break;

		// Entered from dealDamage once life reaches the threshold; after this fade the clone
		// attack begins.
		case Attack2State.FadeOutHurt:
			updateAlpha();
			if(mTimeLeft <= 0) {
				startAttack(AttackType.Tenshinhan);
			} break;
		}
	}

	void updateAttackTenshinhan()
	{
		mTimeLeft -= Time.deltaTime;
		switch(mAttack3State) {
		case Attack3State.FadeIn:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// Last cycle: no delay or fade out follows; the guardian stays visible and shoots
				// until dealDamage ends the phase.
				if(mCounter-- == 0) {
					mTimeLeft = UnityEngine.Random.Range(_attack3Parameters.minTimeBeforeShoting, _attack3Parameters.maxTimeBeforeShoting);
					// Called at once, so a drawn wait of zero fires on this frame.
					updateTenshinhanShooting();
					mAttack3State = Attack3State.Shooting;
				} else {
					mTimeLeft = UnityEngine.Random.Range(_attack3Parameters.minDelayAfterFadeIn,
						_attack3Parameters.maxDelayAfterFadeIn);

					mAttack3State = Attack3State.DelayAfterFadeIn;
				}
			} break;
		case Attack3State.DelayAfterFadeIn:
			if(mTimeLeft <= 0) {
				// start fade out
				startFade(_attack3Parameters.fadeOutAlpha, UnityEngine.Random.Range(_attack3Parameters.minFadeOutSpeed,
					_attack3Parameters.maxFadeOutSpeed));
				mAttack3State = Attack3State.FadeOut;
			} break;
		case Attack3State.FadeOut:
			updateAlpha();
			if(mTimeLeft <= 0) {
				// start delay after fade out
				mTimeLeft = UnityEngine.Random.Range(_attack3Parameters.minDelayAfterFadeOut,
					_attack3Parameters.maxDelayAfterFadeOut);
				mAttack3State = Attack3State.DelayAfterFadeOut;
			} break;
		case Attack3State.DelayAfterFadeOut:
			if(mTimeLeft <= 0) {
				// No counter check here: loopTenshinhanAttack reads mCounter, which FadeIn has
				// already decremented.
				loopTenshinhanAttack();
			} break;

		case Attack3State.Shooting: updateTenshinhanShooting(); break;
		case Attack3State.FadeOutAfterShooting:
			updateAlpha();
			// Restarting draws new cycle and life counts; guardian and clones stop moving so
			// changePosition can place them again.
			if(mTimeLeft <= 0) {
				startAttack(AttackType.Tenshinhan);

				_pathFollower.stopMoving();
				foreach(GuardianClone guardianClone in mGuardianClones) {
					guardianClone._pathFollower.stopMoving();
				}
			} break;
		}
	}

	void updateTenshinhanShooting()
	{
		// Waits out the delay between shots.
		if(mTimeLeft > 0) {
			return;
		}

		// wait for other parts to end firing
		foreach(BulletWave bulletWave in _attack3Parameters.bulletWave) {
			if(bulletWave.isSpawningBullets()) {
				return;
			}
		}

		// Range excludes the top, so each clone and the guardian (index equal to Length) are
		// equally likely: with 3 clones each has a 1 in 4 chance.
		int i = UnityEngine.Random.Range(0, mGuardianClones.Length + 1);
		if(i < mGuardianClones.Length) {
			GuardianClone clone = mGuardianClones[i];
			fire(clone._bulletWaves, _attack3Parameters.bulletPrefab, _attack3Parameters.bulletDamage, clone.transform.position,
				_attack3Parameters.useFixedDirection, _attack3Parameters.fixedDirection);
		} else {
			fire(_attack3Parameters);
		}

		mTimeLeft = UnityEngine.Random.Range(_attack3Parameters.minTimeBetweenShots, _attack3Parameters.maxTimeBetweenShots);
	}

	protected override void onAlphaChange()
	{
		// The guardian can only be hit while attacking and fully faded in; during fades and delays
		// below full alpha it has no collider.
		mMainCollider.enabled = mGuardianState == GuardianState.Attacking && mCurrAlpha >= 0.99999f;
	}

	void changePosition(Pathway path)
	{
		if(mCurrPathIndex < 0) {
			mCurrPathIndex = UnityEngine.Random.Range(0, path.getPointsCount());
		} else {
			// Draws from one fewer point and skips the current one, so the guardian always moves:
			// with 4 points and current 2, draws 0, 1, 2 map to 0, 1, 3.
			int index = UnityEngine.Random.Range(0, path.getPointsCount() - 1);
			if(index >= mCurrPathIndex) {
				index++;
			}
			mCurrPathIndex = index;
		}

		transform.position = (Vector3)path.getWorldPoint(mCurrPathIndex);
	}

	void fire(AttackParameters parameters)
	{
		fire(parameters.bulletWave, parameters.bulletPrefab, parameters.bulletDamage, transform.position,
			parameters.useFixedDirection, parameters.fixedDirection);
	}

	/// <summary>
	/// Every wave is reconfigured before restart, so one wave set can fire from any position.
	/// </summary>
	void fire(BulletWave[] bulletWaves, GameObject bulletPrefab, int damage, Vector3 pos, bool useFixedDirection, Vector2 direction)
	{
		foreach(BulletWave bulletWave in bulletWaves) {
			// The owner is the guardian even when the waves fire from a clone's position.
			bulletWave._bulletOwner = gameObject;
			bulletWave._bulletPrefab = bulletPrefab;
			bulletWave._bulletDamage = damage;
			bulletWave.setFirePos(pos);

			if(useFixedDirection) {
				bulletWave.setMainDirection(direction);
			} else {
				// A player is drawn per wave, so waves of one volley can aim at different players.
				PlayerController player = getRandomPlayer();
				if(player == null) {
					// With no player the guardian drops to Hidden, where updateLiving does
					// nothing, and the remaining waves are not restarted.
					mGuardianState = GuardianState.Hidden;
					return;
				}
				bulletWave.setMainDirection(((Vector2)(player.getCenterPos() - pos)).normalized);
			}

			bulletWave.restart();
		}
	}

	PlayerController getRandomPlayer()
	{
		var players = PlayerManager.getInstance().getPlayerList();
		// Returns null when the list is missing or empty.
		return players != null && players.Count > 0 ? players[UnityEngine.Random.Range(0, players.Count)] : null;
	}

	public override void dealDamage(int damage)
	{
		base.dealDamage(damage);

		// The base applies the damage first; the special reactions below only run while living and
		// attacking.
		if(mLifeState != LifeState.Living || mGuardianState != GuardianState.Attacking) {
			return;
		}

		// do special stuff
		switch(mAttackType) {
		case AttackType.Fades: break;
		case AttackType.Star:
			if(mAttack2State != Attack2State.FadeOutHurt) {
				// The float cast keeps the ratio from truncating: Life 100 with 30 left gives 0.3,
				// which meets a threshold of 0.3.
				float lifePercentage = (float)getLifeLeft() / Life;
				if(lifePercentage <= _attack2Parameters.minlifePercentageForNextAttack) {
					stopFire();
					startFade(_attack2Parameters.fadeOutAlpha, UnityEngine.Random.Range(_attack2Parameters.minFadeOutSpeed,
						_attack2Parameters.maxFadeOutSpeed));
					mAttack2State = Attack2State.FadeOutHurt;
				}
			} break;
		case AttackType.Tenshinhan:
			{
				mLifeCounter -= damage;
				// The state check keeps a second fade from starting while the first is still
				// running; guardian and clones share one alpha and speed.
				if(mLifeCounter <= 0 && mAttack3State != Attack3State.FadeOutAfterShooting) {
					stopFire();

					float fadeAlpha = _attack3Parameters.fadeOutAlpha;
					float fadeSpeed = UnityEngine.Random.Range(_attack3Parameters.minFadeOutSpeed,
						_attack3Parameters.maxFadeOutSpeed);

					foreach(GuardianClone guardianClone in mGuardianClones) { 
						guardianClone.startFade(fadeAlpha, fadeSpeed); 
					}
					startFade(fadeAlpha, fadeSpeed);

					mAttack3State = Attack3State.FadeOutAfterShooting;
				}
			} break;
		}
	}

	void stopFire()
	{
		switch(mAttackType) {
		case AttackType.Fades:
			stopFire(_attack1Parameters.bulletWave);
			break;
		case AttackType.Star:
			stopFire(_attack2Parameters.bulletWave);
			break;
		case AttackType.Tenshinhan:
			stopFire(_attack3Parameters.bulletWave);
			foreach(GuardianClone guardianClone in mGuardianClones) {
				stopFire(guardianClone._bulletWaves);
			} break;
		}
	}

	void stopFire(BulletWave[] bulletWaves)
	{
		foreach(BulletWave bw in bulletWaves) {
			bw.stop();
		}
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		switch(mGuardianState) {
		case GuardianState.Hidden: break;
		case GuardianState.Appearing:
			// A zero delay skips DelayAfterAppearing and fades out at once.
			if(_delayAfterAppearing > 0) {
				mTimeLeft = _delayAfterAppearing;
				mGuardianState = GuardianState.DelayAfterAppearing;
			} else {
				fadeOutBeforeAttack();
			} break;
		case GuardianState.DelayAfterAppearing: break;
		case GuardianState.FadeOutBeforeAttack: break;
		case GuardianState.Attacking: break;
		case GuardianState.Dead: mShouldDestroy = true; break;
		}
	}

	protected override void playDeadAnimation()
	{
		// The Dead state lets the end of the Death animation set mShouldDestroy, which is why
		// updateDying and updateDead stay empty.
		mGuardianState = GuardianState.Dead;
		killAllClones();
		setAnimation((int)AnimationType.Death);
	}

	protected override void dieInstantly()
	{
		// Clones are notified on an instant death as well as on a played one.
		base.dieInstantly();
		killAllClones();
	}

	void killAllClones()
	{
		foreach(GuardianClone clone in mGuardianClones) {
			clone.onOriginalDied();
		}
	}

	protected override void updateDying()
	{
	}

	protected override void updateDead()
	{
	}

}
