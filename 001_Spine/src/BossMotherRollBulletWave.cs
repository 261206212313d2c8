/*
 * Drives a Spine-animated boss through sleep, an intro, a normal phase and an enraged phase, and
 * then its death sequence. Each update goes through updateLiving, which in the Normal and Enraged
 * states runs updateSpawn and updateFiring with NormalParameters or EnragedParameters. Those
 * parameter objects reroll timers and counts directly on the boss's private fields through
 * reset(). Phase changes come from callbacks: cinematic bar and boss text events during the intro,
 * completion of track 0 animations, bubble deaths that trigger the rage, and Spine events that
 * unlock a shot or burst the eye. Bubbles and spawners are separate objects whose positions are
 * copied from skeleton bones on each skeleton update.
 */
using UnityEngine;
using Selbevio.Core;
using System.Collections.Generic;
using Spine;

public class BossMotherRollBulletWave : BossMotherRollBase {
	/// <summary>
	/// Timing and count ranges shared by both phases; reset() seeds the boss's spawn timer and
	/// per-side spawn count when a phase begins.
	/// </summary>
	[System.Serializable]
	public class Parameters {
		/// <summary>
		/// Hidden from the inspector because Start writes it from the AnimationType of each phase's
		/// shoot animation.
		/// </summary>
		[HideInInspector]
		public int shootAnimationIndex;

		public int minSpawnCountPerSide;
		public int maxSpawnCountPerSide;
		public float minTimeBetweenSpawns;
		public float maxTimeBetweenSpawns;
		public float minTimeBetweenSpawnSide;
		public float maxTimeBetweenSpawnSide;		

		public virtual void reset(BossMotherRollBulletWave boss) {
			// The float Random.Range includes both bounds.
			boss.mSpawnTimeLeft = Random.Range(minTimeBetweenSpawnSide, maxTimeBetweenSpawnSide);
			// The integer Random.Range excludes its upper bound, so this first count lies in
			// [minSpawnCountPerSide, maxSpawnCountPerSide - 1].
			boss.mSpawnCountLeft = Random.Range(minSpawnCountPerSide, maxSpawnCountPerSide);
		}
	}

	[System.Serializable]
	public class ParametersNormal : Parameters {
		public float bulletVelocity;
		public float minTimeBetweenShots;
		public float maxTimeBetweenShots;
		public int minShotChainCount;
		public int maxShotChainCount;
		public float minTimeBetweenChains;
		public float maxTimeBetweenChains;

		public override void reset(BossMotherRollBulletWave boss) {
			base.reset(boss);
			// The chain length comes from the integer Random.Range, so it never reaches
			// maxShotChainCount.
			boss.mShotCount = Random.Range(minShotChainCount, maxShotChainCount);
			boss.mShotTimeLeft = Random.Range(minTimeBetweenChains, maxTimeBetweenChains);
			// Starting in DelayBeforeFire makes the first chain wait the between-chains time that
			// was just rolled.
			boss.mAttackState = AttackState.DelayBeforeFire;
		}
	}

	[System.Serializable]
	public class BulletWaveParameter {		
		public BulletWave[] bulletWaves;
		public AudioClip fireSound;
		public GameObject bulletPrefab;
		public bool useFixedDirection;
		public Vector2 fixedDirection;

		public void fire(GameObject owner, Vector2 direction, Vector3 pos) {			
			foreach (BulletWave bullet in bulletWaves) {
				bullet.setMainDirection(useFixedDirection ? fixedDirection : direction);
				// The fire position is moved one unit lower on z than the given position.
				bullet.setFirePos(pos + new Vector3(0, 0, -1));
				bullet._bulletOwner = owner;
				bullet._bulletPrefab = bulletPrefab;
				// Wave damage is the prefab Bullet's Damage rounded down, e.g. 2.7 becomes 2.
				bullet._bulletDamage = Mathf.FloorToInt(bulletPrefab.GetComponent<Bullet>().Damage);
				// restart() is called last, after every wave has its direction, position, owner,
				// prefab and damage set.
				bullet.restart();
			}
			if (fireSound != null) {
				AudioManager.playOneShot(fireSound); 
			}
		}

		/// <summary>
		/// True while any wave in this pattern is still spawning bullets.
		/// </summary>
		public bool isSpawningBullets() {
			foreach (BulletWave bulletWave in bulletWaves) {
				if (bulletWave.isSpawningBullets()) {
					return true;
				}
			}
			return false;
		}

		public void stopSpawning() {
			foreach (BulletWave bulletWave in bulletWaves) {				
				bulletWave.stop();
			}
		}
	}

	[System.Serializable]
	public class ParametersWave : Parameters {
		public BulletWaveParameter[] bulletWaveEnraged;
		public BulletWaveParameter[] bulletWaveFullyEnraged;
		public float maxLifePercentageForFullyEnraged;
		public float minTimeBetweenShots;
		public float maxTimeBetweenShots;
		public float minTimeBetweenShotsFullyEnraged;
		public float maxTimeBetweenShotsFullyEnraged;

		/// <summary>
		/// Shared cursor for both pattern arrays. Starting at -1 makes the first fire use index 0.
		/// </summary>
		private int mCurrentIndex = -1;

