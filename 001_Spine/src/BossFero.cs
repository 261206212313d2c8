/*
 * Runs a mirrored boss fight through sleeping, waking, attacking and raging states, and, while
 * attacking, through four phases in order: lights, monitors, head base and head final. Two Spine
 * skeletons, the main one (Right) and a flipped copy (Left), are animated together, and completion
 * callbacks from both feed a state machine. That state machine exposes a vulnerability, starts
 * cycling attack configs, and reacts when the vulnerability is destroyed by raging, advancing the
 * phase or dying. Each living update polls the current phase to rotate attacks or to wait for
 * enemy bullets to clear, then rebuilds the health bar from the life left in that phase's
 * vulnerabilities. A per-level save flag selects the long or short intro animations.
 */
using System;
using System.Collections.Generic;
using Spine;
using Event = Spine.Event;

public class BossFero : EnemySkeleton
{
	#region Constants
	/// <summary>
	/// Body animations run on this track; setAnimation resets to the setup pose only here, and the
	/// raging and head-final steps react only to completions on this track.
	/// </summary>
	private const int Track_Normal = 0;
	/// <summary>
	/// Expose and "out" overlays play on this track, often on one side only; completions here drive
	/// the lights, monitors and head-base exposure steps.
	/// </summary>
	private const int Track_Effects = 1;
	#endregion

	#region Enums and Classes
	/// <summary>
	/// Left selects _renderObjectFlip and Right selects mSkeletonAnimation (see getSkeleton).
	/// </summary>
	public enum BossSide { Left, Right };
	enum BossState { Sleeping, WakingUp, Attacking, Raging };
	enum AttackPhase { Sleeping, Lights, Monitors, HeadBase, HeadFinal }
	enum LightsPhaseState { WaitingForExpose, Attacking, DoubleBulletHell }
	enum MonitorsPhaseState { WaitingForExpose, Attacking, DoubleMissileAttack }
	enum HeadBasePhaseState { AttackBeforeExpose, WaitingForExpose, Attacking }
	enum HeadFinalPhaseState { FakeDeath, Resurrection, Attacking }

	/// <summary>
	/// Each value's lowercased name is stored in _animationNames at the same index, and the same
	/// int indexes mAnimations in setAnimation; for example Start_Short_Sleep (2) becomes
	/// "start_short_sleep".
	/// </summary>
	public enum AnimationType
	{
		// Don't change the indexes: they need to correspond to the Spine indexes
		Sleep, Start, Start_Short_Sleep, Start_Short,
		Shoot, Shoot_2, Expose_Bottom, Expose_Light, Expose_Monitor,
		Idle, Idle_Rage, Light_Out, Monitor_Out, Monitor_Out_Static, Bottom_Out, Rage,
		Rebirth, Death, Death_Final
	}
	#endregion

	#region Fields and Properties
	public UnityEngine.AudioClip[] _attackSounds;
	public float _attackSoundProbability;
	public UnityEngine.AudioClip[] _hitSounds;
	/// <summary>
	/// Compared against Random.Range(0f, 1f) on every hit, so 0.25 plays a hit clip on roughly one
	/// hit in four, and 1 plays one on every hit.
	/// </summary>
	public float _hitSoundProbability;
	/// <summary>
	/// The Left-side skeleton, animated in step with mSkeletonAnimation through setAnimations.
	/// </summary>
	public SkeletonAnimation _renderObjectFlip;
	public UnityEngine.GameObject _healthBarPrefab;
	/// <summary>
	/// The minimum, the maximum and the rate below are passed to spawnCoinShower when the boss
	/// dies.
	/// </summary>
	public int MinSpawnCoinValue = 2;
	public int MaxSpawnCoinValue = 10;
	public float SpawnCoinsPerSecond = 10;
	/// <summary>
	/// Pool from which a light is picked at random for each exposure; the lights phase ends once
	/// none is both inactive and alive.
	/// </summary>
	public BossFeroVulnerability[] _vulnerabilityLights;
	public BossFeroVulnerability[] _vulnerabilityMonitors;
	public BossFeroVulnerability _vulnerabilityHeadButton;
	public BossFeroVulnerability _vulnerabilityHead;
	/// <summary>
	/// Bone names on the flipped skeleton that are shrunk to zero scale on every skeleton update.
	/// </summary>
	public string[] _flippedBonesToHide;
	public UnityEngine.AudioClip[] _eventSounds;
	/// <summary>
	/// The current level name is appended to this prefix, giving the key "fero_first_time_L" for
	/// level L.
	/// </summary>
	public string _firstTimeSaveCheckId = "fero_first_time";
	/// <summary>
	/// Used as the text trigger delay on a first visit; the normal delay below is used on later
	/// visits.
	/// </summary>
	public float _showBossTextFirstTimeDelay = 11;
	public float _showBossTextNormalDelay = 3;

	/// <summary>
	/// The attacks are run in order and wrap around while a phase is in its attacking state.
	/// </summary>
	[Serializable]
	public class PhaseParameters {
    	public BossFeroAttackConfig[] attacks;
    }

	[Serializable]
    public class PhaseLightsParameters : PhaseParameters {
    	/// <summary>
    	/// Runs after a rage when lights remain, before the next light is exposed.
    	/// </summary>
    	public BossFeroAttackConfig doubleAttack;
	}

