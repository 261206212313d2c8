/*
 * Runs a multi-phase boss fight in which an eye slides along a path, fires bullet waves and works
 * with a spike wall, a floater spawner and a ground-eating animation. Start subscribes to the eye
 * and spike-wall events and hides the health bar. awake() opens the eye and startAttacking()
 * enters Phase_1; dealDamage moves to the next phase whenever the life ratio drops below the
 * current phase's threshold. Each attack type is a small state machine: start* resets the shared
 * counters, restart* moves the eye, the slide-done callback arms a timer, and the update* method
 * fires and then repeats or calls onAttackDone. onAttackDone picks the next attack for the current
 * phase, and the eye and spike-wall callbacks do the same, branching on mBossAttackPhase and
 * mAttackType.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossTemple : EnemySkeleton {
	/* Attributes */
	public ScriptTrigger _onFinishTrigger;
	public BossTempleEye _bossEye;
	public BossTempleSpikeWall _spikeWall;
	public WaveSpawner _floatersWaveSpawner;
	public BossTempleDna _dnaObject;
	public GameObject _walkableArea;
	public GameObject _healthBarPrefab; 
	public Animator _groundEatingAnimation;
	public float _eyeEventsSpeed;
	public float _groundEatCameraShakeAmount;
	/// <summary>
	/// Wave used by the eye-move attack; _bulletWaveFocus is used by the focus attack and
	/// _bulletWaveSine is refired continuously during sine attacks.
	/// </summary>
	public BulletWaveParameter _bulletWaveRandom;
	public BulletWaveParameter _bulletWaveFocus;
	public BulletWaveParameter _bulletWaveSine;
	/// <summary>
	/// One settings block per phase; getCurrentParametersPhase maps mBossAttackPhase to the
	/// matching block.
	/// </summary>
	public ParametersPhase1 _parametersPhase1;
	public ParametersPhase2 _parametersPhase2;
	public ParametersPhase3 _parametersPhase3;
	public ParametersPhase4 _parametersPhase4;
	public ParametersPhase5 _parametersPhase5;
	public ScriptTrigger _onBossEyeOpenTrigger;
	public ScriptTrigger _onBossEyeMoveCompletedTrigger;
	private BossState mBossState;
	private BossAttackPhase mBossAttackPhase;
	private EyeMoveAttackState mEyeMoveAttackState;
	private FocusPlayerAttackState mFocusPlayerAttackState;
	private SineAttackState mSineAttackState;
	private AttackType mAttackType;
	/// <summary>
	/// Number of shots or slides the current attack runs; -1 means it repeats until something else
	/// changes the attack or phase.
	/// </summary>
	private int mTotalAttackCount;
	/// <summary>
	/// Starts at 1 in every start* method and counts up toward mTotalAttackCount.
	/// </summary>
	private int mCurrentAttackCount;
	/// <summary>
	/// Countdown shared by the before-attack and after-attack waits of the eye-move and focus
	/// attacks.
	/// </summary>
	private float mAttackTimeLeft;
	/// <summary>
	/// Phase 3 only: focus attacks finished since the spike wall last moved back; compared against
	/// a freshly rolled limit on each check.
	/// </summary>
	private int mPhaseCurrentAttacksCount;
	/// <summary>
	/// Phase 5 only: time left before the spike wall slows down and reverses; updateSpikeWall lets
	/// it go negative while waiting for the slowdown.
	/// </summary>
	private float mSpikeWallTimeLeft;
	/// <summary>
	/// Phase 4 only: delay before the eye reopens, matching the camera-shake duration.
	/// </summary>
	private float mTimeLeft;
	private GameObject mHealthBarObj;
	private ProgressBar mHealthBar;


	/* Enumerations */
	private enum BossState {
		Sleeping = 0,
		Awaking,
		Idle,
		Attacking,
	}

	private enum BossAttackPhase {
		Phase_1 = 0,
		Phase_2,
		Phase_3,
		Phase_4,
		Phase_5,
	}

	private enum AttackType {
		Idle = 0,
		EyeMoveAttack,
		FocusPlayerAttack,
		SineAttack,
	}

	private enum EyeMoveAttackState {
		Moving = 0,
		WaitingBeforeAttack,
		WaitingAfterAttack,
	}

	private enum FocusPlayerAttackState {
		Moving = 0,
		WaitingBeforeAttack,
		WaitingAfterAttack,
	}

	private enum SineAttackState {
		MovingDown = 0,
		MovingUp,
	}


	/* Structures */
	[System.Serializable]
	public class BulletWaveParameter {
		public BulletWave[] bulletWaves;
		public AudioClip fireSound;
		public GameObject bulletPrefab;
		public int bulletDamage;
		public bool useFixedDirection;
		public Vector2 fixedDirection;
	}

	[System.Serializable]
	public class ParametersPhase {
		/// <summary>
		/// Life ratio from 0 to 1 compared with mLife / Life in dealDamage; dropping below it
		/// advances to the next phase.
		/// </summary>
		public float lifePercentage;
		public float minEyeMoveSpeed;
		public float maxEyeMoveSpeed;
		public float minTimeBeforeAttack;
		public float maxTimeBeforeAttack;
		public float minTimeAfterAttack;
		public float maxTimeAfterAttack;
		/// <summary>
		/// Passed to the eye's slideDistance by the eye-move attack.
		/// </summary>
		public float minSlideDistance;
		public float maxSlideDistance;
	}

	[System.Serializable]
	public class ParametersPhase1 : ParametersPhase {
	}

	[System.Serializable]
	public class ParametersPhase2 : ParametersPhase {
	}

	[System.Serializable]
	public class ParametersPhase3 : ParametersPhase {
		public int minSineAttackCount;
		public int maxSineAttackCount;
		public int minFocusAttackCount;
		public int maxFocusAttackCount;
		public int minAttacksCount;
		public int maxAttacksCount;
		public float minSpikeWallSpeed;
		public float maxSpikeWallSpeed;
	}

	[System.Serializable]
	public class ParametersPhase4 : ParametersPhase {
		public int minSineAttackCount;
		public int maxSineAttackCount;
		public int minFocusAttackCount;
		public int maxFocusAttackCount;
		public float beforeSpawnCameraShakeAmount;
		public float beforeSpawnCameraShakeTime;
	}

	[System.Serializable]
	public class ParametersPhase5 : ParametersPhase {
		public int minSineAttackCount;
		public int maxSineAttackCount;
		public int minFocusAttackCount;
		public int maxFocusAttackCount;
		public float minSpikeWallMoveTime;
		public float maxSpikeWallMoveTime;
		public float minSpikeWallSpeed;
		public float maxSpikeWallSpeed;
	}


	/* Unity Methods */
	protected override void Awake() {
		base.Awake();

		// Kept off until Phase 2's idle slide completes, which enables it to start the
		// ground-eating sequence.
		_groundEatingAnimation.enabled = false;
	}

	protected override void Start() {
		base.Start();

		mBossState = BossState.Sleeping;
		mBossAttackPhase = BossAttackPhase.Phase_1;
		mAttackType = AttackType.Idle;

		// The eye and spike-wall events below feed every phase transition except the life
		// thresholds, so they must be wired before awake() or startAttacking() runs.
		_bossEye._bossTemple = this;
		_bossEye.onEyeOpen += onEyeOpen;
		_bossEye.onSlideDone += onEyeSlideDone;
		_spikeWall.onSpikeWallRipped += onSpikeWallRipped;
		_spikeWall.onSpikeWallMovedBack += onSpikeWallMovedBack;
		_spikeWall.onSpikeWallLoopedPath += onSpikeWallLoopedPath;

		createHealthBar();
		// The bar is built visible, then hidden until awake() shows it.
		if (mHealthBarObj != null) {
			mHealthBarObj.SetActive(false);
		}

		_dnaObject.gameObject.SetActive(false);
		_dnaObject._boss = this;

		_walkableArea.SetActive(false);
	}

	private void createHealthBar() {
		// Builds a holder parented to the UI camera, anchored at upper centre with a (-30, -30)
		// pixel offset, and places the instantiated health-bar prefab on it.
		tk2dCamera camera = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
		GameObject parentObj = new GameObject();
		parentObj.transform.parent = camera.transform;
		// Local z is the negative of the camera's world z.
		parentObj.transform.localPosition = new Vector3(0.0f, 0.0f, -camera.transform.position.z);

		tk2dCameraAnchor anchor = parentObj.AddComponent<tk2dCameraAnchor>();
		anchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		anchor.AnchorOffsetPixels = new Vector2(-30.0f, -30.0f);
		anchor.AnchorCamera = camera.GetComponent<Camera>();
		// Applies the anchor immediately so the bar is placed correctly before its first frame.
		anchor.ForceUpdateTransform();

		mHealthBarObj = (GameObject) GameObject.Instantiate(_healthBarPrefab);
		mHealthBarObj.transform.parent = parentObj.transform;
		mHealthBarObj.transform.localPosition = Vector3.zero;
		mHealthBarObj.SetActive(true);

		mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
		// Starts full; dealDamage later sets it to the life ratio.
		mHealthBar.setValue(1.0f, true);

		Utils.setAllLayers(mHealthBarObj, LayerMask.NameToLayer("UI Layer"));
	}

	/* Public Methods */
	public void awake() {
		// Awaking makes the next eye slide completion fire _onBossEyeMoveCompletedTrigger instead
		// of driving attacks.
		mBossState = BossState.Awaking;
		_bossEye.open();

		if (mHealthBarObj != null) {
			mHealthBarObj.SetActive(true);
		}
	}

	public void slideEyeDown() {
		// Slides to path percentage 1, the end restartSineAttack reads as upPos.
		_bossEye.slideToPercentage(1.0f, _eyeEventsSpeed);
	}

	public void onGroundEaten() {
		_bossEye.open();
		// Phase 2 focus attack with count -1, so it repeats until dealDamage moves the fight to
		// Phase 3.
		startFocusPlayerAttack(_parametersPhase2, -1);
	}

	public void onGroundRegurgitated() {
	}

	public override void fixedUpdate() {
		base.fixedUpdate();

		if (mHealthBar != null) {
			mHealthBar.update();
		}
	}

	/// <summary>
	/// Only the Attacking state does per-frame work; the other states wait for eye events or public
	/// calls.
	/// </summary>
	protected override void updateLiving() {
		switch (mBossState) {
			case BossState.Sleeping:
			break;

			case BossState.Awaking:
			break;

			case BossState.Idle:
			break;

			case BossState.Attacking:
				updateAttacks();
			break;
		}
	}

	private void onEyeOpen() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			case BossAttackPhase.Phase_2:
			case BossAttackPhase.Phase_3:
			case BossAttackPhase.Phase_5:
				if (_onBossEyeOpenTrigger != null) {
					_onBossEyeOpenTrigger.trigger();
				}
			break;

			// Phase 4 reopens the eye after its camera-shake delay, and this is where that phase's
			// floaters and sine/focus cycle begin.
			case BossAttackPhase.Phase_4:
				_floatersWaveSpawner.forceStart();
				// Random.Range on ints excludes the maximum: min 2 and max 4 give 2 or 3 slides,
				// and min equal to max gives exactly min.
				startSineAttack(_parametersPhase4, Random.Range(_parametersPhase4.minSineAttackCount, _parametersPhase4.maxSineAttackCount));
			break;
		}
	}

	private void onEyeSlideDone() {
		switch (mBossState) {
			case BossState.Sleeping:
			break;

			case BossState.Awaking:
				if (_onBossEyeMoveCompletedTrigger != null) {
					_onBossEyeMoveCompletedTrigger.trigger();
				}
			break;

			case BossState.Idle:
			break;

			case BossState.Attacking:
				onEyeSlideDoneAttacking();
			break;
		}
	}

	/// <summary>
	/// Routes a finished eye slide to the handler for the attack in progress; Idle covers the slide
	/// toward percentage 0 that setAttackPhase starts in Phases 2, 3 and 5.
	/// </summary>
	private void onEyeSlideDoneAttacking() {
		switch (mAttackType) {
			case AttackType.Idle:
				onEyeSlideDoneAttackingIdle();
			break;

			case AttackType.EyeMoveAttack:
				onEyeSlideDoneEyeMoveAttack();
			break;

			case AttackType.FocusPlayerAttack:
				onEyeSlideDoneFocusPlayerAttack();
			break;

			case AttackType.SineAttack:
				onEyeSlideDoneSineAttack();
			break;
		}
	}

	private void onEyeSlideDoneAttackingIdle() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
				_bossEye.close();
				_groundEatingAnimation.enabled = true;
				// The camera shake lasts as long as the animator's first clip.
				float duration = _groundEatingAnimation.runtimeAnimatorController.animationClips[0].length;
				GameController.getInstance()._gameCameraFollow.addCameraShake(duration, Vector2.one * _groundEatCameraShakeAmount);
			break;

			case BossAttackPhase.Phase_3:
				// Phases 3 and 5 continue when the spike wall reports it was ripped; see
				// onSpikeWallRipped.
				_bossEye.startCalling();
				_spikeWall.startShaking();
			break;

			case BossAttackPhase.Phase_4:
			break;

			case BossAttackPhase.Phase_5:
				_bossEye.startCalling();
				_spikeWall.startShaking();
			break;
		}
	}

	private void onSpikeWallRipped() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
			break;

			case BossAttackPhase.Phase_3:
				// Phase 3: the wall wanders until it loops its path, then moves back to start, and
				// moving back restarts the sine/focus cycle.
				_spikeWall.followRandomPath(Random.Range(_parametersPhase3.minSpikeWallSpeed, _parametersPhase3.maxSpikeWallSpeed));
			break;

			case BossAttackPhase.Phase_4:
			break;

			case BossAttackPhase.Phase_5:
				mSpikeWallTimeLeft = Random.Range(_parametersPhase5.minSpikeWallMoveTime, _parametersPhase5.maxSpikeWallMoveTime);        
				// Phase 5 replaces the wall's paths with _finalPath only, so followPath(0) follows
				// that path; updateSpikeWall then periodically slows and reverses the wall.
				_spikeWall._paths = new Pathway[] { _spikeWall._finalPath };
				_spikeWall.followPath(0, Random.Range(_parametersPhase5.minSpikeWallSpeed, _parametersPhase5.maxSpikeWallSpeed));
				_bossEye.stopCalling();
				startSineAttack(_parametersPhase5, Random.Range(_parametersPhase5.minSineAttackCount, _parametersPhase5.maxSineAttackCount));
			break;
		}
	}

	private void onSpikeWallMovedBack() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
			break;

			case BossAttackPhase.Phase_3:
				_bossEye.stopCalling();
				// Resets the cycle count that onAttackDonePhase3 compares before re-entering Phase
				// 3.
				mPhaseCurrentAttacksCount = 0;
				startSineAttack(_parametersPhase3, Random.Range(_parametersPhase3.minSineAttackCount, _parametersPhase3.maxSineAttackCount));
			break;

			case BossAttackPhase.Phase_4:
			break;

			case BossAttackPhase.Phase_5:
			break;
		}
	}       

	private void onSpikeWallLoopedPath() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
			break;

			case BossAttackPhase.Phase_3:
				_spikeWall.moveBackToStart();
			break;

			case BossAttackPhase.Phase_4:
			break;

			case BossAttackPhase.Phase_5:
			break;
		}
	}

	public void startAttacking() {
		mBossState = BossState.Attacking;
		setAttackPhase(BossAttackPhase.Phase_1);
	}

	/// <summary>
	/// Sets the phase and kicks off its first step; Phases 2, 3 and 5 slide the eye to percentage 0
	/// while Idle, so their real start happens in onEyeSlideDoneAttackingIdle.
	/// </summary>
	private void setAttackPhase(BossAttackPhase phase) {
		mBossAttackPhase = phase;

		switch (phase) {
			case BossAttackPhase.Phase_1:
				startEyeMoveAttack(_parametersPhase1, -1);
			break;

			case BossAttackPhase.Phase_2:
				_bossEye.slideToPercentage(0.0f, _eyeEventsSpeed);
				mAttackType = AttackType.Idle;
			break;

			case BossAttackPhase.Phase_3:
				_bossEye.slideToPercentage(0.0f, _eyeEventsSpeed);
				mAttackType = AttackType.Idle;
			break;

			case BossAttackPhase.Phase_4:
				mTimeLeft = _parametersPhase4.beforeSpawnCameraShakeTime;
				// Stops any slide in progress, so no slide-done event from the previous attack
				// arrives while Phase 4 is idle.
				_bossEye.stopSliding();
				_bossEye.close();
				GameController.getInstance()._gameCameraFollow.addCameraShake(mTimeLeft, Vector2.one * _parametersPhase4.beforeSpawnCameraShakeAmount);
				mAttackType = AttackType.Idle;
			break;

			case BossAttackPhase.Phase_5:
				_bossEye.slideToPercentage(0.0f, _eyeEventsSpeed);
				// Disables the floater spawner that Phase 4 started.
				_floatersWaveSpawner.setDisabled();
				mAttackType = AttackType.Idle;
			break;
		}
	}

	private void updateAttacks() {
		// The spike wall is only steered once Phase 5 leaves Idle, which happens in
		// onSpikeWallRipped together with setting mSpikeWallTimeLeft.
		if (mBossAttackPhase == BossAttackPhase.Phase_5 && mAttackType != AttackType.Idle) {
			updateSpikeWall();
		}

		switch (mAttackType) {
			case AttackType.Idle:
				updateIdleAttack();
			break;

			case AttackType.EyeMoveAttack:
				updateEyeMoveAttack();
			break;

			case AttackType.FocusPlayerAttack:
				updateFocusPlayerAttack();
			break;

			case AttackType.SineAttack:
				updateSineAttack();
			break;
		}
	}

	private void updateIdleAttack() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
			break;

			case BossAttackPhase.Phase_3:
			break;

			case BossAttackPhase.Phase_4:
				mTimeLeft -= Time.deltaTime;
				// open() is called on every frame the timer is at or below zero while the type
				// stays Idle; startSineAttack in onEyeOpen is what moves the phase out of Idle.
				if (mTimeLeft <= 0.0f) {
					_bossEye.open();
				}
			break;

			case BossAttackPhase.Phase_5:
			break;
		}
	}

	/// <summary>
	/// Alternates the Phase 5 wall between moving and slowing down. Example: with 0.01s left and a
	/// 0.02s frame, the first check sees the timer cross zero and sets target velocity 0.5; from
	/// then on the timer stays negative and each frame checks the speed.
	/// </summary>
	private void updateSpikeWall() {
		if (mSpikeWallTimeLeft > 0.0f && mSpikeWallTimeLeft - Time.deltaTime <= 0.0f) {
			_spikeWall.setTargetVelocity(0.5f);
		}

		mSpikeWallTimeLeft -= Time.deltaTime;
		if (mSpikeWallTimeLeft >= 0.0f) {
			return;
		}

		// The small margin over 0.5 allows for float error; once slowed, the wall gets a new
		// random speed, reversed direction and a new move time.
		if (_spikeWall.getCurrentVelocity() <= 0.50001f) {
			_spikeWall.setTargetVelocity(Random.Range(_parametersPhase5.minSpikeWallSpeed, _parametersPhase5.maxSpikeWallSpeed));
			_spikeWall.setReverse(!_spikeWall.isReversed());
			mSpikeWallTimeLeft = Random.Range(_parametersPhase5.minSpikeWallMoveTime, _parametersPhase5.maxSpikeWallMoveTime);
		}
	}

	/// <summary>
	/// Chains the next attack for the phase; Phases 1 and 2 use count -1 attacks, so they never
	/// reach this and only change through dealDamage.
	/// </summary>
	private void onAttackDone() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			break;

			case BossAttackPhase.Phase_2:
			break;

			case BossAttackPhase.Phase_3:
				onAttackDonePhase3();
			break;

			case BossAttackPhase.Phase_4:
				onAttackDonePhase4();
			break;

			case BossAttackPhase.Phase_5:
				onAttackDonePhase5();
			break;
		}
	}

	private void onAttackDonePhase3() {
		switch (mAttackType) {
			case AttackType.SineAttack:
				startFocusPlayerAttack(_parametersPhase3, Random.Range(_parametersPhase3.minFocusAttackCount, _parametersPhase3.maxFocusAttackCount));
			break;

			case AttackType.FocusPlayerAttack:
				++mPhaseCurrentAttacksCount;
				// The limit is rolled again on each check with an exclusive maximum: min 2 and max
				// 4 stop once the count reaches 2 or 3. Re-entering Phase_3 slides the eye down
				// and waits for the spike wall again.
				if (mPhaseCurrentAttacksCount >= Random.Range(_parametersPhase3.minAttacksCount, _parametersPhase3.maxAttacksCount)) {
					setAttackPhase(BossAttackPhase.Phase_3);
				} else {
					startSineAttack(_parametersPhase3, Random.Range(_parametersPhase3.minSineAttackCount, _parametersPhase3.maxSineAttackCount));
				}
			break;
		}
	}

	private void onAttackDonePhase4() {
		switch (mAttackType) {
			case AttackType.SineAttack:
				startFocusPlayerAttack(_parametersPhase4, Random.Range(_parametersPhase4.minFocusAttackCount, _parametersPhase4.maxFocusAttackCount));
			break;

			case AttackType.FocusPlayerAttack:
				startSineAttack(_parametersPhase4, Random.Range(_parametersPhase4.minSineAttackCount, _parametersPhase4.maxSineAttackCount));
			break;
		}
	}

	private void onAttackDonePhase5() {
		switch (mAttackType) {
			case AttackType.SineAttack:
				startFocusPlayerAttack(_parametersPhase5, Random.Range(_parametersPhase5.minFocusAttackCount, _parametersPhase5.maxFocusAttackCount));
			break;

			case AttackType.FocusPlayerAttack:
				startSineAttack(_parametersPhase5, Random.Range(_parametersPhase5.minSineAttackCount, _parametersPhase5.maxSineAttackCount));
			break;
		}
	}

	/// <summary>
	/// The start* methods all set the total and reset the current count to 1 before the first
	/// restart; restart* keeps the counters so repeats continue the same run.
	/// </summary>
	private void startEyeMoveAttack(ParametersPhase parameters, int attackCount) {
		mTotalAttackCount = attackCount;
		mCurrentAttackCount = 1;
		restartEyeMoveAttack(parameters);
	}

	private void restartEyeMoveAttack(ParametersPhase parameters) {
		mAttackType = AttackType.EyeMoveAttack;
		_bossEye.slideDistance(parameters.minSlideDistance, parameters.maxSlideDistance, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
		mEyeMoveAttackState = EyeMoveAttackState.Moving;
	}

	private void startFocusPlayerAttack(ParametersPhase parameters, int attackCount) {
		mTotalAttackCount = attackCount;
		mCurrentAttackCount = 1;
		restartFocusPlayerAttack(parameters);
	}

	private void restartFocusPlayerAttack(ParametersPhase parameters) {
		mAttackType = AttackType.FocusPlayerAttack;
		// With no players the type is set but the eye is not moved and the focus state is left as
		// it was.
		PlayerController player = getRandomPlayer();
		if (player == null) {
			return;
		}

		_bossEye.slideToY(player.getCenterPos().y, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
		mFocusPlayerAttackState = FocusPlayerAttackState.Moving;
	}

	private void startSineAttack(ParametersPhase parameters, int attackCount) {
		mTotalAttackCount = attackCount;
		mCurrentAttackCount = 1;
		restartSineAttack(parameters);
	}

	/// <summary>
	/// Starts the sweep toward whichever path end is farther from the eye: an eye nearer downPos
	/// (percentage 0) slides to 1, otherwise to 0.
	/// </summary>
	private void restartSineAttack(ParametersPhase parameters) {
		mAttackType = AttackType.SineAttack;

		Vector2 eyePos = _bossEye.transform.position;
		Vector3 downPos = _bossEye._pathLimits.getWorldPointAt(0.0f);
		Vector3 upPos = _bossEye._pathLimits.getWorldPointAt(1.0f);

		if (Mathf.Abs(eyePos.y - downPos.y) < Mathf.Abs(eyePos.y - upPos.y)) {
			_bossEye.slideToPercentage(1.0f, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
			mSineAttackState = SineAttackState.MovingUp;
		} else {
			_bossEye.slideToPercentage(0.0f, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
			mSineAttackState = SineAttackState.MovingDown;
		} 
	}

	private void onEyeSlideDoneEyeMoveAttack() {
		// Ignores slide completions that are not the move this attack started.
		if (mEyeMoveAttackState != EyeMoveAttackState.Moving) {
			return;
		}

		ParametersPhase parameters = getCurrentParametersPhase();
		mAttackTimeLeft = Random.Range(parameters.minTimeBeforeAttack, parameters.maxTimeBeforeAttack);
		mEyeMoveAttackState = EyeMoveAttackState.WaitingBeforeAttack;
	}

	private void onEyeSlideDoneFocusPlayerAttack() {
		if (mFocusPlayerAttackState != FocusPlayerAttackState.Moving) {
			return;
		}

		ParametersPhase parameters = getCurrentParametersPhase();
		mAttackTimeLeft = Random.Range(parameters.minTimeBeforeAttack, parameters.maxTimeBeforeAttack);
		mFocusPlayerAttackState = FocusPlayerAttackState.WaitingBeforeAttack;
	}

	/// <summary>
	/// The post-increment stops after mTotalAttackCount slides: with total 3 the checks compare 1,
	/// 2 and then 3 against 3, so the third arrival ends the attack. A total of 0 still gives one
	/// slide, and -1 keeps the eye sweeping indefinitely.
	/// </summary>
	private void onEyeSlideDoneSineAttack() {
		if (mTotalAttackCount >= 0) {
			if (mCurrentAttackCount++ >= mTotalAttackCount) {
				onAttackDone();
				return;
			}
		}

		ParametersPhase parameters = getCurrentParametersPhase();
		switch (mSineAttackState) {
			case SineAttackState.MovingDown:
				_bossEye.slideToPercentage(1.0f, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
				mSineAttackState = SineAttackState.MovingUp;
			break;

			case SineAttackState.MovingUp:
				_bossEye.slideToPercentage(0.0f, Random.Range(parameters.minEyeMoveSpeed, parameters.maxEyeMoveSpeed));
				mSineAttackState = SineAttackState.MovingDown;
			break;
		}
	}

	private void updateEyeMoveAttack() {
		switch (mEyeMoveAttackState) {
			case EyeMoveAttackState.Moving:
			break;

			case EyeMoveAttackState.WaitingBeforeAttack:
				mAttackTimeLeft -= Time.deltaTime;
				if (mAttackTimeLeft <= 0.0f) {
					ParametersPhase parameters = getCurrentParametersPhase();
					fire(_bulletWaveRandom);
					mAttackTimeLeft = Random.Range(parameters.minTimeAfterAttack, parameters.maxTimeAfterAttack);
					mEyeMoveAttackState = EyeMoveAttackState.WaitingAfterAttack;
				}
			break;

			case EyeMoveAttackState.WaitingAfterAttack:
				mAttackTimeLeft -= Time.deltaTime;
				if (mAttackTimeLeft <= 0.0f) {
					// Counts shots: with total 2, the first wait ends with current 1, so it
					// increments and restarts; the second wait ends with current 2 and the attack
					// finishes.
					if (mTotalAttackCount >= 0 && mCurrentAttackCount >= mTotalAttackCount) {
						onAttackDone();
					} else {
						++mCurrentAttackCount;
						restartEyeMoveAttack(getCurrentParametersPhase());
					}
				}
			break;
		}
	}

	private void updateFocusPlayerAttack() {
		switch (mFocusPlayerAttackState) {
			case FocusPlayerAttackState.Moving:
			break;

			case FocusPlayerAttackState.WaitingBeforeAttack:
				mAttackTimeLeft -= Time.deltaTime;
				if (mAttackTimeLeft <= 0.0f) {
					ParametersPhase parameters = getCurrentParametersPhase();
					fire(_bulletWaveFocus);
					mAttackTimeLeft = Random.Range(parameters.minTimeAfterAttack, parameters.maxTimeAfterAttack);
					mFocusPlayerAttackState = FocusPlayerAttackState.WaitingAfterAttack;
				}
			break;

			case FocusPlayerAttackState.WaitingAfterAttack:
				mAttackTimeLeft -= Time.deltaTime;
				if (mAttackTimeLeft <= 0.0f) {
					if (mTotalAttackCount >= 0 && mCurrentAttackCount >= mTotalAttackCount) {
						onAttackDone();
					} else {
						++mCurrentAttackCount;
						restartFocusPlayerAttack(getCurrentParametersPhase());
					}
				}
			break;
		}
	}

	private void updateSineAttack() {
		// Refires only when every wave in the set has stopped spawning, giving a steady stream
		// while the eye sweeps.
		if (!isFiringBullets(_bulletWaveSine)) {
			fire(_bulletWaveSine);
		}
	}

	private PlayerController getRandomPlayer() {
		List<PlayerController> players = PlayerManager.getInstance().getPlayerList();
		if (players == null || players.Count <= 0) {
			return null;
		}

		// Random.Range on ints excludes Count, so any valid index can be picked.
		return players[Random.Range(0, players.Count)];
	}

	private bool isFiringBullets(BulletWaveParameter parameter) {
		foreach (BulletWave wave in parameter.bulletWaves) {
			if (wave.isSpawningBullets()) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Aims either along fixedDirection or at a random player's centre; with no player and no fixed
	/// direction, nothing fires.
	/// </summary>
	private void fire(BulletWaveParameter parameter) {
		Vector2 direction = parameter.fixedDirection;
		if (!parameter.useFixedDirection) {
			PlayerController targetPlayer = getRandomPlayer();
			if (targetPlayer == null) {
				return;
			}

			direction = targetPlayer.getCenterPos() - _bossEye.transform.position;
			direction.Normalize();
		}

		// Facing is left alone for nearly vertical shots, where the sign of x would be unreliable.
		if (!Utils.approximately(direction.x, 0.0f, 0.00001f)) {
			setFacingDirection(Mathf.Sign(direction.x));
		}

		// Each wave fires from the eye's position moved by -1 on z.
		Vector3 firePos = _bossEye.transform.position + new Vector3(0.0f, 0.0f, -1.0f);
		foreach (BulletWave wave in parameter.bulletWaves) {
			wave.setMainDirection(direction);
			wave.setFirePos(firePos);
			wave._bulletOwner = gameObject;
			wave._bulletPrefab = parameter.bulletPrefab;
			wave._bulletDamage = parameter.bulletDamage;
			wave.restart();
		}

		if (parameter.fireSound != null) {
			AudioManager.playOneShot(parameter.fireSound, true);
		}
	}

	private ParametersPhase getCurrentParametersPhase() {
		switch (mBossAttackPhase) {
			case BossAttackPhase.Phase_1:
			return _parametersPhase1;

			case BossAttackPhase.Phase_2:
			return _parametersPhase2;

			case BossAttackPhase.Phase_3:
			return _parametersPhase3;

			case BossAttackPhase.Phase_4:
			return _parametersPhase4;

			case BossAttackPhase.Phase_5:
			return _parametersPhase5;

			default:
			return null;
		}
	}

	/// <summary>
	/// The life ratio uses float casts to avoid integer division. Example: Life 100, mLife 45 gives
	/// 0.45, and a Phase_1 threshold of 0.5 moves to Phase_2. Only one phase advances per call,
	/// even if the hit crosses several thresholds.
	/// </summary>
	public override void dealDamage(int damage) {
		base.dealDamage(damage);
		float lifePercentage = (float) mLife / (float) Life;
		if (mHealthBar != null) {
			mHealthBar.setValue(lifePercentage);
		}

		// The bar still updates on a killing blow, but no phase changes after death.
		if (mLifeState != LifeState.Living) {
			return;
		}

		ParametersPhase parameters = getCurrentParametersPhase();
		if (parameters != null && lifePercentage < parameters.lifePercentage) {
			setAttackPhase(mBossAttackPhase + 1);
		}        
	}

	/// <summary>
	/// Death plays the regurgitate state, destroys the spike wall, shows the DNA object and enables
	/// the walkable area that Start hid.
	/// </summary>
	protected override void playDeadAnimation() {
		base.playDeadAnimation();

		_groundEatingAnimation.SetBool("regurgitate", true);
		_spikeWall.explode();
		_dnaObject.gameObject.SetActive(true);
		_dnaObject.startHovering();
		_walkableArea.SetActive(true);
	}

	/// <summary>
	/// Fires _onFinishTrigger; Start gives _dnaObject a back-reference to this boss.
	/// </summary>
	public void onDNACaught() {
		_onFinishTrigger.trigger();
	}

	public override Vector3 getCenter() {
		return transform.position;
	}

	/// <summary>
	/// Returning false keeps the boss object after death.
	/// </summary>
	public override bool shouldDestroy() {
		return false;
	}
}