		private bool isSpawningBullets(BulletWaveParameter[] parameters) {
			foreach (BulletWaveParameter param in parameters) {
				if (param.isSpawningBullets()){
					return true;
				}
			}
			return false;
		}

		public bool isSpawningBullets() {
			// Covers both arrays, so a pattern left running from either set keeps the boss
			// waiting.
			return isSpawningBullets(bulletWaveEnraged) || isSpawningBullets(bulletWaveFullyEnraged);
		}

		private void stopSpawning(BulletWaveParameter[] parameters) {
			foreach (BulletWaveParameter param in parameters) {
				param.stopSpawning();
			}
		}

		public void stopSpawning() {
			stopSpawning(bulletWaveEnraged);
			stopSpawning(bulletWaveFullyEnraged);
		}

		public void fire(GameObject owner, Vector2 direction, Vector3 pos, bool fullyEnraged) {
			if (fullyEnraged) {
				fire(owner, direction, pos, ref bulletWaveFullyEnraged);
			} else {
				fire(owner, direction, pos, ref bulletWaveEnraged);
			}
		}

		private void fire(GameObject owner, Vector2 direction, Vector3 pos, ref BulletWaveParameter[] parameter) {
			// Every running wave in both sets is stopped before the next pattern starts.
			stopSpawning();
			// The cursor wraps by the length of whichever array is firing. With 3 enraged
			// patterns, the cursor at 2 and a switch to a 2-entry fully enraged array, (2 + 1) % 2
			// picks index 1.
			mCurrentIndex = (mCurrentIndex + 1) % parameter.Length;
			parameter[mCurrentIndex].fire(owner, direction, pos);
		}

		/// <summary>
		/// Unlike the normal phase, this reset leaves mShotCount alone, because wave firing does
		/// not use chains.
		/// </summary>
		public override void reset(BossMotherRollBulletWave boss) {
			base.reset(boss);
			boss.mShotTimeLeft = Random.Range(minTimeBetweenShots, maxTimeBetweenShots);
			boss.mAttackState = AttackState.DelayBeforeFire;
		}
	}

	/// <summary>
	/// Sleep until wakeup(); NameAppearing through the intro; WakingUp until the Wake_Up animation
	/// ends; Normal while bubbles live; Enraging during Get_Angry; Enraged until death.
	/// </summary>
	private enum BossState {
		Sleep,
		NameAppearing,
		WakingUp,
		Normal,
		Enraging,
		Enraged
	}

	private enum AttackState {
		DelayBeforeFire,
		Firing
	}

	/// <summary>
	/// The order must match the animation names. Start lowercases these names, and an enum value
	/// cast to int indexes the matching name.
	/// </summary>
	private enum AnimationType {
		Death,
		Idle,
		Get_Angry,
		Idle_Rage,
		Idle_After_Death,
		Shoot_Eye_Normal,
		Shoot_Eye_Rage,
		Sleep,
		Wake_Up
	}

	public AudioClip _bossMusic;
	public AudioClip _afterBossMusic;
	public string _afterBossMusicList;

	public AudioClip[] _hitSound;
	public AudioClip _fireSound;
	public AudioClip _angrySound;
	public AudioClip _ambientLoopSound;
	public AudioClip _bloodSpray;

	public string _name;
	public GameObject _healthBarPrefab;
	/// <summary>
	/// Share of the health bar given to the bubbles. The boss's own life fills the rest, 1 -
	/// BubblesHealthPercentage.
	/// </summary>
	public float BubblesHealthPercentage; 
	
	public GameObject _bubblePrefab;
	public string[] _bubbleBoneNames;

	public int MinSpawnCoinValue = 2;
	public int MaxSpawnCoinValue = 10;
	public float SpawnCoinsPerSecond = 10;
	
	public GameObject _spawnObjectPrefab;
	public string[] _spawnBoneNames;
	public GameObject _spawnerPrefab;

	public GameObject _angryEyeObject;
	public string _eyeBoneName;
	public GameObject _bulletPrefab;

	public GameObject _bossTextPrefab;
	public GameObject _shootParticles;
	public GameObject _eyeDeathParticles;
	
	public GameObject _dnaObject;
	public GameObject _dnaObjectDestination;
	public float DNAObjectFlyTime;

	public float RageCameraShakeTime;
	public float RageCameraShakeAmount;
	public float RageVibrationAmount;
	public float _ambientVolumeSpeed = 1f;
	public float RageFlashFadeInTime = 0.25f;
	public float RageFlashShowTime = 0.1f;
	public float RageFlashFadeOutTime = 0.25f;

	public ParametersNormal NormalParameters;
	public ParametersWave EnragedParameters;
	
	public float CameraDirectMoveSpeed;
	
	public ScriptTrigger _bossFinishedTrigger;
	public GameObject[] _objectsToDisableAfterDeath;
	public string _nextObjectiveId;
	public string _nextObjectiveMap;

	private BossState mBossState;
	private AttackState mAttackState;

	/// <summary>
	/// Only living bubbles are kept; onBubbleDie removes entries, so an empty list means every
	/// bubble is dead.
	/// </summary>
	private List<Bubble> mBubbles;