	[Serializable]
    public class PhaseMonitorsParameters : PhaseParameters {
    	public BossFeroAttackConfig doubleAttack;
    }

    [Serializable]
    public class PhaseHeadBaseParameters : PhaseParameters {
    	/// <summary>
    	/// Runs when the head-base phase is entered, before the bottom is exposed.
    	/// </summary>
    	public BossFeroAttackConfig startAttack;
    }

    public PhaseLightsParameters _phaseLightsParameters;
    public PhaseMonitorsParameters _phaseMonitorsParameters;
    public PhaseHeadBaseParameters _phaseHeadBaseParameters;
    public PhaseParameters _phaseHeadFinalParameters;

	public ScriptTriggerAfterTime _showBossTextTrigger;

	BossState mBossState;
	AttackPhase mAttackPhase;
	LightsPhaseState mLightsPhaseState;
	MonitorsPhaseState mMonitorsPhaseState;
	HeadBasePhaseState mHeadBasePhaseState;
	HeadFinalPhaseState mHeadFinalPhaseState;
	Bone[] mBonesToHide;

	UnityEngine.GameObject mHealthBarObj;

	ProgressBar mHealthBar;
	UnityEngine.CircleCollider2D[] mHeadColliders;
	/// <summary>
	/// The vulnerability picked for the current exposure, or null. Its _side decides which
	/// skeleton's completion is accepted, and null falls back to Right.
	/// </summary>
	BossFeroVulnerability mCurrentVulnerability;
	/// <summary>
	/// Index into the current phase's attacks; it is reset to 0 on each phase change and attack
	/// start, and advanced modulo the list length.
	/// </summary>
	int mCurrentAttackIndex;

	/// <summary>
	/// Keyed by clip name, so two clips with the same name would make Dictionary.Add throw in
	/// Start.
	/// </summary>
	Dictionary<string, UnityEngine.AudioClip> mEventSounds;

	/// <summary>
	/// True until a waking animation has completed once for this level.
	/// </summary>
	bool mIsFirstTime;
	#endregion

	#region Unity lifecycle
	// Use this for initialization
	protected override void Start()
	{
		// A missing key reads as 0, so a level never seen before counts as a first visit.
		int firstTime = SaveManager.getInstance().getInt(getFirstTimeSaveCheckId(), 0);
		mIsFirstTime = firstTime == 0;

		// Create the list of animation names
		_animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = _animationNames.Length - 1; i >=0; i--) {
			_animationNames[i] = _animationNames[i].ToLower();
		}

		// Setup current state
		base.Start();
		// The fight begins asleep. The first-time path loops the long Sleep animation, and later
		// visits loop Start_Short_Sleep with a shorter text delay.
		setBossState(BossState.Sleeping);
		setAttackPhase(AttackPhase.Sleeping);
		if (mIsFirstTime) {
			setAnimations((int)AnimationType.Sleep);
			_showBossTextTrigger._delay = _showBossTextFirstTimeDelay;
		}
		else {
			setAnimations((int)AnimationType.Start_Short_Sleep);
			_showBossTextTrigger._delay = _showBossTextNormalDelay;
		}

		// Listen to animations
		_renderObjectFlip.state.Complete += onAnimationCompleteMirror;
		mSkeletonAnimation.state.Event += onAnimationEventRight;
		_renderObjectFlip.state.Event += onAnimationEventLeft;
		
		// Setup flipped bones
		int nBonesToHide = _flippedBonesToHide.Length;
		mBonesToHide = new Bone[nBonesToHide];
		for (int i = 0; i < nBonesToHide; i++) {
			// Resolved once so that onUpdateSkeleton can rescale the bones without any name
			// lookups.
			mBonesToHide[i] = _renderObjectFlip.skeleton.FindBone(_flippedBonesToHide[i]);
		}

		// Create attacks
		setupLights();
		setupMonitors();
		setupHeadBase();
		setupHeadFinal();

		// Startup boss health bar
		createHealthBar();
		// The bar is created active so that its ProgressBar can be found, then hidden until
		// wakeUp.
		mHealthBarObj.SetActive(false);

		// Setup vulnerabilities
		mHeadColliders = _vulnerabilityHead.GetComponents<UnityEngine.CircleCollider2D>();