	/// <summary>
	/// Pairs a bubble object with the bone it follows.
	/// </summary>
	private struct Bubble {
		public BossMotherRollBubble bubble;
		public Bone bone;
	}

	private float mSpawnTimeLeft;
	private int mSpawnCountLeft;
	/// <summary>
	/// Index into mSpawners of the side now spawning; it advances once that side's count runs out.
	/// </summary>
	private int mCurrSpawnIndex;
	private Spawner[] mSpawners;
	
	/// <summary>
	/// Set only by the "shoot_normal" Spine event, so shots wait for that point in the shoot
	/// animation.
	/// </summary>
	private bool mCanFire;
	/// <summary>
	/// Reused: the delay before a shoot animation starts, and in the normal phase also the gap
	/// between shots in a chain.
	/// </summary>
	private float mShotTimeLeft;
	private int mShotCount;	
	
	private struct Spawner {
		public Bone bone;
		public BossMotherRollSpawner spawner;
	}

	private Bone mEyeBone;
	private BossMotherRollEye mEye;

	private CinematicBars mCinematicBars;

	/// <summary>
	/// Aim point taken when the "shoot_normal" event fires; mHasTarget is false if no living player
	/// was found then.
	/// </summary>
	private Vector3 mTarget;
	private bool mHasTarget;

	private AudioSource mAmbientLoopSource;
	private float mVolume;

	private GameObject mHealthBarObj;
	private ProgressBar mHealthBar;

	private bool wasDefeated() {
		// A stored value other than 0 under this key means the boss was beaten in an earlier
		// session.
		return SaveManager.getInstance().getInt("boss_mother_roll_defeated", 0) != 0;
	}

	/// <summary>
	/// Moves progress on: next objective and objective map cells, the defeated flag, then the music
	/// list. Both managers are saved.
	/// </summary>
	private void onDefeated() {
		ObjectivesManager.getInstance().setCurrentObjectiveId(_nextObjectiveId);
		MapManager mapManager = MapManager.getInstance();
		mapManager.clearAllCellsOfType(MapManager.CellType.Objective);
		mapManager.addSectionType(_nextObjectiveMap, MapManager.CellType.Objective);
		mapManager.save();
		SaveManager saveManager = SaveManager.getInstance();
		saveManager.setInt("boss_mother_roll_defeated", 1);
		saveManager.save();
		MusicManager.getInstance().setMusicList(_afterBossMusicList);
	}

	// Use this for initialization
	protected override void Start () {
		// Gives lowercased enum names such as Shoot_Eye_Normal becoming "shoot_eye_normal". They
		// are filled before base.Start() runs.
		_animationNames = System.Enum.GetNames(typeof(AnimationType));
		for (int i=_animationNames.Length-1; i>=0; --i) {
			_animationNames[i] = _animationNames[i].ToLower();
		}
		base.Start();

		mSkeletonAnimation.state.Event += onEvent;
		
		mAmbientLoopSource = AudioManager.createLoopedSource(_ambientLoopSound);
		// The ambient loop starts silent; updateLiving fades it in.
		mAmbientLoopSource.volume = 0;
		mVolume = 0;
		mAmbientLoopSource.Play();
		tk2dUIAudioManager.Instance.onMasterSFXVolumeChanged += onVolumeChanged;

		_angryEyeObject.SetActive(false);
		mEye = _angryEyeObject.GetComponent<BossMotherRollEye>();

		_dnaObject.SetActive(false);
		_dnaObject.GetComponent<BossMotherRollDna>()._boss = this;
		
		mBubbles = new List<Bubble>();
		// One bubble is made for each bone name. If a bone name is not found, FindBone returns
		// null for that bubble.
		foreach (string boneName in _bubbleBoneNames) {
			GameObject obj = GameObject.Instantiate(_bubblePrefab) as GameObject;
			Bubble bubble = new Bubble();
			bubble.bone = mSkeletonAnimation.skeleton.FindBone(boneName);
			bubble.bubble = obj.GetComponent<BossMotherRollBubble>();
			bubble.bubble.onKilled += onBubbleDie;
			mBubbles.Add(bubble);
		}
		
		mBossState = BossState.Sleep;
		mAttackState = AttackState.DelayBeforeFire;

		int spawnersNumber = _spawnBoneNames.Length;
		mSpawners = new Spawner[spawnersNumber];
		for (int i=0; i<spawnersNumber; ++i) {
			mSpawners[i].bone = mSkeletonAnimation.skeleton.FindBone(_spawnBoneNames[i]);
			GameObject obj = GameObject.Instantiate(_spawnerPrefab) as GameObject;
			mSpawners[i].spawner = obj.GetComponent<BossMotherRollSpawner>();
		}
		// Spawning begins on a random side; the integer Random.Range keeps the index below
		// spawnersNumber.
		mCurrSpawnIndex = Random.Range(0, spawnersNumber);
		// Seeds spawn and shot timers for the normal phase ahead of time, because updateSpawn and
		// updateFiring do not run before the Normal state.
		NormalParameters.reset(this);
		
		mEyeBone = mSkeletonAnimation.skeleton.FindBone(_eyeBoneName);
		
		mCanFire = false;

		NormalParameters.shootAnimationIndex = (int)AnimationType.Shoot_Eye_Normal;
		EnragedParameters.shootAnimationIndex = (int)AnimationType.Shoot_Eye_Rage;

		// Idle loops on track 1 under the one-shot animations on track 0; here Sleep goes on top
		// of it.
		playIdleAnimation((int)AnimationType.Idle);
		setAnimation((int)AnimationType.Sleep);

		// Places bubbles and spawners on their bones right away, before the first skeleton update
		// callback.
		updateBubblePositions();
		updateSpawnersPositions();

		// A boss already beaten is shown dead at once. No health bar is made, so mHealthBar stays
		// null and the health bar updates are skipped.
		if (wasDefeated()) {
			foreach (Bubble bubble in mBubbles) {
				bubble.bubble.setDead();
			}
			foreach (Spawner spawner in mSpawners) {
				spawner.spawner.setDead();
			}
			setAnimation((int)AnimationType.Idle_After_Death);
			mLifeState = LifeState.Dead;
			foreach (GameObject obj in _objectsToDisableAfterDeath) {
				obj.SetActive(false);
			}
		} else {
			createHealthBar();
			// Kept hidden until the intro's cinematic bars have appeared.
			mHealthBarObj.SetActive(false);
		}
	}