		// Cache sounds
		mEventSounds = new Dictionary<string, UnityEngine.AudioClip>();
		foreach (UnityEngine.AudioClip audio in _eventSounds) {
			mEventSounds.Add(audio.name, audio);
		}
	}
	#endregion

	#region Save state
	string getFirstTimeSaveCheckId() {
		string level = LevelManager.getInstance().getCurrentLevelName();
		// The key is built per level, so each level tracks its own first visit.
		return _firstTimeSaveCheckId + "_" + level;
	}

	/// <summary>
	/// Called when the waking animation completes. The flag is written and saved at once, so the
	/// next visit uses the short intro.
	/// </summary>
	void setFirstTimeComplete() {
		SaveManager save = SaveManager.getInstance();
		save.setInt(getFirstTimeSaveCheckId(), 1);
		save.save();
	}
	#endregion

	#region Attacking
	/// <summary>
	/// Returns true as soon as one managed bullet sits on either enemy-bullet layer, and false for
	/// an empty list. The phases use this check to wait for the screen to clear before exposing
	/// again.
	/// </summary>
	bool areEnemyBulletsActive()
	{
		int enemyBulletLayer = UnityEngine.LayerMask.NameToLayer("Enemy Bullet");
		int noWallEnemyBulletLayer = UnityEngine.LayerMask.NameToLayer("Nowall Enemy Bullet");
		List<Bullet> allBullets = BulletManager.getInstance().getBulletList();
		foreach (Bullet bullet in allBullets) {
			if (bullet.gameObject.layer == enemyBulletLayer || bullet.gameObject.layer == noWallEnemyBulletLayer) {
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Health Bar
	void createHealthBar()
	{	
		tk2dCamera uiCam = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
		UnityEngine.GameObject anchorObj = new UnityEngine.GameObject();
		anchorObj.transform.parent = uiCam.transform;
		// The anchor's local z is set to the negative of the camera's z.
		anchorObj.transform.localPosition = new UnityEngine.Vector3(0, 0, -uiCam.transform.position.z);
		tk2dCameraAnchor anchor = anchorObj.AddComponent<tk2dCameraAnchor>();
		// The bar is pinned 30 pixels in from the lower-right corner of the UI camera.
		anchor.AnchorPoint = tk2dBaseSprite.Anchor.LowerRight;
		anchor.AnchorOffsetPixels = new UnityEngine.Vector2(-30, -30);
		anchor.AnchorCamera = uiCam.GetComponent<UnityEngine.Camera>();
		anchor.ForceUpdateTransform();

		mHealthBarObj = (UnityEngine.GameObject) UnityEngine.GameObject.Instantiate(_healthBarPrefab);
		mHealthBarObj.transform.parent = anchorObj.transform;
		mHealthBarObj.transform.localPosition = UnityEngine.Vector3.zero;
		mHealthBarObj.SetActive(true);
		mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
		mHealthBar.setValue(1, true);
		// Every child is moved to the "UI Layer" as well, not only the root object.
		Utils.setAllLayers(mHealthBarObj, UnityEngine.LayerMask.NameToLayer("UI Layer"));
	}
	#endregion

	#region Attack Setup
	/// <summary>
	/// Calls setup(this) on each entry in the shared attacks list; the callers below set up their
	/// extra configs first.
	/// </summary>
	void setupPhase(PhaseParameters parameters)
	{
		foreach (BossFeroAttackConfig config in parameters.attacks) {
			config.setup(this);
		}
	}

	void setupLights()
	{
		_phaseLightsParameters.doubleAttack.setup(this);
		setupPhase(_phaseLightsParameters);
	}
	
	void setupMonitors()
	{
		_phaseMonitorsParameters.doubleAttack.setup(this);
		setupPhase(_phaseMonitorsParameters);
	}
	
	void setupHeadBase()
	{
		_phaseHeadBaseParameters.startAttack.setup(this);
		setupPhase(_phaseHeadBaseParameters);
	}

	void setupHeadFinal()
	{
		setupPhase(_phaseHeadFinalParameters);
	}
	#endregion

	#region Vulnerability
	/// <summary>
	/// Shuffles a copy of the array, so the caller's order is untouched, then takes the first entry
	/// that is inactive (not currently shown) and not dead. The result is a random pick among the
	/// eligible entries. It also sets mCurrentVulnerability, to null when none qualifies, and
	/// callers read null as "phase exhausted".
	/// </summary>
	BossFeroVulnerability getAvailableVulnerability(BossFeroVulnerability[] vulnerabilities)
	{	
		List<BossFeroVulnerability> vulnerabilityList = new List<BossFeroVulnerability>();
		vulnerabilityList.AddRange(vulnerabilities);
		Utils.shuffle(vulnerabilityList);

		mCurrentVulnerability = null;
		foreach (BossFeroVulnerability vulnerability in vulnerabilityList) {
			if (!vulnerability.gameObject.activeSelf && !vulnerability.isDead()) {
				mCurrentVulnerability = vulnerability;
				break;
			}
		}

		return mCurrentVulnerability;
	}

	/// <summary>
	/// Single-target version with the same eligibility rule and the same side effect on
	/// mCurrentVulnerability.
	/// </summary>
	BossFeroVulnerability getAvailableVulnerability(BossFeroVulnerability vulnerability)
	{
		mCurrentVulnerability = null;
		if (!vulnerability.gameObject.activeSelf && !vulnerability.isDead()) {
			mCurrentVulnerability = vulnerability;
		}
		return mCurrentVulnerability;
	}

	BossSide getCurrentVulnerabilitySide()
	{
		if (mCurrentVulnerability != null) {
			return mCurrentVulnerability._side;
		}
		// With no current vulnerability, only completions from the main skeleton pass the side
		// checks.
		return BossSide.Right;
	}
	#endregion

	#region Animations
	/// <summary>
	/// Looping animations are not restarted when already playing, and they start at a random offset
	/// (see setAnimation).
	/// </summary>
	protected override bool isLoopableAnimation(int animation) {
		switch((AnimationType)animation) {
		case AnimationType.Sleep:
		case AnimationType.Start_Short_Sleep:

		case AnimationType.Idle:
		case AnimationType.Idle_Rage:

		case AnimationType.Light_Out:
		case AnimationType.Monitor_Out:
		case AnimationType.Monitor_Out_Static:
		case AnimationType.Bottom_Out:
			return true;
		default:
			return false;
		}
	}

	public void wakeUp()
	{
		// In this state the next completion from either skeleton on any track starts the fight.
		setBossState(BossState.WakingUp);
		if (mIsFirstTime) {
			setAnimations((int)AnimationType.Start);
		}
		else {
			setAnimations((int)AnimationType.Start_Short);
		}

		if (mHealthBarObj != null) {
			mHealthBarObj.SetActive(true);
		}
	}

	void startRage()
	{
		// While raging, only a Track_Normal completion resumes the phase, through
		// onAnimationCompleteRaging.
		setBossState(BossState.Raging);
		setAnimations((int)AnimationType.Rage);
	}

	// Animation events
	void onAnimationEventLeft(AnimationState state, int trackIndex, Event e)
	{
		onAnimationEvent(BossSide.Left, state, trackIndex, e);
	}

	void onAnimationEventRight(AnimationState state, int trackIndex, Event e)
	{
		onAnimationEvent(BossSide.Right, state, trackIndex, e);
	}

	void onAnimationEvent(BossSide side, AnimationState state, int trackIndex, Event e)
	{
		string soundName = null;
		// Events whose names start with "holoboss" play the clip named after the event itself.
		if (e.Data.Name.StartsWith("holoboss")) {
			soundName = e.Data.name;
		}
		else if (e.Data.Name.StartsWith("random_sound")) {
			// For a string such as "a;b;c", each of the three names has an equal chance. Unknown
			// or empty names play nothing because of the TryGetValue check.
			string[] names = e.Data.String.Split(';');
			soundName = names[ UnityEngine.Random.Range(0, names.Length) ];
		}

		UnityEngine.AudioClip audio = null;
		if (soundName != null && soundName.Length > 0 && mEventSounds.TryGetValue(soundName, out audio)) {
			AudioManager.playOneShot(audio, true);
		}
	}
	
	// Animation complete
	protected override void onAnimationComplete(AnimationState state, int trackIndex, int loopCount) {
		onAnimationComplete(BossSide.Right, state, trackIndex, loopCount);
	}
	
	void onAnimationCompleteMirror(AnimationState state, int trackIndex, int loopCount) {
		onAnimationComplete(BossSide.Left, state, trackIndex, loopCount);
	}

	void onAnimationComplete(BossSide side, AnimationState state, int trackIndex, int loopCount) {
		switch (mBossState) {
		case BossState.Sleeping:
			break;
		case BossState.WakingUp:
			// The other skeleton's matching completion then arrives in the Attacking state, where
			// its Track_Normal index fails the lights check and it is ignored.
			setFirstTimeComplete();
			setAnimations((int)AnimationType.Idle);
			setBossState(BossState.Attacking);
			setAttackPhase(AttackPhase.Lights);
			break;
		case BossState.Attacking:
			onAnimationCompleteAttacking(side, trackIndex);
			break;
		case BossState.Raging:
			// Restart lights attacks when raging has finished
			if (trackIndex == Track_Normal) {
				onAnimationCompleteRaging();
			}
			break;
		}
	}

	/// <summary>
	/// In the lights and monitors phases, an expose animation is accepted only when it finishes on
	/// the effects track of the exposed side's skeleton. The part is then shown, the attack loop
	/// starts, and the looping "out" overlay plays on that side. In the head-base phase currentSide
	/// stays Right, so only the main skeleton's Expose_Bottom completion counts. In the head-final
	/// phase, Track_Normal completions step through Death, then Rebirth, then the attack.
	/// </summary>
	void onAnimationCompleteAttacking(BossSide side, int trackIndex)
	{
		BossSide currentSide = BossSide.Right;
		
		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			currentSide = getCurrentVulnerabilitySide();
			if (trackIndex == Track_Effects && mLightsPhaseState == LightsPhaseState.WaitingForExpose && currentSide == side) {
				if (mCurrentVulnerability != null) {
					mCurrentVulnerability.show();
				}
				startLightsAttack();
				setAnimation(getSkeleton(getCurrentVulnerabilitySide()), (int)AnimationType.Light_Out, Track_Effects);
			}
			break;
		case AttackPhase.Monitors:
			currentSide = getCurrentVulnerabilitySide();
			if (trackIndex == Track_Effects && mMonitorsPhaseState == MonitorsPhaseState.WaitingForExpose && currentSide == side) {
				if (mCurrentVulnerability != null) {
					mCurrentVulnerability.show();
				}
				startMonitorsAttack();
				setAnimation(getSkeleton(getCurrentVulnerabilitySide()), (int)AnimationType.Monitor_Out, Track_Effects);
			}
			break;
		case AttackPhase.HeadBase:
			if (trackIndex == Track_Effects && mHeadBasePhaseState == HeadBasePhaseState.WaitingForExpose && currentSide == side) {
				_vulnerabilityHeadButton.show();
				startHeadBaseAttack();
				setAnimations((int)AnimationType.Bottom_Out, Track_Effects);
			}
			break;
		case AttackPhase.HeadFinal:
			if (trackIndex == Track_Normal && currentSide == side) {
				if (mHeadFinalPhaseState == HeadFinalPhaseState.FakeDeath) {
					setHeadFinalPhaseState(HeadFinalPhaseState.Resurrection);
					setAnimations((int)AnimationType.Rebirth);
				}
				else if (mHeadFinalPhaseState == HeadFinalPhaseState.Resurrection) {
					startHeadFinalAttack();
				}
			}
			break;
		}
	}

	/// <summary>
	/// Returns to Idle. If no light (or monitor) is left, it moves to the next phase, which exposes
	/// its own part. Otherwise it runs the double attack and waits in that state until the attack
	/// and all enemy bullets are gone, then exposes another part.
	/// </summary>
	void onAnimationCompleteRaging()
	{
		setAnimations((int)AnimationType.Idle);

		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			setBossState(BossState.Attacking);
			if (getAvailableVulnerability(_vulnerabilityLights) == null) {
				setAttackPhase(AttackPhase.Monitors);
			}
			else {
				setLightsPhaseState(LightsPhaseState.DoubleBulletHell);
				_phaseLightsParameters.doubleAttack.startAttack(true);
			}
			break;
		case AttackPhase.Monitors:
			setBossState(BossState.Attacking);
			if (getAvailableVulnerability(_vulnerabilityMonitors) == null) {
				setAttackPhase(AttackPhase.HeadBase);
			}
			else {
				setMonitorsPhaseState(MonitorsPhaseState.DoubleMissileAttack);
				_phaseMonitorsParameters.doubleAttack.startAttack(true);
			}
			break;
		case AttackPhase.HeadBase:
			break;
		case AttackPhase.HeadFinal:
			break;
		}
	}
	
	/// <summary>
	/// Only the main skeleton plays Shoot; an idle loop is queued after it, Idle_Rage in the final
	/// phase and Idle otherwise.
	/// </summary>
	public void playFireAnimation()
	{
		setAnimation(mSkeletonAnimation, (int)AnimationType.Shoot);
		
		// Still shooting?
		int loopAnim = mAttackPhase == AttackPhase.HeadFinal ? (int)AnimationType.Idle_Rage : (int)AnimationType.Idle;
		mSkeletonAnimation.state.AddAnimation(Track_Normal, mAnimations[loopAnim], true, 0);
	}

	void setAnimations(int animation, int trackIndex = Track_Normal) {
		setAnimation(mSkeletonAnimation, animation, trackIndex);
		setAnimation(_renderObjectFlip, animation, trackIndex);
	}

	/// <summary>
	/// If Idle is already playing, asking for Idle again returns early, so the loop is not
	/// restarted. Shoot is not loopable, so it always restarts from time 0. A loopable animation is
	/// set and then advanced by a random time in [0, Duration) so that the two skeletons and tracks
	/// do not move in lockstep.
	/// </summary>
	void setAnimation(SkeletonAnimation skeleton, int animation, int trackIndex = Track_Normal) {
		bool isLoopable = isLoopableAnimation(animation);
		Animation anim = mAnimations[animation];
		TrackEntry current = skeleton.state.GetCurrent(trackIndex);
		Animation currentAnim = (current == null) ? null : current.Animation;
		if (isLoopable && currentAnim != null && currentAnim == anim) {
			return;
		}

		skeleton.state.SetAnimation(trackIndex, anim, isLoopable);

		// Reset to setup pose
		if (trackIndex == Track_Normal) {
			// Only the body track resets the pose, so an overlay on Track_Effects leaves the
			// current body pose alone.
			skeleton.skeleton.SetToSetupPose();
		}

		// Warp animation to current time, so animations in different
		// tracks works in sync
		float updateTime = isLoopable ? UnityEngine.Random.Range(0, anim.Duration) : 0;
		skeleton.Update(updateTime);
	}
	#endregion

	#region Attack Stopping
	void stopAttack(BossFeroAttackConfig config) {
		config.stopAttack();
	}

	void stopAttacks(PhaseParameters parameters) {
		foreach (BossFeroAttackConfig config in parameters.attacks) {
			stopAttack(config);
		}
	}

	/// <summary>
	/// Stops only the current phase's configs, plus that phase's extra double or start attack.
	/// </summary>
	void stopAttacks()
	{
		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			stopAttacks(_phaseLightsParameters);
			stopAttack(_phaseLightsParameters.doubleAttack);
			break;
		case AttackPhase.Monitors:
			stopAttacks(_phaseMonitorsParameters);
			stopAttack(_phaseMonitorsParameters.doubleAttack);
			break;
		case AttackPhase.HeadBase:
			stopAttacks(_phaseHeadBaseParameters);
			stopAttack(_phaseHeadBaseParameters.startAttack);
			break;
		case AttackPhase.HeadFinal:
			stopAttacks(_phaseHeadFinalParameters);
			break;
		}
	}

	/// <summary>
	/// Stops every config of every phase, whatever phase is current.
	/// </summary>
	void stopAllAttacks()
	{
		stopAttacks(_phaseLightsParameters);
		stopAttack(_phaseLightsParameters.doubleAttack);
		stopAttacks(_phaseMonitorsParameters);
		stopAttack(_phaseMonitorsParameters.doubleAttack);
		stopAttacks(_phaseHeadBaseParameters);
		stopAttack(_phaseHeadBaseParameters.startAttack);
		stopAttacks(_phaseHeadFinalParameters);
	}
	#endregion

	#region Event Handlers
	public void onVulnerabilityHit(BossFeroVulnerability vulnerability, UnityEngine.GameObject bulletOwner, UnityEngine.Vector3 bulletPosition, int damage, UnityEngine.Collider2D collider)
	{
		// A hit only flashes the body and may play one random hit clip.
		flashBody();

		// Fire on sound
		if (UnityEngine.Random.Range(0f, 1f) < _hitSoundProbability) {
			AudioManager.playOneShot( _hitSounds[UnityEngine.Random.Range(0, _hitSounds.Length)], true );
		}
	}

	/// <summary>
	/// Current attacks stop before any transition, and the destroyed part is no longer current. A
	/// destroyed light starts a rage. A destroyed monitor leaves a static overlay on its own side,
	/// then starts a rage. The head button moves the fight into the head-final phase, and the head
	/// ends it with an empty bar and death.
	/// </summary>
	public void onVulnerabilityDestroyed(BossFeroVulnerability vulnerability)
	{
		stopAttacks();

		if (mCurrentVulnerability == vulnerability) {
			mCurrentVulnerability = null;
		}

		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			startRage();
			break;
		case AttackPhase.Monitors:
			setAnimation(getSkeleton(vulnerability._side), (int)AnimationType.Monitor_Out_Static, Track_Effects);
			startRage();
			break;
		case AttackPhase.HeadBase:
			setAttackPhase(AttackPhase.HeadFinal);
			break;
		case AttackPhase.HeadFinal:
			mHealthBar.setValue(0);
			die();
			break;
		}
	}

	/// <summary>
	/// After the base update, the listed bones on the flipped skeleton get zero scale, and its
	/// world transform is recomputed so they disappear from the mirrored half only.
	/// </summary>
	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer) {
		base.onUpdateSkeleton(skeletonRenderer);
		if (mBonesToHide != null) {
			foreach (Bone bone in mBonesToHide) {
				bone.ScaleX = 0;
				bone.ScaleY = 0;
			}
			_renderObjectFlip.skeleton.UpdateWorldTransform();
		}
	}
	#endregion

	#region Phases handling
	public SkeletonAnimation getSkeleton(BossSide side)
	{
		switch (side) {
		case BossSide.Left:
			return _renderObjectFlip;
		case BossSide.Right:
			return mSkeletonAnimation;
		default:
			return null;
		}
	}

	void setBossState(BossState state)
	{
		mBossState = state;
	}

	/// <summary>
	/// Resets the attack index, then runs the opening step of the new phase: exposing a light or
	/// monitor, the head-base start attack, or the Death animation on both skeletons.
	/// </summary>
	void setAttackPhase(AttackPhase phase)
	{
		mAttackPhase = phase;
		mCurrentAttackIndex = 0;
		switch (phase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			exposeLight();
			break;
		case AttackPhase.Monitors:
			exposeMonitor();
			break;
		case AttackPhase.HeadBase:
			setHeadBasePhaseState(HeadBasePhaseState.AttackBeforeExpose);
			_phaseHeadBaseParameters.startAttack.startAttack(true);
			break;
		case AttackPhase.HeadFinal:
			setHeadFinalPhaseState(HeadFinalPhaseState.FakeDeath);
			setAnimations((int)AnimationType.Death, Track_Normal);
			break;
		}
	}

	public override void fixedUpdate()
	{
		base.fixedUpdate();
		if (mHealthBar != null) {
			mHealthBar.update();
		}
	}

	protected override void updateLiving()
	{
		base.updateLiving();
		switch (mBossState) {
		case BossState.Sleeping:
			break;
		case BossState.WakingUp:
			break;
		case BossState.Attacking:
			updateAttackPhase();
			break;
		case BossState.Raging:
			break;
		}
		if (mHealthBar != null) {
			updateHealthBar();
		}
	}
	#endregion

	#region Update Health Bar
	/// <summary>
	/// The bar drops by one third per phase, and each active vulnerability takes a share weighted
	/// by the life it has lost. For example, with 2 monitors and one active at 40% life: 2/3 -
	/// (1/3)/2 * 0.6 ≈ 0.567. During FakeDeath and Resurrection the ratio stays 0, and once the
	/// final attack starts the bar refills and tracks the head's life alone.
	/// </summary>
	void updateHealthBar()
	{
		// Get vulnerability list and progress done so far
		List<BossFeroVulnerability> vulnerabilities = new List<BossFeroVulnerability>();
		float ratio = 0;
		float phaseRatio = 1f/3f;
		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			ratio = 1;
			break;
		case AttackPhase.Lights:
			ratio = 1;
			vulnerabilities.AddRange(_vulnerabilityLights);
			break;
		case AttackPhase.Monitors:
			ratio = 1 - phaseRatio;
			vulnerabilities.AddRange(_vulnerabilityMonitors);
			break;
		case AttackPhase.HeadBase:
			ratio = 1-phaseRatio*2;
			vulnerabilities.Add(_vulnerabilityHeadButton);
			break;
		case AttackPhase.HeadFinal:
			if (mHeadFinalPhaseState != HeadFinalPhaseState.FakeDeath && 
			    mHeadFinalPhaseState != HeadFinalPhaseState.Resurrection) {
				ratio = 1;
				phaseRatio = 1;
				vulnerabilities.Add(_vulnerabilityHead);
			}
			break;
		}

		// Update the progress based on the vulnerabilities
		int count = vulnerabilities.Count;
		if (count > 0) {
			float step = phaseRatio/count;
			foreach (BossFeroVulnerability vulnerability in vulnerabilities) {
				if (vulnerability.gameObject.activeSelf) {
					// Clamp01 keeps each vulnerability's contribution between zero and its full
					// step.
					ratio -= step*(1-UnityEngine.Mathf.Clamp01((float) vulnerability.getLifeLeft() / vulnerability.Life));
				}
			}
		}

		// Set the bar with the new value
		mHealthBar.setValue(ratio);
	}
	#endregion

	#region Each Phase
	void updateAttackPhase()
	{
		switch (mAttackPhase) {
		case AttackPhase.Sleeping:
			break;
		case AttackPhase.Lights:
			updateLightsPhase();
			break;
		case AttackPhase.Monitors:
			updateMonitorsPhase();
			break;
		case AttackPhase.HeadBase:
			updateHeadBasePhase();
			break;
		case AttackPhase.HeadFinal:
			updateHeadFinalPhase();
			break;
		}
	}

	/// <summary>
	/// With 3 attacks the index goes 0, 1, 2, 0.
	/// </summary>
	void advanceCurrentAttackIndex(PhaseParameters parameters)
	{
		mCurrentAttackIndex = (mCurrentAttackIndex + 1) % parameters.attacks.Length;
	}

	#region Lights Phase
	void setLightsPhaseState(LightsPhaseState state)
	{
		mLightsPhaseState = state;
	}

	/// <summary>
	/// Plays the expose animation only on the chosen light's side. That side's completion on the
	/// effects track then shows the light and starts the attack loop.
	/// </summary>
	void exposeLight()
	{
		setLightsPhaseState(LightsPhaseState.WaitingForExpose);
		BossFeroVulnerability vulnerability = getAvailableVulnerability(_vulnerabilityLights);
		if (vulnerability != null) {
			setAnimation(getSkeleton(vulnerability._side), (int) AnimationType.Expose_Light, Track_Effects);
		}
	}

	void startLightsAttack()
	{
		setLightsPhaseState(LightsPhaseState.Attacking);
		mCurrentAttackIndex = 0;
		// The attack loop always restarts from the first config.
		_phaseLightsParameters.attacks[mCurrentAttackIndex].startAttack(false);
	}

	void updateLightsPhase()
	{
		switch (mLightsPhaseState) {
		case LightsPhaseState.WaitingForExpose:
			break;
		case LightsPhaseState.Attacking:
			// Advance to the next attack if the current attack has finished
			if (!_phaseLightsParameters.attacks[mCurrentAttackIndex].isAttacking()) {
				advanceCurrentAttackIndex(_phaseLightsParameters);
				_phaseLightsParameters.attacks[mCurrentAttackIndex].startAttack(false);
			}
			break;
		case LightsPhaseState.DoubleBulletHell:
			// A new light is exposed only after the double attack ends and every enemy bullet has
			// cleared.
			if (!_phaseLightsParameters.doubleAttack.isAttacking() && !areEnemyBulletsActive()) {
				exposeLight();
			}
			break;
		}
	}
	#endregion

	#region Monitors Phase
	void setMonitorsPhaseState(MonitorsPhaseState state)
	{
		mMonitorsPhaseState = state;
	}
	
	void exposeMonitor()
	{
		setMonitorsPhaseState(MonitorsPhaseState.WaitingForExpose);
		BossFeroVulnerability vulnerability = getAvailableVulnerability(_vulnerabilityMonitors);
		if (vulnerability != null) {
			// As with lights, the completion of this animation on the monitor's side shows it and
			// starts the missile attacks.
			setAnimation(getSkeleton(vulnerability._side), (int) AnimationType.Expose_Monitor, Track_Effects);
		}
	}
	
	void startMonitorsAttack()
	{
		setMonitorsPhaseState(MonitorsPhaseState.Attacking);
		mCurrentAttackIndex = 0;
		_phaseMonitorsParameters.attacks[mCurrentAttackIndex].startAttack(false);
	}
	
	void updateMonitorsPhase()
	{
		switch (mMonitorsPhaseState) {
		case MonitorsPhaseState.WaitingForExpose:
			break;
		case MonitorsPhaseState.Attacking:
			// Advance to the next attack if the current attack has finished
			if (!_phaseMonitorsParameters.attacks[mCurrentAttackIndex].isAttacking()) {
				advanceCurrentAttackIndex(_phaseMonitorsParameters);
				_phaseMonitorsParameters.attacks[mCurrentAttackIndex].startAttack(false);
			}
			break;
		case MonitorsPhaseState.DoubleMissileAttack:
			if (!_phaseMonitorsParameters.doubleAttack.isAttacking() && !areEnemyBulletsActive()) {
				exposeMonitor();
			}
			break;
		}
	}
	#endregion

	#region Head Base Phase
	void setHeadBasePhaseState(HeadBasePhaseState state)
	{
		mHeadBasePhaseState = state;
	}

	void exposeHeadBase()
	{
		setHeadBasePhaseState(HeadBasePhaseState.WaitingForExpose);
		// Plays on both skeletons. Only the main skeleton's completion is accepted in
		// onAnimationCompleteAttacking.
		setAnimations((int) AnimationType.Expose_Bottom, Track_Effects);
	}

	void startHeadBaseAttack()
	{
		setHeadBasePhaseState(HeadBasePhaseState.Attacking);
		mCurrentAttackIndex = 0;
		_phaseHeadBaseParameters.attacks[mCurrentAttackIndex].startAttack(false);
	}

	void updateHeadBasePhase()
	{
		switch (mHeadBasePhaseState) {
		case HeadBasePhaseState.AttackBeforeExpose:
			// The bottom is exposed only once the opening attack has ended and no enemy bullets
			// remain.
			if (!_phaseHeadBaseParameters.startAttack.isAttacking() && !areEnemyBulletsActive()) {
				exposeHeadBase();
			}
			break;
		case HeadBasePhaseState.WaitingForExpose:
			break;
		case HeadBasePhaseState.Attacking:
			// Advance to the next attack if the current attack has finished
			if (!_phaseHeadBaseParameters.attacks[mCurrentAttackIndex].isAttacking()) {
				advanceCurrentAttackIndex(_phaseHeadBaseParameters);
				_phaseHeadBaseParameters.attacks[mCurrentAttackIndex].startAttack(false);
			}
			break;
		}
	}
	#endregion

	#region Head Final Phase
	void setHeadFinalPhaseState(HeadFinalPhaseState state)
	{
		mHeadFinalPhaseState = state;
	}

	/// <summary>
	/// Switches both skeletons to Idle_Rage, shows the head, and starts the final attack loop,
	/// whose configs then chain in updateHeadFinalPhase.
	/// </summary>
	void startHeadFinalAttack()
	{
		setAnimations((int)AnimationType.Idle_Rage);
		setHeadFinalPhaseState(HeadFinalPhaseState.Attacking);
		_vulnerabilityHead.show();
		mCurrentAttackIndex = 0;
		_phaseHeadFinalParameters.attacks[mCurrentAttackIndex].startAttack(false);
	}

	void updateHeadFinalPhase()
	{
		switch (mHeadFinalPhaseState) {
		case HeadFinalPhaseState.FakeDeath:
			break;
		case HeadFinalPhaseState.Resurrection:
			break;
		case HeadFinalPhaseState.Attacking:
			if (!_phaseHeadFinalParameters.attacks[mCurrentAttackIndex].isAttacking()) {
				advanceCurrentAttackIndex(_phaseHeadFinalParameters);
				_phaseHeadFinalParameters.attacks[mCurrentAttackIndex].startAttack(false);
			}
			break;
		}
	}
	#endregion

	#endregion

	#region Visual
	protected override void updateOverrideRatio(float value)
	{
		base.updateOverrideRatio(value);
		// Applies the same override ratio to the flipped skeleton, so both halves share the
		// effect.
		_renderObjectFlip.setOverrideRatio(value);
	}
	#endregion

	#region Coins
	protected override UnityEngine.Vector3 getRandomPointOnBody()
	{
		// Picks a random head collider, then a random point on it.
		return Utils.getRandomPointOnCollider( mHeadColliders[ UnityEngine.Random.Range(0, mHeadColliders.Length) ] );
	}

	public override UnityEngine.Vector3 getCenter()
	{
		return transform.position;
	}
	#endregion

	#region Death
	/// <summary>
	/// base.die runs while CoinValue reads 0. The value is then restored and spent as a coin
	/// shower, and every attack and bullet is removed.
	/// </summary>
	protected override void die()
	{
		int actualCoinValue = CoinValue;
		CoinValue = 0;
		base.die();
		CoinValue = actualCoinValue;
		CoinManager.getInstance().spawnCoinShower(CoinValue, getCoinSpawnPosition(), SpawnCoinsPerSecond, MinSpawnCoinValue, MaxSpawnCoinValue);
		stopAllAttacks();
		killAllThreats();
	}

	void killAllThreats() {
		// Destroys every Bullet in the scene, whatever its layer.
		Bullet[] bullets = FindObjectsOfType<Bullet>();
		foreach (Bullet bullet in bullets) {
			bullet.destroyBullet();
		}
	}

	protected override void playDeadAnimation() {
		setAnimations((int)AnimationType.Death_Final);
		// The death timer is chosen at random between the explosion time limits.
		mDeathAnimationTimeLeft = UnityEngine.Random.Range(ExplosionsTotalTimeMin, ExplosionsTotalTimeMax);
	}

	public override bool shouldDestroy() {
		// Returning false keeps the boss object in the scene after death.
		return false;
	}
	#endregion
}