	protected override void OnDestroy() {
		// Cinematic bars are a separate object, so they are removed along with the boss.
		if (mCinematicBars != null) {
			Destroy(mCinematicBars.gameObject);
		}
		tk2dUIAudioManager uiManager = tk2dUIAudioManager.TryGetInstance();
		if (uiManager != null) {
			uiManager.onMasterSFXVolumeChanged -= onVolumeChanged;
		}
		AudioManager.destroyLoopedSource(mAmbientLoopSource);
		base.OnDestroy();
	}

	private void onVolumeChanged(float oldVolume, float volume) {
		// Ambient volume is the boss's fade value times the master SFX volume, e.g. 0.5 × 0.8 =
		// 0.4.
		mAmbientLoopSource.volume = mVolume * volume;
	}

	/// <summary>
	/// Builds a screen-anchored bar: an anchor object under the UI camera, pinned to the upper
	/// centre with a 30-pixel offset left and down, holding the health bar prefab.
	/// </summary>
	private void createHealthBar() {
		tk2dCamera camera =  GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
		GameObject anchorObj = new GameObject();
		anchorObj.transform.parent = camera.transform;			
		// The anchor's local z is set to minus the camera's z.
		anchorObj.transform.localPosition = new Vector3(0, 0, -camera.transform.position.z);		
		tk2dCameraAnchor cameraAnchor = (tk2dCameraAnchor)anchorObj.AddComponent<tk2dCameraAnchor>();
		cameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		cameraAnchor.AnchorOffsetPixels = new Vector2(-30, -30);
		cameraAnchor.AnchorCamera = camera.GetComponent<Camera>();
		cameraAnchor.ForceUpdateTransform();
		mHealthBarObj = GameObject.Instantiate(_healthBarPrefab) as GameObject;
		mHealthBarObj.transform.parent = anchorObj.transform;		
		mHealthBarObj.transform.localPosition = Vector3.zero;
		mHealthBarObj.SetActive(true);
		mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
		mHealthBar.setValue(1f, true);
		// The whole bar hierarchy is moved onto the UI layer.
		Utils.setAllLayers(mHealthBarObj, LayerMask.NameToLayer("UI Layer"));
	}

	/// <summary>
	/// Starts the intro chain: bars appear, then onWakeUpBarAppeared, then onBossTextShowing, then
	/// onWakeUpBarDisappeared, and the skeleton wakes. Players cannot move during it.
	/// </summary>
	public void wakeup() {							
		if (mCinematicBars != null) {
			Destroy(mCinematicBars.gameObject);
		}		
		GameObject cinematicBarsObj = new GameObject();
		mCinematicBars = cinematicBarsObj.AddComponent<CinematicBars>();
		mCinematicBars.OnBarAppeared += onWakeUpBarAppeared;
		mCinematicBars.appear();	
		mBossState = BossState.NameAppearing;
		PlayerManager.getInstance().setPlayersMovement(false, true);
	}
 
	private void onWakeUpBarAppeared() {				
		GameObject textObj = GameObject.Instantiate(_bossTextPrefab) as GameObject;
		BossText bossText = textObj.GetComponent<BossText>();
		bossText._bossType = BossText.BossType.MotherRoll;
		bossText.OnBossTextShowing += onBossTextShowing;
		bossText.show();
		if (mHealthBarObj != null) {
			mHealthBarObj.SetActive(true);
		}
	}

	private void onWakeUpBarDisappeared() {		
		setAnimation((int)AnimationType.Wake_Up);
		mBossState = BossState.WakingUp;
		foreach (Bubble bubble in mBubbles) {
			bubble.bubble.wakeUp();
		}
		PlayerManager.getInstance().setPlayersMovement(true, true);
	}

	/// <summary>
	/// Once the name text is showing, it is told to leave, the bars start closing and the boss
	/// music starts.
	/// </summary>
	private void onBossTextShowing(BossText bossText) {
		bossText.leave();
		mCinematicBars.disappear();
		mCinematicBars.OnBarDisappeared += onWakeUpBarDisappeared;
		// The reference is dropped so that the closing bars are not destroyed early by OnDestroy
		// or a later wakeup, which only destroy the object held here.
		mCinematicBars = null;
		MusicManager.getInstance().playMusic(_bossMusic, true, true, 0);
	}

	/// <summary>
	/// Called when the last bubble dies. The idle track is cleared so Get_Angry plays alone, and
	/// its completion leads to onEnragingFinished.
	/// </summary>
	private void enrage() {
		mBossState = BossState.Enraging;
		stopIdleAnimation();
		setAnimation((int)AnimationType.Get_Angry);
		CameraFollow camera =  GameController.getInstance()._gameCameraFollow;
		camera.addCameraShake(RageCameraShakeTime, new Vector2(RageCameraShakeAmount, RageCameraShakeAmount));
		VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, RageVibrationAmount, RageCameraShakeTime);
		AudioManager.playOneShot(_angrySound);
	}

	private void onEnragingFinished() {		
		_angryEyeObject.SetActive(true);
		// Rolls the enraged timers and puts the attack state back to DelayBeforeFire, so the
		// enraged phase starts with a fresh delay.
		EnragedParameters.reset(this);
		mBossState = BossState.Enraged;
		playIdleAnimation((int)AnimationType.Idle_Rage);
	}

	public override void fixedUpdate () {
		base.fixedUpdate();
		if (mHealthBar != null) {
			mHealthBar.update();
		}
	}

	protected override void updateLiving () {
		// The ambient loop fades in at _ambientVolumeSpeed per second and is capped at 1, e.g. 2
		// seconds to full volume at speed 0.5.
		mVolume = Mathf.Min(1f, mVolume + Time.deltaTime * _ambientVolumeSpeed);
		mAmbientLoopSource.volume = mVolume * tk2dUIAudioManager.Instance.MasterSFXVolume;
		switch (mBossState) {
			case BossState.Sleep:
				break;
			case BossState.NameAppearing:
				break;
			case BossState.WakingUp:
				break;
			case BossState.Normal:
				updateSpawn(NormalParameters);
				updateFiring(NormalParameters);
				break;
			case BossState.Enraging:
				break;
			case BossState.Enraged:
				updateSpawn(EnragedParameters);
				updateFiring(EnragedParameters);
				break;
		}
		if (mHealthBar != null) {
			updateHealthBar();
		}
	}

	protected override void updateDying () {
	}

	protected override void updateDead () {
	}

	/// <summary>
	/// The bar runs from 1 down to 1 - BubblesHealthPercentage while bubbles live, then from there
	/// to 0 with the boss's own life. In other states the current value is kept.
	/// </summary>
	private void updateHealthBar() {			
		float percentageLeft = mHealthBar.getValue();
		switch (mBossState) {
			case BossState.Normal:
				percentageLeft = 0;
				foreach (Bubble bubble in mBubbles) {
					percentageLeft += (float)bubble.bubble.getLifeLeft() / bubble.bubble.Life;
				}
				// Divides by the original bubble count, not by mBubbles.Count, so a removed bubble
				// counts as zero. With 2 bubbles, one full and one dead, and a share of 0.6: 1 / 2
				// = 0.5, then 0.5 × 0.6 + 0.4 = 0.7.
				percentageLeft /= _bubbleBoneNames.Length;
				percentageLeft = percentageLeft * BubblesHealthPercentage + 1 - BubblesHealthPercentage;
			break;
			case BossState.Enraged:
				percentageLeft = (float)getLifeLeft() / Life;			
				// With a share of 0.6, a boss at half life shows 0.5 × 0.4 = 0.2.
				percentageLeft *= (1 - BubblesHealthPercentage);
			break;
		}		 
		mHealthBar.setValue(percentageLeft);
	}

	/// <summary>
	/// When the timer runs out, one object spawns at the current side's bone. The per-side count
	/// then picks either the short gap for the same side or, once spent, the longer gap and the
	/// next side, wrapping round.
	/// </summary>
	private void updateSpawn(Parameters parameters) {
		mSpawnTimeLeft -= Time.deltaTime;
		if (mSpawnTimeLeft <= 0) {
			mSpawners[mCurrSpawnIndex].spawner.spawn();
			
			Bone bone = mSpawners[mCurrSpawnIndex].bone;
			GameObject obj = GameObject.Instantiate(_spawnObjectPrefab) as GameObject;		
			obj.transform.position = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0));
			
			mSpawnCountLeft--;
			if (mSpawnCountLeft <= 0) {
				// The + 1 makes maxSpawnCountPerSide itself reachable in this integer roll.
				mSpawnCountLeft = Random.Range(parameters.minSpawnCountPerSide, parameters.maxSpawnCountPerSide + 1);
				mCurrSpawnIndex = (mCurrSpawnIndex + 1) % mSpawners.Length;
				mSpawnTimeLeft = Random.Range(parameters.minTimeBetweenSpawnSide, parameters.maxTimeBetweenSpawnSide);
			} else {
				mSpawnTimeLeft = Random.Range(parameters.minTimeBetweenSpawns, parameters.maxTimeBetweenSpawns);
			}
		}
	}

	private PlayerController getClosestPlayer() {
		PlayerController target = null;
		// Squared distances are enough for ordering and avoid square roots. The result is null
		// when every player is dead.
		float minhSqrDist = float.MaxValue;
		foreach (PlayerController player in PlayerManager.getInstance().getPlayerList()) {
			if (!player.isDead()) {
				float sqrDist = (transform.position - player.getCenterPos()).sqrMagnitude;			
				if (sqrDist < minhSqrDist) {
					minhSqrDist = sqrDist;
					target = player;
				}
			}
		}
		return target;
	}

	private void updateFiring(Parameters parameters) {					
		// Dispatch compares exact runtime types, so a further subclass of either parameter class
		// matches neither branch and does not fire.
		if (parameters.GetType() == typeof(ParametersNormal)) {
			updateFiring(parameters as ParametersNormal);
		} else if (parameters.GetType() == typeof(ParametersWave)) {
			updateFiring(parameters as ParametersWave);
		}
	}

	private void updateFiring(ParametersNormal parameters) {
		switch (mAttackState) {	
		case AttackState.DelayBeforeFire:
			mShotTimeLeft -= Time.deltaTime;			
			// When the delay ends, the shoot animation starts. Shooting stays locked until its
			// "shoot_normal" event sets mCanFire and picks a target.
			if (mShotTimeLeft <= 0) {
				mAttackState = AttackState.Firing;
				mCanFire = false;
				mHasTarget = false;
				setAnimation(parameters.shootAnimationIndex);
			}			
			break;
		case AttackState.Firing:			
			if (mCanFire) {
				mShotTimeLeft -= Time.deltaTime;
				// On the first pass the timer is already at or below zero from the delay, so the
				// first shot of a chain fires on the first frame after the event.
				if (mShotTimeLeft <= 0) {
					if (mHasTarget) {				
						Vector3 pos = _renderObject.transform.TransformPoint(new Vector3(mEyeBone.WorldX, mEyeBone.WorldY, 0));
						GameObject bullet = GameObject.Instantiate(_bulletPrefab) as GameObject;
						// The bullet goes 0.1 lower on z than the eye bone, and the muzzle
						// particles another 0.1 lower.
						pos.z -= 0.1f;
						bullet.transform.position = pos;
						Bullet bulletComp = bullet.GetComponent<Bullet>();
						// Direction is taken in 2D from the eye to the aim point fixed at the
						// event, so bullets do not track a moving player.
						Vector2 velocity = (((Vector2)(mTarget - pos)).normalized) * parameters.bulletVelocity;
						bulletComp.setVelocity(velocity);
						bulletComp.Owner = gameObject;
						GameObject shootParticles = GameObject.Instantiate(_shootParticles) as GameObject;	
						pos.z -= 0.1f;
						shootParticles.transform.position = pos;	
						AudioManager.playOneShot(_fireSound);	
						// Only a real shot uses up the chain. Without a target, just the
						// between-shots timer is rolled again.
						mShotCount--;			
					}				
					if (mShotCount <= 0) {				
						mShotTimeLeft = Random.Range(parameters.minTimeBetweenChains, parameters.maxTimeBetweenChains);
						mShotCount = Random.Range(parameters.minShotChainCount, parameters.maxShotChainCount);
						mAttackState = AttackState.DelayBeforeFire;
					} else {						
						mShotTimeLeft = Random.Range(parameters.minTimeBetweenShots, parameters.maxTimeBetweenShots);
					}					
				}
			}
			break;		
		}
	}

	/// <summary>
	/// Fires one wave pattern per shoot animation. The boss waits, without counting the delay down,
	/// while any pattern is still spawning bullets.
	/// </summary>
	private void updateFiring(ParametersWave parameters) {
		switch (mAttackState) {
		case AttackState.DelayBeforeFire:
			if (!parameters.isSpawningBullets()) {
				mShotTimeLeft -= Time.deltaTime;			
				if (mShotTimeLeft <= 0) {
					mAttackState = AttackState.Firing;
					mCanFire = false;
					mHasTarget = false;
					setAnimation(parameters.shootAnimationIndex);
				}			
			}	
			break;
		case AttackState.Firing:			
			if (mCanFire && !parameters.isSpawningBullets()) {
				// The threshold is compared with the health bar value, not raw life, so in the
				// enraged phase it is measured on the 0 to 1 - BubblesHealthPercentage scale.
				bool fullyEnraged = mHealthBar.getValue() <= parameters.maxLifePercentageForFullyEnraged;
				if (mHasTarget) {				
					Vector3 pos = _renderObject.transform.TransformPoint(new Vector3(mEyeBone.WorldX, mEyeBone.WorldY, 0));
					pos.z -= 0.1f;
					Vector2 direction = (((Vector2)(mTarget - pos)).normalized);
					parameters.fire(gameObject, direction, pos, fullyEnraged);
					GameObject shootParticles = GameObject.Instantiate(_shootParticles) as GameObject;	
					pos.z -= 0.1f;
					shootParticles.transform.position = pos;						
				}
				if (fullyEnraged) {
					mShotTimeLeft = Random.Range(parameters.minTimeBetweenShotsFullyEnraged, parameters.maxTimeBetweenShotsFullyEnraged);
				} else {						
					mShotTimeLeft = Random.Range(parameters.minTimeBetweenShots, parameters.maxTimeBetweenShots);
				}				
				// Exactly one pattern per animation: the boss goes straight back to the delay,
				// whether or not a target was found.
				mAttackState = AttackState.DelayBeforeFire;				
			}
			break;		
		}
	}	

	protected override void onAnimationComplete (Spine.AnimationState state, int trackIndex, int loopCount) {
		// Only the one-shot track 0 drives state changes; loop completions of the idle animation
		// on track 1 are ignored.
		if (trackIndex != 0) { 
			return;
		}
		if (mLifeState == LifeState.Dying) {			
			// While dying, the end of the death animation switches to the looping Idle_After_Death
			// pose.
			setAnimation((int)AnimationType.Idle_After_Death);
		} else {
			switch (mBossState) {
			case BossState.WakingUp:
				mBossState = BossState.Normal;
				break;
			case BossState.Enraging:
				onEnragingFinished();
				break;
			}
		}
	}

	protected override bool isLoopableAnimation(int animation) {
		switch ((AnimationType)animation) {
			case AnimationType.Idle:
			case AnimationType.Idle_Rage:
			case AnimationType.Idle_After_Death:
			case AnimationType.Sleep:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// After the skeleton is posed, the eye is given the eye bone's skeleton coordinates as its
	/// local position. Bubbles and spawners are moved to world positions.
	/// </summary>
	protected override void onUpdateSkeleton (SkeletonRenderer skeletonRenderer) {
		base.onUpdateSkeleton(skeletonRenderer);
		Vector3 pos = _angryEyeObject.transform.localPosition;
		pos.x = mEyeBone.WorldX;
		pos.y = mEyeBone.WorldY;
		_angryEyeObject.transform.localPosition = pos;

		updateBubblePositions();
		updateSpawnersPositions();
	}

	private void updateBubblePositions() {
		foreach (Bubble bubble in mBubbles) {		
			Vector3 localPos = new Vector3(bubble.bone.WorldX, bubble.bone.WorldY, 0);
			localPos = _renderObject.transform.TransformPoint(localPos);		
			// Each object keeps its own z, so only x and y follow the bone.
			localPos.z = bubble.bubble.transform.position.z;
			bubble.bubble.transform.position = localPos;
		}
	}

	private void updateSpawnersPositions() {
		foreach (Spawner spawner in mSpawners) {		
			Vector3 localPos = new Vector3(spawner.bone.WorldX, spawner.bone.WorldY, 0);
			localPos = _renderObject.transform.TransformPoint(localPos);		
			localPos.z = spawner.spawner.transform.position.z;
			spawner.spawner.transform.position = localPos;
		}
	}

	/// <summary>
	/// The eye's position serves as the boss's centre.
	/// </summary>
	public override Vector3 getCenter() {		
		return _angryEyeObject.transform.position;
	}

	private void onBubbleDie(Enemy enemy) {
		BossMotherRollBubble bubble = (BossMotherRollBubble) enemy;
		// Removes the first entry holding this bubble. The boss enrages only once the list is
		// empty.
		for (int i=mBubbles.Count-1; i>=0; --i) {
			if( mBubbles[i].bubble == bubble) {
				mBubbles.RemoveAt(i);
				break;
			}
		}
		if (mBubbles.Count <= 0) {
			enrage();
		}
	}

	private void playIdleAnimation(int idleAnimation) {
		// Puts the looping idle on track 1, so one-shot animations on track 0 play over it.
		SpineUtils.setAnimation(mSkeletonAnimation, 
		                        1, 
		                        mAnimations[idleAnimation],
		                        true, 
		                        0,
		                        true,
		                        false);
	}

	private void stopIdleAnimation() {
		mSkeletonAnimation.state.ClearTrack(1);
	}

	protected override void updateOverrideRatio(float value) {
		base.updateOverrideRatio(value);
		mEye.updateOverrideRatio(value);
	}

	/// <summary>
	/// CoinValue is zeroed only for base.die() and then restored, so the whole value goes into the
	/// coin shower below. Running enemy waves are stopped.
	/// </summary>
	protected override void die() {
		int coinValue = CoinValue;
		CoinValue = 0;
		base.die();
		CoinValue = coinValue;
		EnragedParameters.stopSpawning();
		CoinManager.getInstance().spawnCoinShower(CoinValue, getCoinSpawnPosition(), SpawnCoinsPerSecond, MinSpawnCoinValue, MaxSpawnCoinValue);
	}

	/// <summary>
	/// Death sequence: bars close in, the death animation plays, explosions burst over the eye,
	/// spawners die, threats are cleared and the players are frozen.
	/// </summary>
	protected override void playDeadAnimation() {
		if (mCinematicBars != null) {
			Destroy(mCinematicBars.gameObject);
		}	
		GameObject cinematicBarsObj = new GameObject();
		mCinematicBars = cinematicBarsObj.AddComponent<CinematicBars>();	
		mCinematicBars.OnBarAppeared += onDeathCinematicBarsAppeared;	
		mCinematicBars.appear();		
		stopIdleAnimation();
		setAnimation((int)AnimationType.Death);
		
		EffectsPrefabsManager effectsManager = EffectsPrefabsManager.getInstance();
		BossMotherRollEye eyeComp = _angryEyeObject.GetComponent<BossMotherRollEye>();
		GameObject explosion;
		float explosionSize = eyeComp._renderObject.GetComponent<tk2dSprite>().GetBounds().size.x;
		int explosionNumber = 5;
		// Centres a row of explosions on the eye: with 5 explosions of width s, the offsets are
		// -2s, -s, 0, s and 2s.
		float startOffset = -explosionSize * explosionNumber * 0.5f + explosionSize * 0.5f;
		for (int i=0; i<explosionNumber; ++i) {
			explosion = GameObject.Instantiate(effectsManager.getBigEnemyDeathPrefab()) as GameObject;
			explosion.transform.position = _angryEyeObject.transform.position + new Vector3(startOffset, 0, -0.5f);
			startOffset += explosionSize;
		}	
				
		foreach (Spawner spawner in mSpawners) {
			spawner.spawner.die();
		}
		
		killAllThreats();	
		
		_angryEyeObject.SetActive(false);
		PlayerManager.getInstance().setPlayersMovement(false, true);
		LogManager.getInstance().onBossKilled(this);
		MusicManager.getInstance().playMusic(_afterBossMusic, true, true, 0);
	}

	private void onDeathCinematicBarsAppeared() {				
		if (mHealthBarObj != null) {
			mHealthBarObj.SetActive(false);
		}
	}

	/// <summary>
	/// Started by the "eye_explode" event. iTween calls onDNAObjectReached on this object by name
	/// when the flight ends.
	/// </summary>
	private void releaseDNAObject() {
		_dnaObject.SetActive(true);
		iTween.MoveTo(_dnaObject, iTween.Hash(
			"position", _dnaObjectDestination.transform.position, 
			"time", DNAObjectFlyTime,
			"easetype", iTween.EaseType.easeInOutSine,
			"oncompletetarget", gameObject,
			"oncomplete", "onDNAObjectReached"			
		));
	}

	/// <summary>
	/// Ends the death sequence: players are freed and the camera's zoom, centre, offset and speed
	/// are restored. The defeat is saved only later, in onDNACaught.
	/// </summary>
	private void onDNAObjectReached() {
		_dnaObject.GetComponent<BossMotherRollDna>().startHovering();
		mCinematicBars.disappear();
		mCinematicBars = null;
		PlayerManager.getInstance().setPlayersMovement(true, true);
        if (_bossFinishedTrigger != null) {
            _bossFinishedTrigger.trigger();
        }
		CameraFollow camera =  GameController.getInstance()._gameCameraFollow;
		camera.setTargetZoom(camera.originalZoomFactor);
		camera.unsetFixedCenter();
		camera.setOffset(camera.originalOffset);
		camera.setZoomSpeed(camera._zoomSpeed);
		camera.setMoveSpeed(CameraDirectMoveSpeed, false);
	}

	public override void onDNACaught() {
		onDefeated();
	}

	/// <summary>
	/// Clears every WalkerRoll and every Bullet in the scene, not only those this boss created.
	/// </summary>
	private void killAllThreats() {
		WalkerRoll[] enemies = FindObjectsOfType<WalkerRoll>();
		foreach (WalkerRoll enemy in enemies) {
			enemy.stopRolling();
			enemy.kill(DamageReceiver.KillReason.Normal);
		}
		
		Bullet[] bullets = FindObjectsOfType<Bullet>();
		foreach (Bullet bullet in bullets) {
			bullet.destroyBullet();
		}
	}

	private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
		switch (e.Data.Name) {
		// Marks the moment in the shoot animation when firing may happen and fixes the aim at the
		// nearest living player's centre.
		case "shoot_normal":
			mCanFire = true;
			PlayerController target = getClosestPlayer();
			if (target != null) {
				mTarget = target.getCenterPos();
				mHasTarget = true;
			}
			break;
		// Bursts the eye: the ambient loop stops, blood sound and particles play, and the DNA
		// object's flight begins.
		case "eye_explode":

			mAmbientLoopSource.Stop();
			AudioManager.playOneShot(_bloodSpray);
			GameObject particles = GameObject.Instantiate(_eyeDeathParticles) as GameObject;
			Vector3 pos = _angryEyeObject.transform.position;
			pos.z -= 0.2f;
			particles.transform.position = pos;
			releaseDNAObject();
			break;
		}
	}

	protected override void playHitSound() {
		// The integer Random.Range excludes its upper bound, so any clip index in the array can be
		// chosen.
		AudioManager.playOneShot(_hitSound[Random.Range(0, _hitSound.Length)]);
	}
}
