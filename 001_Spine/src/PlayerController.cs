/*
 * A platformer player character. updateInput reads one player's axes and buttons into flags that
 * hold a press until it is used. fixedUpdate runs a state machine (spawning, stance, rolling,
 * screaming, picking up, dying) that sets forces, drag and velocity on the Rigidbody2D. Spine
 * skeleton callbacks aim the arm bone, place the weapon's fire point and fire each frame.
 * Animation choice goes through setState and setAnimation, and recoil plays on a second track
 * layered over the body track. Ground and wall flags are set by OnCollisionStay2D and cleared at
 * the end of each fixedUpdate. Damage, death, revival by a nearby player, carrying keys and
 * ability pickups all use the same state field.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;

public class PlayerController : DamageReceiver {
  /// <summary>
  /// Dead zone for the horizontal move axis. updateInput turns readings below it into 0 and
  /// readings at or above it into -1 or +1. It also sets how much stick input is needed to leave
  /// the Spawning state.
  /// </summary>
  public float MinAxisValueToMove = 0.1f;
  public float MaxSpeed;
  public float MinRunSpeed;
  public float MoveForce;
  public float StopDrag;
  public float JumpVelocity;
  public float DoubleJumpVelocity;
  public float MinVelocityForFallSwitch;
  public float AirMoveForce;
  public float AirMoveChangeForce;
  /// <summary>
  /// Grace period, in seconds since ground was last touched. A jump inside it counts as a ground
  /// jump and keeps the double jump. After it, a jump in the air spends the double jump.
  /// </summary>
  public float FreeJumpTime;
  /// <summary>
  /// Damping factor per second. It scales the horizontal air velocity removed when there is no
  /// input, and the upward velocity removed once jump is released after the no-damp window.
  /// </summary>
  public float HorizontalAirVelocityDamp;
  public float VerticalAirVelocityDamp;
  /// <summary>
  /// Time after a ground jump during which releasing the jump button does not yet shorten the jump.
  /// The double jump uses NoDampDoubleJumpMinTime instead.
  /// </summary>
  public float NoDampJumpMinTime;
  public float NoDampDoubleJumpMinTime;
  public float RollForce;
  public float MaxRollSpeed;
  /// <summary>
  /// A roll lasts RollTime + SlideTime in total. The last SlideTime seconds of that are the slide
  /// phase, which uses SlideForce and a falling speed cap.
  /// </summary>
  public float RollTime;
  public float SlideForce;
  public float MaxSlideSpeed;
  public float SlideTime;
  public float HurtTime;
  public float ScreamTime;
  public float ScreamRadius = 5;
  public float ScreamMinRadius = 1;
  /// <summary>
  /// The scream raises remaining invulnerability to at least this value and never lowers it.
  /// </summary>
  public float ScreamInvulnerableTime = 0.5f;
  /// <summary>
  /// Scream energy is capped at ScreamTotalEnergy, refills at ScreamGainPerSecond and costs
  /// ScreamEnergyCost per scream. For example, 100, 25/s and 75 give a full bar, then 25 left, then
  /// 2 s of refill before the next scream.
  /// </summary>
  public float ScreamTotalEnergy = 100;
  public float ScreamEnergyCost = 75;
  public float ScreamGainPerSecond = 25;
  public float InvulnerableTimeAfterHit;

  public GameObject _killedBySpikesParticles;
  public GameObject _respawnParticles;
  public GameObject _ownershipObject;
  public GameObject _reviveObject;
  public ProgressBar _reviveBar;
  public GameObject _revivingParticles;
  public GameObject _revivedParticles;
  public float ReviveMaxBarScale;

  public Vector2 KickbackVelocity = new Vector2(5, 2);
  /// <summary>
  /// A living player whose transform is within this distance, standing still on the ground, revives
  /// a dead player. The check uses squared distance, so 0.25 becomes 0.0625.
  /// </summary>
  public float MinDistanceForRevive = 0.25f;
  /// <summary>
  /// Revive energy per second while being revived, and energy lost per second once reviving stops.
  /// The energy runs from 0 to 1, and the player resurrects at 1.
  /// </summary>
  public float ReviveEnergyGain = 0.25f;
  public float ReviveEnergyLose = 2;
  public float DamageKickbackForce = 300;
  public float CallKeyRadius = 8;
  public float MinDistanceToCatchKey = 0.5f;

  public GameObject _jumpParticlesPrefab;
  public GameObject _renderObject;
  public PlayerCollider _hitCollider;
  public ParticleSystem _rollParticles;
  public ParticleSystem _slideParticles;
  public GameObject _overheatShootParticles;
  public GameObject _overheatParticles;
  public GameObject _screamPrefab;
  private ScreamEffect mScreamEffect;
  /// <summary>
  /// Receivers already hit by the current scream. The overlap query repeats every step, and this
  /// set makes sure each receiver gets onScreamReached only once per scream.
  /// </summary>
  private HashSet<DamageReceiver> mScreamReachedEnemies = new HashSet<DamageReceiver>();
  public GameObject _crossHairPrefab;

  /// <summary>
  /// Damage thresholds read in ascending order. The band a hit falls into selects the prefab from
  /// _hurtLevelParticles at the same index. The first and last thresholds also scale camera shake
  /// and vibration.
  /// </summary>
  public int[] _hurtLevelMinDamage;
  public GameObject[] _hurtLevelParticles;

  private float mTimeForCallEffect;
  private List<ParticlesController> mCallParticles = new List<ParticlesController>();
  public GameObject _leftGrabArmParent;
  public GameObject _leftGrabArm;
  public GameObject _callParticles;
  public GameObject _abilityGotParticles;
  public float KeyCallZoomShakeDuration = 0.1f;
  public float KeyCallZoomShakeAmount = 0.001f;

  public BoxCollider2D _mainCollider;
  public BoxCollider2D _topCollider;
  public BoxCollider2D _groundCollider;

  public float HurtCameraShakeDuration = 0.25f;
  public float HurtLevelMinShake = 0.25f;
  public float HurtLevelMaxShake = 0.5f;
  public float HurtMinVibration = 0.2f;
  public float HurtMaxVibration = 0.6f;

  public float DeathCameraShakeDuration = 0.4f;
  public Vector2 DeathCameraShakeAmount = Vector2.one * 0.25f;
  public float DeathVibrationAmount = 1;

  public float ScreamZoomShakeDuration = 0.25f;
  public float ScreamZoomShakeAmount = 0.01f;

  public float MaxOutOfBoundsTime = 6;

  public string _deathOnSpikesDialogueId;

  public System.Action<PlayerController> OnWeaponsChanged;
  public System.Action<PlayerController> OnRemoved;
  public System.Action<PlayerController> OnPlayerLoggedOut;
  public System.Action<PlayerController> OnAbilityGetAnimationEnd;
  public System.Action<PlayerController> OnHealthTokenGetAnimationEnd;
  public System.Action<PlayerController, PlayerOwnership> onPlayerOwnershipObjectCaught;
  public System.Action<PlayerController> OnInputChanged;
  public System.Action<PlayerController> OnPlayerChangedCharacterType;
  /// <summary>
  /// Parallel arrays of equal length, one slot per weapon prefab. The power array holds an optional
  /// "_POWER" variant of each slot, used when the modifiers enable power fire.
  /// </summary>
  private Weapon[] mWeapons;
  /// <summary>
  /// Stays -1 until setUsedWeaponSlot or Start picks a slot holding a weapon.
  /// </summary>
  private int mUsedWeaponSlot = -1;
  private Weapon[] mPowerWeapons;
  private Vector2 mTargetPos;
  private Vector2 mTargetDirection;
  private float mTargetAngle;
  private Vector2 mPrevScreenMousePos = Vector2.zero;
  private int mLife;
  private int mTotalLife;
  /// <summary>
  /// After updateInput this holds only -1, 0 or +1.
  /// </summary>
  private float mAxis;
  private bool mShooting;
  /// <summary>
  /// mJump, mRoll and mScream are ORed in updateInput, so a press between physics steps is kept.
  /// fixedUpdate clears mJump and mRoll, and updateStance or updateScreaming clears mScream.
  /// </summary>
  private bool mJump;
  private bool mPointing = true;
  private bool mPressingJump;
  private bool mCanDoubleJump;
  /// <summary>
  /// Seconds since the last ground contact. It is reset to 0 while grounded and compared with
  /// FreeJumpTime.
  /// </summary>
  private float mLastTouchTime;
  private float mNoDampJumpTimeLeft;
  private bool mRoll;
  private float mRollDir;
  private float mRollTimeLeft;
  private bool mHurt;
  private float mHurtTimeLeft;
  private bool mScream;
  private float mScreamTimeLeft;
  private float mScreamEnergy;
  private float mInvulnerableTimeLeft;
  private int mCoinAmount;
  private bool mCanPlayOverheatParticles = true;
  private bool mUsingJoystick;
  /// <summary>
  /// Countdown renewed by revive(). While it is above 0 the dead player's revive energy grows;
  /// otherwise it decays.
  /// </summary>
  private float mTimeToLoseRevive;
  private float mReviveEnergy;
  /// <summary>
  /// Animation progress of the revive bar's pop-in and pop-out, from 0 to 1. It is separate from
  /// mReviveEnergy, which fills the bar.
  /// </summary>
  private float mReviveRatio;
  private ParticlesController mRevivingParticles;
  private ParticlesController mModifierParticles;
  private ParticleSystem mOverheatParticles;
  /// <summary>
  /// Seconds the skeleton renderer has been off screen. At MaxOutOfBoundsTime the player is logged
  /// out and destroyed.
  /// </summary>
  private float mOutOfBoundsTime;
  private bool mBlocked;
  /// <summary>
  /// Contact flags set by OnCollisionStay2D and cleared at the end of each fixedUpdate. They
  /// describe only the latest physics contacts.
  /// </summary>
  private bool mTouchingGround;
  private bool mTouchingLeftWall;
  private bool mTouchingRightWall;
  private bool mMainPlayer;
  private InputManager mInputManager;
  private Spine.Animation[] mAnimations;
  public SkeletonAnimation _skeletonAnimation;
  private PlayerState mPlayerState;
  /// <summary>
  /// The rigidbody's gravity scale read in Start. Gravity and jump velocity are rescaled from this
  /// base by the speed multiplier.
  /// </summary>
  private float mGravityScale;

  /// <summary>
  /// Track 0 holds the body animation. Track 1 layers the weapon recoil on top of it.
  /// </summary>
  private const int AnimationTrack_Normal = 0;
  private const int AnimationTrack_Firing = 1;

  /// <summary>
  /// Each value indexes mAnimations, so the order must match the animation names loaded in Start.
  /// playFireAnimation maps Recoil_Fast and Recoil_Slow to their _Back variants by offset, so
  /// Recoil_Fast_Back and Recoil_Slow_Back must keep the same relative order.
  /// </summary>
  public enum AnimationType {
    Stopped,
    Stopped_Aiming,
    Running,
    Running_Shooting,
    Running_Shooting_Back,
    Jumping,
    Falling,
    Rolling,
    Rolling_Stop,
    Screaming,
    Hurt_Stopped,
    Hurt_Jumping,
    Hurt_Falling,
    Hurt_Running,
    DoubleJump,
    Dead_Start,
    Dead_End,
    Respawn,
    Revive,
    Reviving,
    Recoil_Fast,
    Recoil_Slow,
    Enter_Run,
    Stopped_Shooting,
    Exit_Ship,
    Falling_Key,
    Jumping_Key,
    Call_Key_Start,
    Call_Key_Loop,
    Call_Key_Catch,
    Pickup_Key,
    Running_Key,
    Stopped_Key,
    Enter_Run_Key,
    Get_Ability,
    Idle_Special,
    Recoil_Fast_Back,
    Recoil_Slow_Back,
    Dead_Full,
    Destroy_Object,
  }

  private enum PlayerState {
    Spawning,
    Stopped,
    Running,
    Jumping,
    DoubleJumping,
    Rolling,
    RollingSlide,
    Screaming,
    PickingUp,
    GettingAbility,
    GettingHealthToken,
    Dying,
    Dead,
  }
  /// <summary>
  /// Set by the "unlock_animation" Spine event. Until then, movement input cannot end the Spawning
  /// state.
  /// </summary>
  private bool mEnterAnimationUnlocked;
  private Carriable mCarriedObject;
  private bool mActivatingCallingKey;
  private bool mCallingKey;
  /// <summary>
  /// When true, the carried object follows the "ball" bone and the separate left grab arm is drawn.
  /// The "catch_key" event, pickups while calling, and forced catches set it.
  /// </summary>
  private bool mShouldGrabObject;
  private AudioSource mKeyCallSource;

  private AnimationType mEnterAnimation = AnimationType.Respawn;
  private AnimationType mEnterKeyAnimation = AnimationType.Respawn;

  private int mPlayerIndex;
  private PlayerManager.PlayerCharacterType mPlayerCharacterType;
  private PlayerConfiguration.PlayerDetails mPlayerDetails;
  private PlayerOwnership mOwnershipObject;

  /// <summary>
  /// When set, the special idle animation in progress suppresses aiming and firing until it ends.
  /// </summary>
  private bool mIdleShouldBlock;
  private float mIdleTime;
  private float mTotalIdleTime;
  public float MinIdleTimeForAnimation = 5;
  public float MaxIdleTimeForAnimation = 5;

  public float TimeForCallEffect = 0.5f;

  private Rigidbody2D mRigidBody;
  /// <summary>
  /// Makes the next setAnimation call re-apply track 0 even when the animation is unchanged,
  /// keeping its current time. It is raised when the firing track completes or is cleared.
  /// </summary>
  private bool mRefreshAnimation;
  private Renderer mLeftGrabArmRenderer;
  private Renderer mSkeletonRenderer;

  protected override void Awake() {
    base.Awake();
    mInputManager = InputManager.getInstance();
  }

  public void setInputManager(InputManager inputManager) {
    mInputManager = inputManager;
  }

  public InputManager getPlayerInputManager() {
    return mInputManager;
  }

  private HashSet<MovingPlatform> mMovingPlatforms = new HashSet<MovingPlatform>();
  private Vector2 mLastPlatformsVelocity = Vector2.zero;

  /// <summary>
  /// Platforms are collected here and pruned in checkMovingPlatforms once the main collider leaves
  /// them.
  /// </summary>
  public void addMovingPlatform(MovingPlatform platform) {
    mMovingPlatforms.Add(platform);
  }

  private void removeMovingPlatform(MovingPlatform platform) {
    platform.detachCollider(_mainCollider);
    mMovingPlatforms.Remove(platform);
  }

  public void detachMovingPlatforms() {
    mLastPlatformsVelocity = Vector2.zero;
    foreach (MovingPlatform platform in mMovingPlatforms) {
      platform.detachCollider(_mainCollider);
    }

    mMovingPlatforms.Clear();
  }

  /// <summary>
  /// Sums the velocities of every platform still containing the main collider. For example,
  /// platforms moving at (2,0) and (0,1) give (2,1). Platforms that no longer contain it are
  /// removed in a second loop, because removing from the HashSet while enumerating it would throw.
  /// </summary>
  public Vector2 checkMovingPlatforms() {
    Vector2 velocity = Vector2.zero;
    List<MovingPlatform> exitingPlatforms = new List<MovingPlatform>();

    foreach (MovingPlatform platform in mMovingPlatforms) {
      if (platform.contains(_mainCollider)) {
        velocity += platform.getVelocity();
      } else {
        exitingPlatforms.Add(platform);
      }
    }

    foreach (MovingPlatform platform in exitingPlatforms) {
      removeMovingPlatform(platform);
    }

    return velocity;
  }

  public void setEnterAnimation(AnimationType animation, AnimationType keyAnimation) {
    mEnterAnimation = animation;
    mEnterKeyAnimation = keyAnimation;
  }

  /// <summary>
  /// The joystick flag is refreshed here because joystick presence is looked up per player index.
  /// </summary>
  public void setPlayerIndex(int index) {
    mPlayerIndex = index;
    mUsingJoystick = mInputManager.hasJoystick(mPlayerIndex);
  }

  public PlayerManager.PlayerCharacterType getPlayerCharacterType() {
    return mPlayerCharacterType;
  }

  /// <summary>
  /// Loads the details for the type and applies the skin. Start reads these details for animation
  /// names and sounds, so the type is expected to be set before Start.
  /// </summary>
  public void setPlayerCharacterType(PlayerManager.PlayerCharacterType type) {
    mPlayerCharacterType = type;
    mPlayerDetails = PlayerManager.getInstance().getPlayerDetails(mPlayerCharacterType);
    _skeletonAnimation.skeleton.SetSkin(mPlayerDetails.skin);

    if (OnPlayerChangedCharacterType != null) {
      OnPlayerChangedCharacterType(this);
    }
  }

  public int getPlayerIndex() {
    return mPlayerIndex;
  }

  public int getUsedWeaponSlot() {
    return mUsedWeaponSlot;
  }

  /// <summary>
  /// The index is stored even when it is out of range or empty. The fire animation is cleared only
  /// when the slot actually holds a weapon.
  /// </summary>
  public void setUsedWeaponSlot(int index) {
    mUsedWeaponSlot = index;

    if (index < 0 || index >= mWeapons.Length || mWeapons[index] == null) {
      return;
    }

    clearFireAnimation();
  }

  /// <summary>
  /// Destroys any existing power variants and reloads them from Resources by the weapon object's
  /// name plus "_POWER". This relies on setWeapons and updateWeapons naming each instance after its
  /// prefab. A slot with no matching resource stays null, and getWeapon then falls back to the
  /// normal weapon.
  /// </summary>
  private void updatePowerWeapons() {
    int len = mWeapons.Length;
    for (int i = 0; i < len; ++i) {
      if (mPowerWeapons[i] != null) {
        Destroy(mPowerWeapons[i].gameObject);
        mPowerWeapons[i] = null;
      }

      if (mWeapons[i] == null) {
        continue;
      }

      GameObject weaponPrefab = Resources.Load<GameObject>("player/weapons/" + mWeapons[i].name + "_POWER");
      if (weaponPrefab == null) {
        continue;
      }

      GameObject weaponGameObject = Instantiate(weaponPrefab) as GameObject;
      weaponGameObject.transform.parent = transform;
      weaponGameObject.transform.localPosition = new Vector3(0, 0, -1);

      var weapon = weaponGameObject.GetComponent<Weapon>();
      weapon.Owner = gameObject;
      mPowerWeapons[i] = weapon;
    }
  }

  /// <summary>
  /// Replaces both arrays with ones sized to the prefab list and instantiates each non-null prefab
  /// as a child of the player, owned by this object.
  /// </summary>
  public void setWeapons(GameObject[] weaponPrefabs) {
    int len = weaponPrefabs.Length;
    mWeapons = new Weapon[len];
    mPowerWeapons = new Weapon[len];
    for (int i = 0; i < len; ++i) {
      if (weaponPrefabs[i] != null) {
        GameObject gameObject = Instantiate(weaponPrefabs[i]) as GameObject;
        gameObject.name = weaponPrefabs[i].name;
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = new Vector3(0, 0, -1);
        var weapon = gameObject.GetComponent<Weapon>();
        weapon.Owner = base.gameObject;

        mWeapons[i] = weapon;
      } else {
        mWeapons[i] = null;
      }
    }

    updatePowerWeapons();
  }

  /// <summary>
  /// Swaps weapons slot by slot. It indexes mWeapons by the new list's length, so the list must be
  /// no longer than the one given to setWeapons.
  /// </summary>
  public void updateWeapons(GameObject[] weaponPrefabs) {
    int len = weaponPrefabs.Length;
    for (int i = 0; i < len; ++i) {
      if (mWeapons[i] != null) {
        Destroy(mWeapons[i].gameObject);
      }

      if (weaponPrefabs[i] != null) {
        GameObject gameObject = Instantiate(weaponPrefabs[i]) as GameObject;
        gameObject.name = weaponPrefabs[i].name;
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        var weapon = gameObject.GetComponent<Weapon>();
        weapon.Owner = base.gameObject;

        mWeapons[i] = weapon;
      } else {
        mWeapons[i] = null;
      }
    }

    // If the current slot became empty, selection moves to the first slot with a weapon. If every
    // slot is empty, the slot index is left unchanged.
    if (mWeapons[mUsedWeaponSlot] == null) {
      for (int i = 0; i < len; ++i) {
        if (mWeapons[i] != null) {
          mUsedWeaponSlot = i;
          break;
        }
      }
    }

    updatePowerWeapons();

    if (OnWeaponsChanged != null) {
      OnWeaponsChanged(this);
    }
  }

  public string getPlayerName() {
    return mPlayerDetails.name;
  }

  public bool isMainPlayer() {
    return mMainPlayer;
  }

  public void setMainPlayer(bool mainPlayer) {
    mMainPlayer = mainPlayer;
    if (mainPlayer) {
      SpawnManager.getInstance().setMainPlayerIndex(mPlayerIndex);
    }
  }

  public PlayerOwnership getOwnershipObject() {
    return mOwnershipObject;
  }

  /// <summary>
  /// Listeners are notified before the reference is cleared, and it is cleared only when the caught
  /// object is this player's own marker.
  /// </summary>
  public void onOwnershipObjectCaught(PlayerOwnership obj) {
    if (onPlayerOwnershipObjectCaught != null) {
      onPlayerOwnershipObjectCaught(this, obj);
    }

    if (mOwnershipObject != null && mOwnershipObject.gameObject == obj.gameObject) {
      mOwnershipObject = null;
    }
  }

  /// <summary>
  /// Setup order matters here. The rigidbody's gravity scale is saved first, mAnimations is filled
  /// from the character details, then the skeleton callbacks are subscribed, and the player is
  /// registered with PlayerManager.
  /// </summary>
  protected override void Start() {
    base.Start();
    mRigidBody = GetComponent<Rigidbody2D>();
    mLeftGrabArmRenderer = _leftGrabArm.GetComponent<Renderer>();
    mSkeletonRenderer = _skeletonAnimation.GetComponent<Renderer>();
    mOutOfBoundsTime = 0;
    _reviveBar.setValue(0, true);
    mReviveRatio = 0;
    _reviveObject.transform.localScale = new Vector3(0, 0, 1);
    mGravityScale = mRigidBody.gravityScale;
    // Fills mAnimations so that each AnimationType value indexes its Spine animation.
    SpineUtils.fillAnimations(mPlayerDetails.animationNames, ref mAnimations, _skeletonAnimation.state.Data.SkeletonData);
    _skeletonAnimation.UpdateWorld += onUpdateSkeleton;
    _skeletonAnimation.UpdateComplete += onUpdatedSkeleton;
    _skeletonAnimation.state.Complete += onAnimationComplete;
    _skeletonAnimation.state.Event += onAnimationEvent;
    PlayerManager.getInstance().addPlayer(this, mPlayerIndex);

    // If no slot was chosen before Start, the first slot that holds a weapon is used.
    if (mUsedWeaponSlot < 0) {
      for (int i = 0; i < mWeapons.Length; ++i) {
        if (mWeapons[i] != null) {
          mUsedWeaponSlot = i;
          break;
        }
      }
    }

    // Scream energy starts full only if the Scream ability is unlocked; otherwise it starts empty
    // and never refills.
    if (PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Scream)) {
      mScreamEnergy = ScreamTotalEnergy;
    } else {
      mScreamEnergy = 0;
    }

    mPlayerState = PlayerState.Spawning;
    refreshInputType(true);
    _rollParticles.enableEmission = false;
    _slideParticles.enableEmission = false;
    // The overheat particles are instantiated as a child of the player. onUpdatedSkeleton moves
    // them to the weapon bone each frame.
    GameObject gameObject = Instantiate(_overheatParticles.gameObject) as GameObject;
    gameObject.transform.parent = transform;
    mOverheatParticles = gameObject.GetComponent<ParticleSystem>();
    mOverheatParticles.enableEmission = false;
    mKeyCallSource = AudioManager.createLoopedSource(mPlayerDetails.keyCallLoopSound);
    mEnterAnimationUnlocked = false;

    // A carried object picks the key variant of the entry animation. The respawn particles and
    // teleport sound play only when the normal entry animation is Respawn.
    if (isCarryingObject()) {
      setAnimation(mEnterKeyAnimation);
    } else {
      setAnimation(mEnterAnimation);
      if (mEnterAnimation == AnimationType.Respawn) {
        Vector3 pos = _renderObject.transform.position;
        pos.z -= 0.5f;
        Instantiate(_respawnParticles, pos, Quaternion.identity);
        AudioManager.playOneShot(mPlayerDetails.teleportSound);
      }
    }
  }

  /// <summary>
  /// A crosshair is created on init or whenever the player switches from joystick to mouse. Mouse
  /// ownership changes only for the player assigned to keyboard and mouse.
  /// </summary>
  public void refreshInputType(bool init = false) {
    bool wasUsingJoystick = mUsingJoystick;
    mUsingJoystick = mInputManager.hasJoystick(mPlayerIndex);
    if (init || wasUsingJoystick != mUsingJoystick) {
      if (!mUsingJoystick) {
        GameObject gameObject = Instantiate(_crossHairPrefab) as GameObject;
        Crosshair crosshair = gameObject.GetComponent<Crosshair>();
        crosshair._camera = GameController.getInstance()._UICamera;
        crosshair._playerIndex = mPlayerIndex;
        mPointing = true;
      }
    }

    if (mInputManager.getAssignedPlayerForKeyboardAndMouse() == mPlayerIndex) {
      if (mUsingJoystick) {
        mInputManager.temporarilyUnassignMouse();
      } else {
        mInputManager.temporarilyAssignMouseToPlayer(mPlayerIndex);
      }
    }

    if (OnInputChanged != null) {
      OnInputChanged(this);
    }
  }

  /// <summary>
  /// Listeners and PlayerManager are told about the removal first. Then modifier subscriptions and
  /// the looped key-call audio source are released.
  /// </summary>
  protected override void OnDestroy() {
    if (OnRemoved != null) {
      OnRemoved(this);
    }

    if (PlayerManager.hasInstance()) {
      PlayerManager.getInstance().removePlayer(this);
    }

    Modifier[] modifiers = gameObject.GetComponents<Modifier>();
    foreach (Modifier modifier in modifiers) {
      modifier.OnModifierRemoved -= onModifierRemoved;
    }

    AudioManager.destroyLoopedSource(mKeyCallSource);

    base.OnDestroy();
  }

  /// <summary>
  /// Always returns the normal weapon of the slot. getWeapon returns the power variant when the
  /// modifiers enable power fire and one exists.
  /// </summary>
  public Weapon getUsedWeapon() {
    return mWeapons[mUsedWeaponSlot];
  }

  public Weapon getWeapon(int slotIndex) {
    var weapon = mWeapons[slotIndex];
    if (mModifiersAttributes.usePowerFire && mPowerWeapons[slotIndex] != null) {
      weapon = mPowerWeapons[slotIndex];
    }

    return weapon;
  }

  /// <summary>
  /// Cycles to the next slot and wraps around; with 3 slots, slot 2 goes to slot 0. If the next
  /// slot is empty, the selection does not move and no further slots are tried.
  /// </summary>
  private void switchWeapon() {
    int nextSlot = (mUsedWeaponSlot + 1) % mWeapons.Length;

    if (mWeapons[nextSlot] == null) {
      return;
    }

    mUsedWeaponSlot = nextSlot;

    clearFireAnimation();
  }

  public void addCoins(int value) {
    mCoinAmount += value;
    BankManager.getInstance().addCoins(value);
  }

  public int getCoinAmount() {
    return mCoinAmount;
  }

  /// <summary>
  /// Input is cleared and movement blocked even for a dead player. For a dead player the velocity,
  /// animation and particles are then left alone. A scream in progress is cut off and its effect
  /// disconnected.
  /// </summary>
  public void disableMovements(bool forceStopAnimation = true) {
    mBlocked = true;
    clearInput();

    if (isDead()) {
      return;
    }

    mRigidBody.velocity = Vector2.zero;
    if (forceStopAnimation) {
      setState(PlayerState.Stopped);
      updateStance();
    }

    _rollParticles.enableEmission = false;
    _slideParticles.enableEmission = false;
    if (mScreamEffect != null) {
      mScreamTimeLeft = 0;
      mScream = false;
      mScreamEffect.disconnect();
    }
  }

  public void enableMovements() {
    mBlocked = false;
  }

  /// <summary>
  /// Unblocks, returns to Stopped, reads fresh input and recomputes the stance in the same call, so
  /// the next frame starts from current input.
  /// </summary>
  public void restoreMovements() {
    enableMovements();
    setState(PlayerState.Stopped);
    updateInput();
    updateStance();
  }

  public void clearInput() {
    mShooting = false;
    mRoll = false;
    mJump = false;
    mPressingJump = false;
    mScream = false;
    mCallingKey = mActivatingCallingKey = false;
    mAxis = 0;
  }

  public bool isGettingAbility() {
    switch (mPlayerState) {
      case PlayerState.GettingAbility:
      case PlayerState.GettingHealthToken:
        return true;
    };

    return false;
  }

  /// <summary>
  /// Blocked, dead, or ability-receiving players read no input. In Spawning, the state ends only
  /// after the unlock event and once the stored axis is past the dead zone; otherwise the method
  /// returns before reading anything.
  /// </summary>
  public override void updateInput() {
    if (mBlocked || isGettingAbility() || isDead()) {
      return;
    }

    if (mPlayerState == PlayerState.Spawning) {
      if (mEnterAnimationUnlocked && Mathf.Abs(mAxis) >= MinAxisValueToMove) {
        mPlayerState = PlayerState.Stopped;
        updateStance();
      } else {
        return;
      }
    }

    mAxis = mInputManager.getAxis(mPlayerIndex, AxisType.Move_Horizontal);
    if (Mathf.Abs(mAxis) >= MinAxisValueToMove) {
      // The axis is snapped to a direction. For example, 0.35 becomes 1 and -0.05 becomes 0, so
      // running speed never depends on how far the stick is pushed.
      mAxis = Mathf.Sign(mAxis);
    } else {
      mAxis = 0;
    }

    if (mInputManager.getButtonDown(mPlayerIndex, ButtonType.Change)) {
      switchWeapon();
    }

    mShooting = mInputManager.getButton(mPlayerIndex, ButtonType.Fire);
    if (mUsingJoystick) {
      var aimX = mInputManager.getAxis(mPlayerIndex, AxisType.Aim_Horizontal);
      var aimY = -mInputManager.getAxis(mPlayerIndex, AxisType.Aim_Vertical);
      // Aiming counts only when either stick component is non-zero. With no aim, the direction
      // defaults to +x, and getTargetDirection and getTargetAngle flip it to the facing side.
      mPointing = !Utils.approximately(aimX, 0, 0.00001f) || !Utils.approximately(aimY, 0, 0.00001f);
      if (mPointing) {
        mTargetDirection = new Vector2(aimX, aimY).normalized;
        mTargetAngle = Mathf.Atan2(mTargetDirection.y, mTargetDirection.x) * Mathf.Rad2Deg;

        resetIdleTimer();
      } else {
        mTargetAngle = 0;
        mTargetDirection = new Vector2(1, 0);
      }
    } else {
      var mousePos = mInputManager.getMousePos(mPlayerIndex);

      // Mouse movement alone resets the idle timer. The cursor is turned into a world-space target
      // through the game camera.
      if (mPrevScreenMousePos != mousePos) {
        resetIdleTimer();
        mPrevScreenMousePos = mousePos;
      }

      mTargetPos = GameController.getInstance()._gameCamera.ScreenToWorldPoint(mousePos);
    }

    mRoll |= mInputManager.getButtonDown(mPlayerIndex, ButtonType.Roll);
    mJump |= mInputManager.getButtonDown(mPlayerIndex, ButtonType.Jump);
    mScream |= mInputManager.getButtonDown(mPlayerIndex, ButtonType.Scream);
    mPressingJump = mInputManager.getButton(mPlayerIndex, ButtonType.Jump);
    // Releasing the get-key button ends any call in progress. updateKeyCall sets mCallingKey back
    // to true while the button is held.
    mActivatingCallingKey = mInputManager.getButton(mPlayerIndex, ButtonType.GetKey);
    if (!mActivatingCallingKey) {
      mCallingKey = false;
    }

    if (mShooting || mRoll || mJump || mScream || mActivatingCallingKey) {
      resetIdleTimer();
    }
  }

  /// <summary>
  /// Returns the arm angle in degrees. With a joystick and no aim while facing left it returns
  /// -180; otherwise it uses the stored stick angle. With a mouse it uses atan2 from the arm to the
  /// cursor; a cursor one unit right and one unit up gives 45.
  /// </summary>
  private float getTargetAngle(Vector2 armPos) {
    if (mUsingJoystick) {
      if (!mPointing && getFacingSide() < 0) {
        return -180;
      } else {
        return mTargetAngle;
      }
    } else {
      Vector2 delta = mTargetPos - armPos;
      return Mathf.Rad2Deg * Mathf.Atan2(delta.y, delta.x);
    }
  }

  /// <summary>
  /// Returns a unit vector from the arm toward the target. With a joystick and no aim, the default
  /// +x direction is multiplied by the facing side.
  /// </summary>
  private Vector2 getTargetDirection(Vector2 armPos) {
    if (mUsingJoystick) {
      Vector2 direction = mTargetDirection;
      if (!mPointing) {
        direction.x *= getFacingSide();
      }

      return direction;
    } else {
      return (mTargetPos - armPos).normalized;
    }
  }

  /// <summary>
  /// Runs during Spine's world update. It aims the right arm at the target, sets the fire point at
  /// the weapon bone and fires. It is skipped in states where aiming makes no sense, such as
  /// spawning, dying, rolling or reviving, and also while hurt or while a blocking idle animation
  /// plays.
  /// </summary>
  private void onUpdateSkeleton(SkeletonRenderer skeletonRenderer) {
    var weapon = getWeapon(mUsedWeaponSlot);

    if (mPlayerState != PlayerState.Spawning &&
          !isGettingAbility() && !isDead() &&
          (mPointing || mShooting) &&
          !mHurt && !isRolling() && !isScreaming() &&
          !isPlayingAnimation(AnimationType.Reviving) &&
          !isIdleAnimationBlocking()) {
      Vector2 armPos = Vector2.zero;
      // Firing always drops a carried object first, so the isCarryingObject checks below then see
      // empty hands.
      bool tryFire = mShooting && mModifiersAttributes.canFire;
      if (tryFire) {
        dropItems();
      }

      // During the double-jump animation the arm is not posed. The shot leaves from the body
      // center instead.
      if (!isCarryingObject() &&
          mPlayerState == PlayerState.DoubleJumping &&
          isPlayingAnimation(AnimationType.DoubleJump)) {
        armPos = getCenterPos();
        weapon._firePoint.position = new Vector3(armPos.x, armPos.y, weapon._firePoint.position.z);
        clearFireAnimation();
      } else if (!isCarryingObject()) {
        if (tryFire && weapon.canFire()) {
          playFireAnimation();
        } else {
          clearFireAnimation();
        }

        if (!isPlayingFireAnimation()) {
          // Without a recoil animation playing, the two lower arm bones are zeroed so no stale
          // rotation stays on the arm.
          Bone ar1 = _skeletonAnimation.skeleton.FindBone("R_arm");
          Bone ar2 = _skeletonAnimation.skeleton.FindBone("R_upper_arm_arm");
          ar1.Rotation = 0;
          ar2.Rotation = 0;
        } else {
          updateFireAnimation();
        }

        Bone weaponBone = _skeletonAnimation.skeleton.FindBone("weapon");
        Bone armBone = _skeletonAnimation.skeleton.FindBone("R_upper_arm");
        armBone.Rotation = -6.6f;

        armPos = _skeletonAnimation.transform.TransformPoint(new Vector3(armBone.WorldX, armBone.WorldY, 0));

        // Apply rotation to bone
        armBone.Rotation = getTargetAngle(armPos);

        // Flip angles if the player is facing the other direction
        if (getFacingSide() < 0) {
          // When facing left, the render object is mirrored on x, so the angle θ is mirrored to
          // 180 - θ. For example, 150° becomes 30° in skeleton space.
          armBone.Rotation = 180 - armBone.Rotation;
        }

        // Subtracting the parent's world rotation turns the wanted world angle into the bone's
        // local rotation. The skeleton is then updated so the weapon bone's world position
        // reflects the new aim before it is copied to the fire point.
        armBone.Rotation -= armBone.Parent.WorldRotation;
        _skeletonAnimation.skeleton.UpdateWorldTransform();
        // Weapon bone world pos
        var wbpos = _skeletonAnimation.transform.TransformPoint(new Vector3(weaponBone.WorldX, weaponBone.WorldY, 0));
        armPos = _skeletonAnimation.transform.TransformPoint(new Vector3(armBone.WorldX, armBone.WorldY, 0));

        weapon._firePoint.position = new Vector3(wbpos.x, wbpos.y, weapon._firePoint.position.z);
      }

      // Overheat particles burst once per overheat episode. They can play again once the weapon
      // can fire again or the player stops trying to fire.
      if (tryFire) {
        if (!weapon.canFire()) {
          if (mCanPlayOverheatParticles && weapon._canOverheat) {
            var go = Instantiate(_overheatShootParticles) as GameObject;
            go.transform.position = weapon._firePoint.position;
            mCanPlayOverheatParticles = false;
          }
        } else {
          mCanPlayOverheatParticles = true;
        }
        // fire is called even when canFire is false; the weapon itself decides whether a shot
        // happens.
        weapon.fire(getCenterPos(), getTargetDirection(armPos), mModifiersAttributes);
      } else {
        mCanPlayOverheatParticles = true;
      }
    } else {
      mCanPlayOverheatParticles = true;

      clearFireAnimation();
    }

    // The skeleton tint follows the modifiers' receiver color every frame.
    _skeletonAnimation.skeleton.R = mModifiersAttributes.receiverColor.r;
    _skeletonAnimation.skeleton.G = mModifiersAttributes.receiverColor.g;
    _skeletonAnimation.skeleton.B = mModifiersAttributes.receiverColor.b;
    _skeletonAnimation.skeleton.A = mModifiersAttributes.receiverColor.a;
  }

  /// <summary>
  /// Runs after Spine finishes the world update, when bone positions are final. The carried object
  /// and overheat particles are placed from those positions.
  /// </summary>
  private void onUpdatedSkeleton(SkeletonRenderer skeletonRenderer) {
    updateCarriablePosition();

    if (mOverheatParticles != null) {
      var weapon = getWeapon(mUsedWeaponSlot);
      // Overheat emission stays on while the weapon is overheated, and the particles follow the
      // weapon bone.
      mOverheatParticles.enableEmission = weapon != null && !weapon.canFire() && weapon._canOverheat;
      Bone weaponBone = _skeletonAnimation.skeleton.FindBone("weapon");
      var pos = _skeletonAnimation.transform.TransformPoint(new Vector3(weaponBone.WorldX, weaponBone.WorldY, 0));
      pos.z = mOverheatParticles.transform.position.z;
      mOverheatParticles.transform.position = pos;
    }
  }

  /// <summary>
  /// Places the carried object on the "ball" bone. The left arm is redrawn as a separate sprite
  /// copied from the attachment of the slot on the L_arm bone, so it appears over the object. The
  /// cast expects that slot to hold a RegionAttachment.
  /// </summary>
  private void updateCarriablePosition() {
    if (!mShouldGrabObject || !isCarryingObject()) {
      _leftGrabArmParent.SetActive(false);
      return;
    }

    Bone ball = _skeletonAnimation.skeleton.FindBone("ball");
    mCarriedObject.transform.localPosition = new Vector3(ball.WorldX, ball.WorldY, -0.2f);

    Bone armBone = _skeletonAnimation.skeleton.FindBone("L_arm");
    tk2dSprite armSprite = _leftGrabArm.GetComponent<tk2dSprite>();
    armSprite.color = mModifiersAttributes.receiverColor;

    foreach (Slot slot in _skeletonAnimation.skeleton.Slots) {
      if (slot.Bone != armBone) {
        continue;
      }

      RegionAttachment reg = (RegionAttachment) slot.Attachment;
      armSprite.SetSprite(reg.Name);
      _leftGrabArmParent.transform.localPosition = new Vector3(armBone.WorldX, armBone.WorldY, -0.4f);
      _leftGrabArm.transform.localPosition = new Vector3(reg.X, reg.Y, 0);
      _leftGrabArmParent.transform.localEulerAngles = new Vector3(0, 0, armBone.WorldRotation);
      _leftGrabArm.transform.localEulerAngles = new Vector3(0, 0, reg.Rotation);
      _leftGrabArmParent.SetActive(true);

      break;
    }

    setFacingSide(getFacingSide());
  }

  /// <summary>
  /// A completed body animation in Spawning ends the spawn. A completed Call_Key_Start flows into
  /// Call_Key_Loop. Any completion on the firing track asks for track 0 to be refreshed.
  /// </summary>
  private void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
    switch (mPlayerState) {
      case PlayerState.Spawning:
        if (trackIndex == AnimationTrack_Normal) {
          setState(PlayerState.Stopped);
          updateInput();
          updateStance();
        }

        break;
      case PlayerState.Stopped:
        if (trackIndex == AnimationTrack_Normal &&
            state.GetCurrent(trackIndex).Animation == mAnimations[(int) AnimationType.Call_Key_Start]) {
          setAnimation(AnimationType.Call_Key_Loop);
        }
        break;
    }

    // Check if we need to reload the fire animation (it was overwritten by the default stopped animation)
    if (trackIndex == AnimationTrack_Firing) {
      mRefreshAnimation = true;
    }
  }

  /// <summary>
  /// Handles Spine events by name. The names must match the events authored in the animations.
  /// </summary>
  private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
    switch (e.Data.Name) {
      case "unlock_animation":
        mEnterAnimationUnlocked = true;
        break;
      case "step_sound":
        // The event's integer value indexes the character's walk sound array.
        AudioManager.playOneShot(mPlayerDetails.walkSound[e.Int]);
        break;
      case "catch_key":
        mShouldGrabObject = true;
        break;
      // The flash that ends the receive animation calls back differently by state. For an ability
      // it returns the player to Stopped; for a health token it only raises the health-token
      // event.
      case "receive_power": {
        var go = new GameObject();
        var flash = go.AddComponent<ScreenFlash>();
        flash.FadeInTime = 0.2f;
        flash.FadeOutTime = 0.1f;
        flash.ShowTime = 0.1f;
        flash.appear();
        if (mPlayerState == PlayerState.GettingAbility) {
          flash.OnFlashEnded += onAbilityFlashEnded;
        } else {
          flash.OnFlashEnded += onHealthTokenAnimationEnded;
        }
        break;
      }
      case "receive_power_fall": {
        // Ability and health-token pickups hold the player with maximum drag. This event releases
        // it so the body can fall.
        mRigidBody.drag = 0;
        break;
      }
      case "destroy_object": {
        if (mCarriedObject != null) {
          mCarriedObject.destroyObject();
        }

        break;
      }
    }
  }

  /// <summary>
  /// Modifiers are read from the hit collider's object, not the player root. The attributes are
  /// refilled every physics step.
  /// </summary>
  protected override Modifier[] fillModifierAttributes() {
    Modifier[] modifiers = _hitCollider.gameObject.GetComponents<Modifier>();

    mModifiersAttributes.fillWith(modifiers);
    return modifiers;
  }

  /// <summary>
  /// Logs out a player who has been off screen too long, then refreshes modifiers and
  /// invulnerability and sets the hit layer. It then runs the current state's update, updates
  /// facing and key calls, clears the one-step flags, and refills scream energy.
  /// </summary>
  public override void fixedUpdate() {
    if (mSkeletonRenderer.isVisible) {
      mOutOfBoundsTime = 0;
    } else {
      mOutOfBoundsTime += Time.deltaTime;
      // With MaxOutOfBoundsTime 6, a player invisible for 6 s drops items, saves their life for
      // later and is destroyed.
      if (mOutOfBoundsTime >= MaxOutOfBoundsTime) {
        dropItems();
        stopKeyCallParticles();
        SpawnManager.getInstance().setTemporaryPlayerLife(mPlayerIndex, mLife);

        if (OnPlayerLoggedOut != null) {
          OnPlayerLoggedOut(this);
        }

        LogManager.getInstance().onPlayerLeft();
        Destroy(gameObject);

        return;
      }
    }

    var modifiers = fillModifierAttributes();
    // Spine playback speed follows the same speed multiplier used for movement and gravity.
    _skeletonAnimation.state.TimeScale = mModifiersAttributes.speedMultiplier;

    mInvulnerableTimeLeft = Mathf.Max(0, mInvulnerableTimeLeft - Time.deltaTime);
    if (!isDead()) {
      // Rolling has its own collision layer and is checked first, even though isInvulnerable also
      // covers rolling. Spawning, ability pickups and hit invulnerability use the invulnerable
      // layer.
      if (mPlayerState == PlayerState.Rolling) {
        _hitCollider.gameObject.layer = LayerMask.NameToLayer("Player Rolling");
      } else if (mPlayerState == PlayerState.Spawning || isGettingAbility() || isInvulnerable()) {
        _hitCollider.gameObject.layer = LayerMask.NameToLayer("Player Invulnerable");
      } else {
        _hitCollider.gameObject.layer = LayerMask.NameToLayer("Player Collider");
      }
    }

    updateReviveBar();

    switch (mPlayerState) {
      case PlayerState.Spawning:
        break;
      case PlayerState.Stopped:
      case PlayerState.Running:
      case PlayerState.Jumping:
      case PlayerState.DoubleJumping:
        updateStance();
        break;
      case PlayerState.Rolling:
      case PlayerState.RollingSlide:
        updateRolling();
        break;
      case PlayerState.Screaming:
        updateScreaming();
        break;
      case PlayerState.PickingUp:
        updatePickingUp();
        break;
      case PlayerState.GettingAbility:
        break;
      case PlayerState.GettingHealthToken:
        break;
      case PlayerState.Dying:
        updateDying();
        break;
      case PlayerState.Dead:
        updateDying();
        break;
    }

    // When aiming in states that allow it, the player faces the target. Otherwise facing follows
    // any horizontal speed above 0.1.
    if ((mShooting || mPointing) && shouldFaceShootingTarget()) {
      setFacingSide(Mathf.Sign(getTargetDirection(_renderObject.transform.position).x));
    } else if (Mathf.Abs(mRigidBody.velocity.x) > 0.1f) {
      setFacingSide(mRigidBody.velocity.x > 0 ? 1 : -1);
    }

    updateKeyCall();

    // Jump and roll presses are consumed only here, after every state update has had a chance to
    // read them.
    mJump = false;
    mRoll = false;
    updateModifiers(modifiers);

    // For example, at 25 per second, refilling from 0 to a 75 cost takes 3 s.
    if (PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Scream)) {
      mScreamEnergy = Mathf.Min(mScreamEnergy + Time.deltaTime * ScreamGainPerSecond, ScreamTotalEnergy);
    }

    mTouchingGround = false;
    mTouchingLeftWall = false;
    mTouchingRightWall = false;
  }

  /// <summary>
  /// Ticks every normal and power weapon every frame, including unselected ones, so timers such as
  /// overheat keep running.
  /// </summary>
  public override void frameUpdate() {
    for (int i = mWeapons.Length - 1; i >= 0; --i) {
      if (mWeapons[i] != null) {
        mWeapons[i].update();
      }

      if (mPowerWeapons[i] != null) {
        mPowerWeapons[i].update();
      }
    }
  }

  /// <summary>
  /// While a pickup or catch animation plays, StopDrag holds the player in place. Objects marked to
  /// be destroyed on catch play Destroy_Object instead. Being hurt, or the animations ending,
  /// returns the player to Stopped.
  /// </summary>
  private void updatePickingUp() {
    bool playingAnim =
      isPlayingAnimation(AnimationType.Pickup_Key) || isPlayingAnimation(AnimationType.Call_Key_Catch);
    bool destroyingObject = isPlayingAnimation(AnimationType.Destroy_Object);

    if (!mHurt && mCarriedObject != null && mCarriedObject.destroyWhenCatching()) {
      if (!playingAnim && !destroyingObject) {
        setAnimation(AnimationType.Destroy_Object);
      }

      mRigidBody.drag = StopDrag;
    } else if (!mHurt && (playingAnim || destroyingObject)) {
      mRigidBody.drag = StopDrag;
    } else {
      setState(PlayerState.Stopped);
      updateStance();
    }
  }

  private bool canCallForKey() {
    return PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.CallKey);
  }

  /// <summary>
  /// The looped call sound starts after the one-shot start sound has finished, delayed by that
  /// sound's length.
  /// </summary>
  private void startKeyCall() {
    setAnimation(AnimationType.Call_Key_Start);
    mTimeForCallEffect = TimeForCallEffect;
    AudioManager.playOneShot(mPlayerDetails.keyCallStartSound);
    mKeyCallSource.PlayDelayed(mPlayerDetails.keyCallStartSound.length);
  }

  /// <summary>
  /// Particles are switched off and forgotten rather than destroyed.
  /// </summary>
  private void stopKeyCallParticles() {
    for (int i = mCallParticles.Count - 1; i >= 0; --i) {
      mCallParticles[i].enableEmission(false);
      mCallParticles.RemoveAt(i);
    }

    mKeyCallSource.Stop();
  }

  /// <summary>
  /// Runs every step while the get-key button is held. It shows the call effect, catches a nearby
  /// carriable, or lets receivers in range react. Releasing the button, carrying something or
  /// firing cancels the call and rearms the effect timer.
  /// </summary>
  private void updateKeyCall() {
    if (!mActivatingCallingKey || mCarriedObject != null || mShooting) {
      mCallingKey = false;
      stopKeyCallParticles();
      mTimeForCallEffect = TimeForCallEffect;

      return;
    }

    // With moveToPickup set (no CallKey ability, or airborne), only touching carriables are caught
    // and no receivers are called.
    bool moveToPickup = !canCallForKey();

    switch (mPlayerState) {
      case PlayerState.Spawning:
      case PlayerState.Rolling:
      case PlayerState.RollingSlide:
      case PlayerState.Screaming:
      case PlayerState.PickingUp:
      case PlayerState.GettingAbility:
      case PlayerState.GettingHealthToken:
      case PlayerState.Dying:
      case PlayerState.Dead:
        stopKeyCallParticles();
        return;
      case PlayerState.Stopped:
        break;
      case PlayerState.Running:
        // Stop sound replay
        stopKeyCallParticles();
        break;
      case PlayerState.Jumping:
      case PlayerState.DoubleJumping:
        moveToPickup = true;
        break;
    }

    bool shouldPlayEffects = true;
    // Airborne jumps catch a key without any animation or state change. Their call effects are
    // stopped.
    bool receiveNextWave = !mTouchingGround &&
      (mPlayerState == PlayerState.Jumping || mPlayerState == PlayerState.DoubleJumping);

    // The call wave fires once per hold, after TimeForCallEffect seconds (0.5 by default). Before
    // that, shouldPlayEffects is false, so receivers are reached without a shake.
    if (canCallForKey() && !receiveNextWave && mTimeForCallEffect > 0) {
      mTimeForCallEffect -= Time.deltaTime;
      if (mTimeForCallEffect <= 0) {
        var go = Instantiate(_callParticles) as GameObject;
        var pos = getCenterPos();
        pos.z = _renderObject.transform.position.z - 0.2f;
        go.transform.position = pos;
        mCallParticles.Add(go.GetComponent<ParticlesController>());
        var follow = GameController.getInstance()._gameCameraFollow;
        follow.addCameraZoomShake(KeyCallZoomShakeDuration, KeyCallZoomShakeAmount);
      } else {
        shouldPlayEffects = false;
      }
    } else if (receiveNextWave) {
      // Stop sound replay
      stopKeyCallParticles();
    }

    Vector2 pos2 = getCenterPos();
    float minSqrDist = MinDistanceToCatchKey*MinDistanceToCatchKey;
    int layers = 1 << LayerMask.NameToLayer("Key") | 1 << LayerMask.NameToLayer("Platform Enemies") |
                  1 << LayerMask.NameToLayer("Nowall Enemies");
    Collider2D[] cols = Physics2D.OverlapCircleAll(pos2, CallKeyRadius, layers);

    foreach (Collider2D col in cols) {
      Carriable key = col.gameObject.GetComponent<Carriable>();
      if (key != null) {
        Vector2 pos3 = key.transform.position;
        // Only a carriable within MinDistanceToCatchKey of the center is caught. A call already in
        // progress plays the catch animation; otherwise the player turns toward the key and plays
        // the pickup.
        if ((pos2 - pos3).sqrMagnitude <= minSqrDist) {
          if (!receiveNextWave) {
            if (mCallingKey &&
                (isPlayingAnimation(AnimationType.Call_Key_Start) ||
                 isPlayingAnimation(AnimationType.Call_Key_Loop))) {
              setAnimation(AnimationType.Call_Key_Catch);
              mKeyCallSource.Stop();
              AudioManager.playOneShot(mPlayerDetails.keyCallPickupSound);
            } else {
              // The animation is set before switching to PickingUp, because blockAnimationChange
              // refuses key animations once in that state.
              setAnimation(AnimationType.Pickup_Key);
              setFacingSide(Mathf.Sign(key.transform.position.x - getCenterPos().x));
              AudioManager.playOneShot(mPlayerDetails.keyPickupSound);
            }

            mShouldGrabObject = mCallingKey;
            setState(PlayerState.PickingUp);
          } else {
            mShouldGrabObject = true;
          }

          catchCarriable(key);
          updateCarriablePosition();

          break;
        }

        // Carriables outside the catch distance fall through to the receiver notification below,
        // like any other collider.
        key = null;
      }

      if (!moveToPickup && key == null) {
        DamageReceiver keyPos = col.GetComponent<DamageReceiver>();
        if (keyPos != null) {
          // During the call loop, receivers are reached without a shake. Outside it they are
          // reached with a shake, but only once the effect timer has fired.
          if (isPlayingAnimation(AnimationType.Call_Key_Loop)) {
            keyPos.onPlayerCallReached(this, false);
          } else if (shouldPlayEffects) {
            keyPos.onPlayerCallReached(this, true);
          }
        }
      }
    }

    // Reached only while the call continues. It lets the next setState(Stopped) start the call
    // animation.
    mCallingKey = true;
  }

  /// <summary>
  /// The bar pops in only for a dead player while other players exist. It grows at 2 per second and
  /// shrinks at 3, so it takes 0.5 s to appear and about 0.33 s to vanish.
  /// </summary>
  private void updateReviveBar() {
    _reviveBar.update();

    float progress = 0;
    if (mPlayerState == PlayerState.Dead && PlayerManager.getInstance().getPlayerList().Count > 1) {
      mReviveRatio = Mathf.Min(1, mReviveRatio + 2*Time.deltaTime);
      progress = EaseUtils.easeOutElastic(0, ReviveMaxBarScale, mReviveRatio);
    } else {
      mReviveRatio = Mathf.Max(0, mReviveRatio - 3*Time.deltaTime);
      progress = EaseUtils.easeInExpo(0, ReviveMaxBarScale, mReviveRatio);
    }

    _reviveObject.transform.localScale = new Vector3(progress, progress, 1);
    _reviveObject.SetActive(progress > 0);
  }

  /// <summary>
  /// On the ground, a running player faces their movement direction. Only a stopped, jumping or
  /// airborne running player turns toward the aim.
  /// </summary>
  private bool shouldFaceShootingTarget() {
    switch (mPlayerState) {
      case PlayerState.Stopped:
      case PlayerState.Jumping:
        return true;
      case PlayerState.Running:
        return !mTouchingGround;
    };

    return false;
  }

  /// <summary>
  /// Facing is stored as the render object's x scale, so side should be +1 or -1.
  /// </summary>
  public void setFacingSide(float side) {
    Vector3 localScale = _renderObject.transform.localScale;
    localScale.x = side;
    _renderObject.transform.localScale = localScale;
  }

  private float getFacingSide() {
    Vector3 localScale = _renderObject.transform.localScale;
    return localScale.x;
  }

  private bool isInvulnerable() {
    return mInvulnerableTimeLeft > 0 || mPlayerState == PlayerState.Rolling;
  }

  private bool canRoll() {
    return PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Roll);
  }

  public bool isRolling() {
    switch (mPlayerState) {
      case PlayerState.Rolling:
      case PlayerState.RollingSlide:
        return true;
    }

    return false;
  }

  /// <summary>
  /// The roll goes in the input direction, or in the facing direction when there is no input. The
  /// timer covers both the roll and slide phases.
  /// </summary>
  private void startRolling() {
    mRollTimeLeft = RollTime + SlideTime;
    mRollDir = Utils.approximately(mAxis, 0) ? getFacingSide() : Mathf.Sign(mAxis);
    setState(PlayerState.Rolling);
    AudioManager.playOneShot(mPlayerDetails.rollSound);
    _rollParticles.enableEmission = true;
    _slideParticles.enableEmission = false;
  }

  private bool isScreaming() {
    return mPlayerState == PlayerState.Screaming;
  }

  /// <summary>
  /// Refused without the ability, in busy or dead states, or when energy is below the cost.
  /// </summary>
  public bool canScream() {
    if (!PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Scream)) {
      return false;
    }

    switch (mPlayerState) {
      case PlayerState.Spawning:
      case PlayerState.Screaming:
      case PlayerState.PickingUp:
      case PlayerState.GettingAbility:
      case PlayerState.GettingHealthToken:
      case PlayerState.Dying:
      case PlayerState.Dead:
        return false;
    }

    return mScreamEnergy >= ScreamEnergyCost;
  }

  /// <summary>
  /// The scream drops items, spends energy, enters Screaming, stops horizontal motion, grants
  /// invulnerability and clears hurt. Any previous scream effect is disconnected before the new one
  /// is spawned at the body center.
  /// </summary>
  private bool scream() {
    if (!canScream()) {
      return false;
    }

    dropItems();
    mScreamEnergy -= ScreamEnergyCost;
    setState(PlayerState.Screaming);
    mScreamTimeLeft = ScreamTime;
    mScreamReachedEnemies.Clear();

    var vel = mRigidBody.velocity;
    vel.x = 0;
    mRigidBody.velocity = vel;
    Vector3 screamPos = _skeletonAnimation.transform.position;
    screamPos.z--;
    SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.ScreamFX,
                                                            "scream",
                                                            screamPos);
    mInvulnerableTimeLeft = Mathf.Max(mInvulnerableTimeLeft, ScreamInvulnerableTime);
    mHurt = false;

    if (mScreamEffect != null) {
      mScreamEffect.disconnect();
    }

    var go = Instantiate(_screamPrefab) as GameObject;
    Vector3 pos = getCenterPos();
    pos.z = go.transform.position.z;
    go.transform.position = pos;
    mScreamEffect = go.GetComponent<ScreamEffect>();

    AudioManager.playOneShot(mPlayerDetails.screamSound);

    var follow = GameController.getInstance()._gameCameraFollow;
    follow.addCameraZoomShake(ScreamZoomShakeDuration, ScreamZoomShakeAmount);

    return true;
  }

  /// <summary>
  /// Runs ground and air movement for the standing states. A roll takes priority, then a scream,
  /// then a jump, then running or air control. After that it applies damping, the speed cap and
  /// platform velocity, checks for reviving, and picks falling or idle animations.
  /// </summary>
  private void updateStance() {
    if (mHurt) {
      mHurtTimeLeft -= Time.deltaTime;
      if (mHurtTimeLeft <= 0) {
        mHurt = false;
      }
    }

    if (mTouchingGround) {
      mLastTouchTime = 0;
    } else {
      mLastTouchTime += Time.deltaTime;
    }

    // Goes negative once the no-damp window is over, which allows the early-release damping
    // further down.
    mNoDampJumpTimeLeft -= Time.deltaTime;
    bool freeJump = false;
    // For example, with FreeJumpTime 0.1, walking off a ledge 0.05 s ago still allows a ground
    // jump that keeps the double jump.
    bool canFreeJump = mLastTouchTime <= FreeJumpTime;

    if (mTouchingGround) {
      mCanDoubleJump = true;
    }

    if (canRoll() && mRoll && mTouchingGround) {
      startRolling();
      updateRolling();
      return;
    }

    if (mScream) {
      mScream = false;
      if (scream()) {
        return;
      }
    }

    bool hasLeftInput = !Utils.approximately(mAxis, 0);
    bool moving = hasLeftInput && mTouchingGround;
    Vector2 velocity = mRigidBody.velocity;
    float speed = MaxSpeed * mModifiersAttributes.speedMultiplier;

    // The previous step's platform velocity is kept so it can be removed from the rigidbody
    // velocity before the new platform velocity is added. Without this, platform motion would
    // build up each step.
    Vector2 platformVelocity = checkMovingPlatforms();
    Vector2 prevPlatformVelocity = mLastPlatformsVelocity;
    mLastPlatformsVelocity = platformVelocity;

    // On platform
    if (mMovingPlatforms.Count > 0) {
      // On a platform, vertical speed is dropped. Without input, the player is pushed down at 1.5
      // times the platform's vertical speed, whichever way it moves.
      velocity.y = 0;
      if (!hasLeftInput) {
        platformVelocity.y = -Mathf.Abs(platformVelocity.y) * 1.5f;
      }

      mTouchingGround = true;
    }

    // Removes last step's platform push unless doing so flips the sign. For example, 3 with a
    // previous platform speed of 2 becomes 1, while 1 with 2 would flip and becomes 0.
    if (Utils.approximately(Mathf.Sign(velocity.x), Mathf.Sign(velocity.x - prevPlatformVelocity.x))) {
      velocity.x -= prevPlatformVelocity.x;
    } else {
      velocity.x = 0;
    }

    mRigidBody.gravityScale = mModifiersAttributes.speedMultiplier * mGravityScale;

    // A jump needs a press, no hurt, the modifiers allowing jumps, and ground, the coyote window
    // or an unused double jump.
    if (!mHurt && mJump && (mTouchingGround || canFreeJump || mCanDoubleJump) &&
        mModifiersAttributes.canJump) {
      freeJump = true;
      bool doubleJumping = false;
      Vector3 pos = transform.position;
      pos.z -= 0.1f;
      // Neither grounded nor inside the coyote window, so this is the double jump.
      if (!mTouchingGround && !canFreeJump) {
        mCanDoubleJump = false;
        velocity.y = DoubleJumpVelocity;
        doubleJumping = !mHurt;
        SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.PlayerJump,
                                                                "jump2",
                                                                pos);
        mNoDampJumpTimeLeft = NoDampDoubleJumpMinTime;
      } else {
        // Pushes the touch timer past the grace window. A second press in the air is then a double
        // jump, not another ground jump.
        mLastTouchTime = FreeJumpTime*2;
        velocity.y = JumpVelocity;
        detachMovingPlatforms();
        platformVelocity = Vector2.zero;
        SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.PlayerJump,
                                                                "jump",
                                                                pos);
        mNoDampJumpTimeLeft = NoDampJumpMinTime;
      }

      var particlesGO = Instantiate(_jumpParticlesPrefab) as GameObject;
      particlesGO.transform.position = pos;

      // Under a speed modifier, the height the jump would reach under normal gravity is computed.
      // The velocity is then recomputed to reach that same height under the scaled gravity.
      if (!Utils.approximately(mModifiersAttributes.speedMultiplier, 1)) {
        float height = ProjectileUtils.getMaxHeightForJump(velocity.y, Physics2D.gravity.y*mGravityScale);
        velocity.y = ProjectileUtils.getVelocityNeeded(height,
                                                       Physics2D.gravity.y * mRigidBody.gravityScale);
      }

      if (doubleJumping) {
        setState(PlayerState.DoubleJumping);
      } else {
        setState(PlayerState.Jumping);
      }

      AudioManager.playOneShot(mPlayerDetails.jumpSound[Random.Range(0, mPlayerDetails.jumpSound.Length)]);
      mTouchingGround = false;
    } else if (moving) {
      float minSpeed = MinRunSpeed * mModifiersAttributes.speedMultiplier;
      // Speed is set to at least the minimum, in the input direction. For example, -2 with a
      // minimum of 1 and input +1 becomes 2, so turning on the ground is instant.
      velocity.x = Mathf.Max(Mathf.Abs(velocity.x), minSpeed) * mAxis;
      if (Mathf.Sign(mAxis) != Mathf.Sign(velocity.x) || Mathf.Abs(velocity.x) < speed) {
        mRigidBody.AddForce(new Vector2(mAxis * MoveForce * mModifiersAttributes.speedMultiplier, 0));
      }

      setState(PlayerState.Running);
    } else if (!mTouchingGround && hasLeftInput && // In air
               ((mAxis > 0 && !mTouchingRightWall) || (mAxis < 0 && !mTouchingLeftWall))) {
      // In the air, pushing against the current motion uses the stronger change force. Pushing
      // into a touched wall applies no force.
      var force = (Mathf.Sign(mAxis) != Mathf.Sign(velocity.x) ? AirMoveChangeForce : AirMoveForce) * mModifiersAttributes.speedMultiplier;
      mRigidBody.AddForce(new Vector2(mAxis * force, 0));
    } else if (!mTouchingGround && hasLeftInput &&
               ((mAxis < 0 && !mTouchingLeftWall) || (mAxis > 0 && !mTouchingRightWall))) {
      velocity.x = 0;
    } else if (!mTouchingGround && !hasLeftInput) {
      // Stop
      velocity.x -= Mathf.Clamp(velocity.x*HorizontalAirVelocityDamp*Time.deltaTime,
                                -Mathf.Abs(velocity.x),
                                Mathf.Abs(velocity.x));
    }

    // Releasing jump early removes upward speed each step, which gives variable jump height. It
    // starts only after the no-damp window.
    if (!mPressingJump && !mTouchingGround && mNoDampJumpTimeLeft < 0 && velocity.y > 0) {
      velocity.y -= Mathf.Clamp(velocity.y*VerticalAirVelocityDamp*Time.deltaTime,
                                -Mathf.Abs(velocity.y),
                                Mathf.Abs(velocity.y));
    }

    // Only the player's own speed is capped; platform velocity is added afterwards and can exceed
    // the cap.
    velocity.x = Mathf.Clamp(velocity.x, -speed, speed);
    var velNoMovingPlatforms = velocity;
    bool movingPlatform = Mathf.Abs(platformVelocity.x) > 0 || Mathf.Abs(platformVelocity.y) > 0;
    Vector2 totalVelocity = velocity;
    if (movingPlatform) {
      totalVelocity += platformVelocity;
    }

    // StopDrag brakes the player only when grounded, idle, not jumping and not on a moving
    // platform.
    mRigidBody.drag = moving || !mTouchingGround || freeJump || movingPlatform ? 0 : StopDrag;

    if (totalVelocity.x != mRigidBody.velocity.x ||
        totalVelocity.y != mRigidBody.velocity.y) {
      mRigidBody.velocity = totalVelocity;
    }

    // Standing still on the ground next to a dead player, while not hurt or firing, revives them.
    // The revive animation plays without changing the state. getClosePlayer returns the first
    // nearby player, so a living one there means the player just stops.
    if (mTouchingGround && Mathf.Abs(velNoMovingPlatforms.x) <= 0.1f) {
      var player = getClosePlayer();
      if (!mHurt && !mShooting && player != null && player.isDead()) {
        player.revive();
        setAnimation(AnimationType.Reviving);
      } else {
        setState(PlayerState.Stopped);
      }
    }

    // Idle timer
    if (mPlayerState != PlayerState.Stopped) {
      resetIdleTimer();
    }

    switch (mPlayerState) {
      case PlayerState.DoubleJumping:
      case PlayerState.Jumping:
        // Once the double-jump animation ends, the state becomes Jumping directly. No animation is
        // set, and the arm aims normally again.
        if (mPlayerState == PlayerState.DoubleJumping && !isPlayingAnimation(AnimationType.DoubleJump)) {
          mPlayerState = PlayerState.Jumping;
        }

        if ((mHurt || velNoMovingPlatforms.y <= MinVelocityForFallSwitch) && !mTouchingGround) {
          setFallingAnimation();
        }

        break;
      case PlayerState.Stopped:
        if (mTouchingGround) {
          // After a random wait, standing still plays Idle_Special. That idle is marked as
          // blocking until input resets the timer.
          if (Mathf.Abs(velNoMovingPlatforms.x) + Mathf.Abs(velNoMovingPlatforms.y) <= 0.1f && !mBlocked) {
            mTotalIdleTime += Time.deltaTime;
            mIdleTime -= Time.deltaTime;
            if (mIdleTime <= 0) {
              setAnimation(AnimationType.Idle_Special);
              resetIdleTimer(true);
            }
          } else {
            resetIdleTimer();
          }
        } else {
          setFallingAnimation();
        }

        break;
      case PlayerState.Running:
        if (!mTouchingGround) {
          setFallingAnimation();
        }
        break;
    }
  }

  private void setFallingAnimation() {
    if (mHurt) {
      setAnimation(AnimationType.Hurt_Falling);
    } else if (isCarryingObject()) {
      setAnimation(AnimationType.Falling_Key);
    } else {
      setAnimation(AnimationType.Falling);
    }
  }

  public bool isIdle() {
    return mTotalIdleTime > MinIdleTimeForAnimation;
  }

  /// <summary>
  /// Picks a new random wait between the min and max idle times.
  /// </summary>
  private void resetIdleTimer(bool idleShouldBlock = false) {
    mTotalIdleTime = 0;
    mIdleTime = Random.Range(MinIdleTimeForAnimation, MaxIdleTimeForAnimation);
    mIdleShouldBlock = idleShouldBlock;
  }

  /// <summary>
  /// Returns the first other player whose transform is within MinDistanceForRevive, dead or alive,
  /// or null if there is none.
  /// </summary>
  private PlayerController getClosePlayer() {
    var players = PlayerManager.getInstance().getPlayerList();
    foreach (var player in players) {
      if (player == this) {
        continue;
      }

      float sqrDist;
      Vector3 delta = player.transform.position - transform.position;
      sqrDist = delta.sqrMagnitude;

      if (sqrDist <= MinDistanceForRevive*MinDistanceForRevive) {
        return player;
      }
    }

    return null;
  }

  /// <summary>
  /// Called by the reviver every physics step. Each call gives 0.1 s more energy gain, so energy
  /// decays soon after the reviver leaves. Particles are created once and reused.
  /// </summary>
  public void revive() {
    mTimeToLoseRevive = 0.1f;
    if (mRevivingParticles == null) {
      Vector3 pos = transform.position;
      pos.z = _renderObject.transform.position.z - 0.5f;
      var go = Instantiate(_revivingParticles,
                           pos,
                           _revivingParticles.transform.rotation) as GameObject;
      mRevivingParticles = go.GetComponent<ParticlesController>();
    }

    mRevivingParticles.enableEmission(true);
  }

  /// <summary>
  /// The local named air holds mTouchingGround. A grounded jump or an allowed scream cancels the
  /// roll into normal stance. Running out of time, or leaving the ground during the slide phase,
  /// ends it.
  /// </summary>
  private void updateRolling() {
    mRollTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
    var velocity = mRigidBody.velocity;
    bool air = mTouchingGround;

    if ((air && mJump) || (mScream && canScream())) {
      _rollParticles.enableEmission = false;
      _slideParticles.enableEmission = false;
      mRoll = false;
      updateStance();
    } else if (mRollTimeLeft <= 0 || (mPlayerState == PlayerState.RollingSlide && !air)) {
      if (air) {
        velocity.x = 0;
        mRigidBody.velocity = velocity;
      }

      setState(PlayerState.Stopped);
      updateStance();
      _rollParticles.enableEmission = false;
      _slideParticles.enableEmission = false;
    } else {
      mRigidBody.drag = 0;
      float rollForce = RollForce * mModifiersAttributes.speedMultiplier;
      float maxRollSpeed = MaxRollSpeed;

      // In the last SlideTime seconds the speed cap eases from MaxSlideSpeed down to 0. For
      // example, SlideTime 0.4 with 0.1 left gives progress 0.75.
      if (mRollTimeLeft <= SlideTime) {
        setState(PlayerState.RollingSlide);
        rollForce = SlideForce;
        float progress = 1f - Mathf.Clamp01(mRollTimeLeft / SlideTime);
        maxRollSpeed = EaseUtils.easeOutSine(MaxSlideSpeed, 0, progress);
        _rollParticles.enableEmission = false;
        // The slide particle system is restarted on every step of the slide phase.
        _slideParticles.Stop();
        _slideParticles.Play();
        _slideParticles.enableEmission = true;
      }

      mRigidBody.AddForce(new Vector2(mRollDir * rollForce * mModifiersAttributes.speedMultiplier, 0));
      velocity.x = Mathf.Clamp(velocity.x, -maxRollSpeed, maxRollSpeed);

      if (velocity != mRigidBody.velocity) {
        mRigidBody.velocity = velocity;
      }
    }
  }

  /// <summary>
  /// The scream ends on time or when hurt, leaving to Stopped or Jumping depending on ground. While
  /// active, maximum drag freezes the player, enemies in the growing radius are notified once, and
  /// enemy bullets that can be destroyed by a scream are destroyed.
  /// </summary>
  private void updateScreaming() {
    mScreamTimeLeft -= Time.deltaTime;
    mScream = false;
    if (mScreamTimeLeft <= 0 || mHurt) {
      mScreamEffect.disconnect();
      if (mTouchingGround) {
        setState(PlayerState.Stopped);
      } else {
        setState(PlayerState.Jumping);
      }

      mScreamReachedEnemies.Clear();

      mRigidBody.drag = 0;
      mRigidBody.AddForce(new Vector2(0, -1));
      updateStance();
    } else {
      // The ease parameter only reaches 0.5 by the end of the scream. For example, ScreamTime 1
      // with 0.5 s left gives 0.25.
      float screamRadius = EaseUtils.easeOutExpo(ScreamMinRadius,
                                                 ScreamRadius,
                                                 Mathf.Clamp01(1f - mScreamTimeLeft/ScreamTime)*0.5f);
      Vector2 screamOrigin = transform.position;
      screamOrigin += getColliderCenter();

      mScreamEffect.setRadius(screamRadius);

      int layers = 1 << LayerMask.NameToLayer("Platform Enemies") | 1 << LayerMask.NameToLayer("Nowall Enemies");
      Collider2D[] cols = Physics2D.OverlapCircleAll(screamOrigin, screamRadius, layers);
      foreach (Collider2D col in cols) {
        var receiver = col.gameObject.GetComponent<DamageReceiver>();
        if (receiver != null && !mScreamReachedEnemies.Contains(receiver)) {
          receiver.onScreamReached(this);
          mScreamReachedEnemies.Add(receiver);
        }
      }

      layers = 1 << LayerMask.NameToLayer("Enemy Bullet") | 1 << LayerMask.NameToLayer("Nowall Enemy Bullet");
      cols = Physics2D.OverlapCircleAll(screamOrigin, screamRadius, layers);

      foreach (Collider2D col in cols) {
        Bullet bullet = col.gameObject.GetComponent<Bullet>();
        if (bullet != null && bullet.willDestroyWithScream() && !bullet.isDestroyed()) {
          bullet.destroyBullet();
        }
      }

      mRigidBody.drag = float.MaxValue;
    }
  }

  /// <summary>
  /// Sets the state and picks its animation. Hurt variants come first, then aiming, then carrying,
  /// then key calling.
  /// </summary>
  private void setState(PlayerState state) {
    mPlayerState = state;

    switch (state) {
      case PlayerState.Stopped:
        if (mHurt) {
          setAnimation(AnimationType.Hurt_Stopped);
        } else if (mShooting || (mPointing && (!canCallForKey() || !mCallingKey))) {
          if (!isCarryingObject()) {
            if (!isPlayingAnimation(AnimationType.Stopped_Shooting)) {
              setAnimation(AnimationType.Stopped_Aiming);
            }
          } else {
            setAnimation(AnimationType.Stopped_Key);
          }
        } else if (isCarryingObject()) {
          setAnimation(AnimationType.Stopped_Key);
        } else if (mCallingKey && !mShooting && canCallForKey()) {
          if (!isPlayingAnimation(AnimationType.Call_Key_Start) &&
              !isPlayingAnimation(AnimationType.Call_Key_Loop)) {
            startKeyCall();
          }
        } else {
          setAnimation(AnimationType.Stopped);
        }

        break;
      case PlayerState.Running:
        if (mHurt) {
          setAnimation(AnimationType.Hurt_Running);
        } else if (!isCarryingObject() && (mPointing || mShooting)) {
          // Apply flip factor
          float faceRatio = Mathf.Sign(getTargetDirection(_renderObject.transform.position).x) * getFacingSide();

          if (faceRatio < 0) {
            setAnimation(AnimationType.Running_Shooting_Back);
          } else {
            setAnimation(AnimationType.Running_Shooting);
          }
        } else if (isCarryingObject()) {
          setAnimation(AnimationType.Running_Key);
        } else {
          setAnimation(AnimationType.Running);
        }

        break;
      case PlayerState.Jumping:
        if (mHurt) {
          setAnimation(AnimationType.Hurt_Jumping);
        } else if (isCarryingObject()) {
          setAnimation(AnimationType.Jumping_Key);
        } else {
          setAnimation(AnimationType.Jumping);
        }

        break;
      case PlayerState.DoubleJumping:
        if (isCarryingObject()) {
          setAnimation(AnimationType.Jumping_Key);
        } else {
          setAnimation(AnimationType.DoubleJump);
        }

        break;
      case PlayerState.Rolling:
        setAnimation(AnimationType.Rolling);
        break;
      case PlayerState.RollingSlide:
        setAnimation(AnimationType.Rolling_Stop);
        break;
      case PlayerState.Screaming:
        setAnimation(AnimationType.Screaming);
        break;
      case PlayerState.PickingUp:
        break;
      case PlayerState.GettingAbility:
        setAnimation(AnimationType.Get_Ability);
        break;
      case PlayerState.GettingHealthToken:
        setAnimation(AnimationType.Get_Ability);
        break;
      case PlayerState.Dying:
        setAnimation(AnimationType.Dead_Start);
        break;
      case PlayerState.Dead:
        setAnimation(AnimationType.Dead_End);
        // A main player's death drops an ownership marker at the body when other players exist. It
        // replaces any marker left earlier.
        if (isMainPlayer() && PlayerManager.getInstance().getPlayerList().Count > 1) {
          Vector3 pos = transform.position;
          pos.z -= 0.2f;

          if (mOwnershipObject != null) {
            Destroy(mOwnershipObject.gameObject);
          }

          var go = Instantiate(_ownershipObject,
                               pos,
                               Quaternion.identity) as GameObject;
          mOwnershipObject = go.GetComponent<PlayerOwnership>();
        }

        break;
    }
  }

  private bool isIdleAnimationBlocking() {
    return mIdleShouldBlock && isPlayingAnimation(AnimationType.Idle_Special);
  }

  /// <summary>
  /// Refuses Stopped_Aiming during a blocking idle, and any key animation while PickingUp, so the
  /// pickup or catch is not replaced by a carrying stance.
  /// </summary>
  private bool blockAnimationChange(AnimationType animation) {
    if (animation == AnimationType.Stopped_Aiming && isIdleAnimationBlocking()) {
      return true;
    }

    if (mPlayerState == PlayerState.PickingUp) {
      switch (animation) {
        case AnimationType.Falling_Key:
        case AnimationType.Jumping_Key:
        case AnimationType.Call_Key_Start:
        case AnimationType.Call_Key_Loop:
        case AnimationType.Call_Key_Catch:
        case AnimationType.Pickup_Key:
        case AnimationType.Running_Key:
        case AnimationType.Stopped_Key:
          return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Plays from time 0 when the animation changes and is not blocked. A refresh of the same
  /// animation keeps its current time. The refresh flag stays set if neither applies.
  /// </summary>
  private void setAnimation(AnimationType animation) {
    Spine.Animation setAnimation = mAnimations[(int) animation];
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(AnimationTrack_Normal);
    Spine.Animation currentAnimation = entry == null ? null : entry.Animation;
    bool animationChanged = (currentAnimation == null || currentAnimation != setAnimation) && !blockAnimationChange(animation);
    if (mRefreshAnimation || animationChanged) {
      float animTime = entry != null && mRefreshAnimation && !animationChanged ? entry.time : 0;
      mRefreshAnimation = false;
      SpineUtils.setAnimation(_skeletonAnimation, AnimationTrack_Normal, setAnimation, isLoopedAnimation(animation), animTime);
    }
  }

  /// <summary>
  /// Uses the weapon's recoil animation. When aiming against the facing side it maps to the _Back
  /// variant by offset; for example Recoil_Slow minus Recoil_Fast is 1, which maps to
  /// Recoil_Fast_Back plus 1, Recoil_Slow_Back.
  /// </summary>
  private void playFireAnimation() {
    if (mPlayerState == PlayerState.Stopped && !mHurt) {
      setAnimation(AnimationType.Stopped_Shooting);
    }

    AnimationType animation = mWeapons[mUsedWeaponSlot]._playerAnimation;
    if (mPointing || mShooting) {
      // Apply flip factor
      float faceRatio = Mathf.Sign(getTargetDirection(_renderObject.transform.position).x) * getFacingSide();

      if (faceRatio < 0) {
        int recoilIndex = (int) animation - (int) AnimationType.Recoil_Fast;
        animation = (AnimationType) ((int) AnimationType.Recoil_Fast_Back + recoilIndex);
      }
    }

    setFireAnimation(animation);
  }

  /// <summary>
  /// Scans backwards for the animation on the track. Returns -1 when the track is empty or the
  /// animation is not in mAnimations.
  /// </summary>
  private int getCurrentAnimationIndex(int track) {
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(track);

    if (entry == null) {
      return -1;
    }

    for (int i = mAnimations.Length - 1; i >= 0; --i) {
      if (entry.animation == mAnimations[i]) {
        return i;
      }
    }

    return -1;
  }

  /// <summary>
  /// Swaps between the forward and backward recoil when the aim crosses the facing side. The
  /// current time is kept, so the recoil continues without restarting.
  /// </summary>
  private void updateFireAnimation() {
    AnimationType current = (AnimationType)getCurrentAnimationIndex(AnimationTrack_Firing);
    bool movesBackwards = current == AnimationType.Recoil_Fast_Back || current == AnimationType.Recoil_Slow_Back;
    float faceRatio = Mathf.Sign(getTargetDirection(_renderObject.transform.position).x) * getFacingSide();

    // Check if we need to swap animations
    if ((movesBackwards && faceRatio > 0) || (!movesBackwards && faceRatio < 0)) {
      AnimationType next = current;
      switch (current) {
        case AnimationType.Recoil_Fast:
          next = AnimationType.Recoil_Fast_Back;
          break;
        case AnimationType.Recoil_Slow:
          next = AnimationType.Recoil_Slow_Back;
          break;
        case AnimationType.Recoil_Fast_Back:
          next = AnimationType.Recoil_Fast;
          break;
        case AnimationType.Recoil_Slow_Back:
          next = AnimationType.Recoil_Slow;
          break;
      }

      float animTime = _skeletonAnimation.state.GetCurrent(AnimationTrack_Firing).time;
      SpineUtils.setAnimation(_skeletonAnimation, AnimationTrack_Firing, mAnimations[(int) next], false, animTime);
    }
  }

  /// <summary>
  /// Recoil plays once from the start. A recoil already running on the firing track is left alone.
  /// </summary>
  private void setFireAnimation(AnimationType animation) {
    Spine.Animation setAnimation = mAnimations[(int) animation];
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(AnimationTrack_Firing);
    Spine.Animation currentAnimation = entry == null ? null : entry.Animation;
    if (currentAnimation == null || currentAnimation != setAnimation) {
      SpineUtils.setAnimation(_skeletonAnimation, AnimationTrack_Firing, setAnimation, false, 0, false);
    }
  }

  /// <summary>
  /// Only a looping entry on the firing track is cleared. A one-shot recoil is left to finish.
  /// Track 0 is then refreshed.
  /// </summary>
  private void clearFireAnimation() {
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(AnimationTrack_Firing);
    if (entry != null && entry.Loop) {
      _skeletonAnimation.state.ClearTrack(AnimationTrack_Firing);
      mRefreshAnimation = true;
    }
  }

  /// <summary>
  /// True while the firing entry's time has not passed its end time.
  /// </summary>
  private bool isPlayingFireAnimation() {
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(AnimationTrack_Firing);
    return entry != null && entry.time <= entry.endTime;
  }

  /// <summary>
  /// The listed animations play once; everything else loops.
  /// </summary>
  private bool isLoopedAnimation(AnimationType animation) {
    switch (animation) {
      case AnimationType.Jumping:
      case AnimationType.Falling:
      case AnimationType.Screaming:
      case AnimationType.Hurt_Jumping:
      case AnimationType.Hurt_Falling:
      case AnimationType.Dead_Start:
      case AnimationType.Dead_End:
      case AnimationType.Respawn:
      case AnimationType.Revive:
      case AnimationType.Enter_Run:
      case AnimationType.Stopped_Shooting:
      case AnimationType.Exit_Ship:
      case AnimationType.Falling_Key:
      case AnimationType.Jumping_Key:
      case AnimationType.Call_Key_Start:
      case AnimationType.Call_Key_Catch:
      case AnimationType.Pickup_Key:
      case AnimationType.Enter_Run_Key:
      case AnimationType.Get_Ability:
      case AnimationType.Idle_Special:
      case AnimationType.Destroy_Object:
        return false;
    }

    return true;
  }

  /// <summary>
  /// Sets ground and wall flags from contacts between the main collider and ground-layer objects.
  /// While moving up at 80% or more of the lower jump velocity, contacts are not read as ground.
  /// With jump 10 and double jump 8, that limit is 6.4, so the first step of a jump does not count
  /// as grounded.
  /// </summary>
  private void OnCollisionStay2D(Collision2D collision) {
    if (collision.gameObject.layer != Utils.GroundLayer) {
      return;
    }

    if (!_mainCollider.IsTouching(collision.collider)) {
      return;
    }

    float jumpVel = Mathf.Min(DoubleJumpVelocity, JumpVelocity);
    if (!Utils.approximately(mModifiersAttributes.speedMultiplier, 1)) {
      float height = ProjectileUtils.getMaxHeightForJump(jumpVel, Physics2D.gravity.y*mGravityScale);
      jumpVel = ProjectileUtils.getVelocityNeeded(height,
                                                  Physics2D.gravity.y * mModifiersAttributes.speedMultiplier*mGravityScale);
    }

    bool farEnoughVel = mRigidBody.velocity.y >= jumpVel * 0.8f;
    bool hasWalls = mTouchingRightWall || mTouchingLeftWall;
    float prec = 0.001f;

    foreach (ContactPoint2D contact in collision.contacts) {
      Vector2 normal = contact.normal.normalized;
      // A normal pointing up marks ground, pointing left marks a wall on the right, and pointing
      // right marks a wall on the left.
      if (normal.y > prec && !farEnoughVel) {
        mTouchingGround = true;
      }

      if (normal.x < -prec) {
        mTouchingRightWall = true;
      }

      if (normal.x > prec) {
        mTouchingLeftWall = true;
      }
    }

    // When a wall contact appears in the air with no earlier wall contact this step, the area
    // under _groundCollider is checked for ground.
    if (!hasWalls &&
        (mTouchingLeftWall || mTouchingRightWall) &&
        !mTouchingGround) { // Only in air
      Vector2 hSize = _groundCollider.size*0.5f;
      Vector2 from = transform.TransformPoint(_groundCollider.offset - hSize);
      Vector2 to = transform.TransformPoint(_groundCollider.offset + hSize);

      Collider2D col = Physics2D.OverlapArea(from, to, 1 << Utils.GroundLayer);
      if (col != null) {
        mTouchingGround = true;
      }
    }
  }

  /// <summary>
  /// Checks track 0 only; recoil on the firing track never matches.
  /// </summary>
  private bool isPlayingAnimation(AnimationType animation) {
    TrackEntry entry = _skeletonAnimation.state.GetCurrent(AnimationTrack_Normal);
    if (entry == null) {
      return false;
    }

    var ani = mAnimations[(int) animation];
    return entry.Animation == ani;
  }

  private Vector2 getColliderCenter() {
    return _mainCollider.offset;
  }

  public Vector2 getPlayerSize() {
    return _mainCollider.size;
  }

  /// <summary>
  /// 40% of the collider height above the center.
  /// </summary>
  public Vector3 getHeadPos() {
    Vector3 pos = getCenterPos();
    pos.y += getPlayerSize().y*0.4f;
    return pos;
  }

  public Vector3 getCenterPos() {
    return transform.TransformPoint(getColliderCenter());
  }

  /// <summary>
  /// Skipped while dead or invulnerable, which includes rolling and the time after a hit or scream.
  /// </summary>
  public void dealDamage(int damage, Vector3 agressorPosition) {
    if (isDead() || isInvulnerable()) {
      return;
    }

    forceDealDamage(damage, agressorPosition);
  }

  /// <summary>
  /// Applies damage with no invulnerability check. It hurts the player, drops items and either
  /// kills the player or plays shake, vibration and hit sound scaled by damage. It then flashes,
  /// grants invulnerability and spawns particles for the damage level.
  /// </summary>
  private void forceDealDamage(int damage, Vector3 agressorPosition) {
    detachMovingPlatforms();
    // Damage is scaled and floored. For example, 15 at a 0.5 multiplier becomes 7.
    damage = Mathf.FloorToInt(damage*mModifiersAttributes.damageTakenMultiplier);
    mLife -= damage;
    mHurt = true;
    mHurtTimeLeft = HurtTime;
    iTween.Stop(gameObject);

    var cameraFollow = GameController.getInstance()._gameCameraFollow;

    dropItems();

    if (mLife <= 0) {
      die();
      cameraFollow.addCameraShake(DeathCameraShakeDuration,
                                  DeathCameraShakeAmount);
      VibrationManager.getInstance().addVibration(mPlayerIndex,
                                                  VibrationManager.VibrationType.PlayerHurt,
                                                  DeathVibrationAmount,
                                                  DeathCameraShakeDuration);
    } else {
      int hitSoundNum = Random.Range(0, mPlayerDetails.hitSound.Length);
      AudioManager.playOneShot(mPlayerDetails.hitSound[hitSoundNum]);

      // Damage is normalised between the first and last thresholds. For example, with thresholds
      // 10, 20, 40 and damage 25, prog is 0.5. The result is not clamped, so damage outside that
      // range scales shake and vibration past the configured limits.
      float prog = (float)(damage - _hurtLevelMinDamage[0]) / (_hurtLevelMinDamage[_hurtLevelMinDamage.Length - 1] - _hurtLevelMinDamage[0]);
      float vibr = prog * (HurtMaxVibration - HurtMinVibration) + HurtMinVibration;
      prog = prog * (HurtLevelMaxShake - HurtLevelMinShake) + HurtLevelMinShake;

      cameraFollow.addCameraShake(HurtCameraShakeDuration, Vector2.one * prog);
      VibrationManager.getInstance().addVibration(mPlayerIndex,
                                                  VibrationManager.VibrationType.PlayerHurt,
                                                  vibr,
                                                  HurtCameraShakeDuration);

      // Kickback away from the attacker is applied only in the Spawning state.
      if (mPlayerState == PlayerState.Spawning) {
        mRigidBody.velocity = Vector2.zero;
        mRigidBody.drag = 0;
        mRigidBody.AddForce(new Vector2(Mathf.Sign(getCenterPos().x - agressorPosition.x), 0.4f)*DamageKickbackForce);
      }
    }

    // iTween calls updateOverrideRatio and onFlashFadeIn by name, so renaming them breaks the hit
    // flash. The ratio rises over 0.1 s, then onFlashFadeIn fades it back.
    iTween.ValueTo(gameObject, iTween.Hash("time", 0.1f,
                                           "from", 0.0f,
                                           "to", 1.0f,
                                           "onupdate", "updateOverrideRatio",
                                           "oncomplete", "onFlashFadeIn"));

    mInvulnerableTimeLeft = InvulnerableTimeAfterHit;

    // Finds the threshold band. With thresholds 10, 20, 40: damage 25 is level 1, 45 is level 2,
    // and 5 matches no level.
    int finalLevel = -1;
    for (int i = 0; i < _hurtLevelMinDamage.Length - 1; ++i) {
      if (damage >= _hurtLevelMinDamage[i] && damage < _hurtLevelMinDamage[i + 1]) {
        finalLevel = i;
        break;
      }
    }

    if (finalLevel == -1 && damage >= _hurtLevelMinDamage[_hurtLevelMinDamage.Length - 1]) {
      finalLevel = _hurtLevelMinDamage.Length - 1;
    }

    if (finalLevel >= 0) {
      var go = Instantiate(_hurtLevelParticles[finalLevel]) as GameObject;
      Vector3 pos = getCenterPos();
      pos.z = _renderObject.transform.position.z - 0.5f;
      go.transform.position = pos;

      // Test if we should flip the particles
      if (Mathf.Sign(getCenterPos().x - agressorPosition.x) > 0) {
        go.transform.Rotate(new Vector3(0, 0, 180), Space.World);
      }
    }
  }

  /// <summary>
  /// Moves both colliders to the dead-body layer and resets revive energy. updateDying switches to
  /// Dead once Dead_Start ends on the ground.
  /// </summary>
  private void die() {
    setState(PlayerState.Dying);
    int deadBodyLayer = LayerMask.NameToLayer("Dead Body");
    gameObject.layer = deadBodyLayer;
    _hitCollider.gameObject.layer = deadBodyLayer;
    mReviveEnergy = 0;
    mTimeToLoseRevive = 0;
    _reviveBar.setValue(mReviveEnergy, true);
    _rollParticles.enableEmission = false;
    _slideParticles.enableEmission = false;
    AudioManager.playOneShot(mPlayerDetails.deathSound);
    LogManager.getInstance().onPlayerDied();
  }

  /// <summary>
  /// Clones the skeleton object without its children and plays one animation on it once. It leaves
  /// a corpse that outlives the player.
  /// </summary>
  private GameObject spawnRenderClone(AnimationType animation) {
    var go =
      Instantiate(_skeletonAnimation.gameObject,
                  _skeletonAnimation.transform.position,
                  _skeletonAnimation.transform.rotation) as GameObject;
    for (int i = go.transform.childCount - 1; i >= 0; --i) {
      Destroy(go.transform.GetChild(i).gameObject);
    }

    SkeletonAnimation sa = go.GetComponent<SkeletonAnimation>();
    sa.skeleton.SetSkin(mPlayerDetails.skin);
    sa.state.SetAnimation(0, mAnimations[(int) animation], false);

    var comp = go.AddComponent<AnimationController>();
    comp._animations = new SkeletonAnimation[] { sa };

    return go;
  }

  /// <summary>
  /// Spikes remove the player at once: a corpse clone and particles replace the body, so there is
  /// no revive. The state is set to Dead before the deferred Destroy, so isDead holds for the rest
  /// of the frame.
  /// </summary>
  private void dieInstantly() {
    dropItems();
    stopKeyCallParticles();

    AudioManager.playOneShot(mPlayerDetails.deathSound);
    var cameraFollow = GameController.getInstance()._gameCameraFollow;
    cameraFollow.addCameraShake(DeathCameraShakeDuration,
                                DeathCameraShakeAmount);
    VibrationManager.getInstance().addVibration(mPlayerIndex,
                                                VibrationManager.VibrationType.PlayerHurt,
                                                DeathVibrationAmount,
                                                DeathCameraShakeDuration);

    Vector3 pos = transform.position;
    spawnRenderClone(AnimationType.Dead_Full);
    pos.z -= 0.2f;
    Instantiate(_killedBySpikesParticles, pos, Quaternion.identity);

    if (isMainPlayer() && PlayerManager.getInstance().getPlayerList().Count > 1) {
      if (mOwnershipObject != null) {
        Destroy(mOwnershipObject.gameObject);
      }

      var go = Instantiate(_ownershipObject,
                           pos,
                           Quaternion.identity) as GameObject;
      mOwnershipObject = go.GetComponent<PlayerOwnership>();
    }

    mPlayerState = PlayerState.Dead;
    LogManager.getInstance().onPlayerDied();
    Destroy(gameObject);
  }

  /// <summary>
  /// Restores full life and returns to Spawning with the Revive animation. The hit collider is on
  /// the invulnerable layer, and onAnimationComplete moves the player to Stopped when Revive ends.
  /// </summary>
  private void resurrect() {
    mPlayerState = PlayerState.Spawning;
    setAnimation(AnimationType.Revive);
    mLife = mTotalLife;
    mHurt = false;
    mBlocked = false;
    mInvulnerableTimeLeft = 0;
    gameObject.layer = LayerMask.NameToLayer("Player");
    _hitCollider.gameObject.layer = LayerMask.NameToLayer("Player Invulnerable");

    if (mRevivingParticles != null) {
      mRevivingParticles.enableEmission(false);
      mRevivingParticles = null;
    }

    Vector3 pos = transform.position;
    pos.z = _renderObject.transform.position.z - 0.5f;
    Instantiate(_revivedParticles,
                pos,
                _revivedParticles.transform.rotation);

    LogManager.getInstance().onPlayerRevived();
  }

  /// <summary>
  /// True once dead and the Dead_End animation is no longer on track 0.
  /// </summary>
  public bool isFinished() {
    return mPlayerState == PlayerState.Dead && !isPlayingAnimation(AnimationType.Dead_End);
  }

  public bool isDead() {
    switch (mPlayerState) {
      case PlayerState.Dying:
      case PlayerState.Dead:
        return true;
      default:
        return false;
    }
  }

  /// <summary>
  /// Dying releases drag until Dead_Start ends on the ground. A dead player gains energy while
  /// revived recently and decays otherwise. For example, gain 0.25 and loss 2 give 0.5 after 2 s of
  /// reviving, drained in 0.25 s.
  /// </summary>
  private void updateDying() {
    switch (mPlayerState) {
      case PlayerState.Dying:
        if (!isPlayingAnimation(AnimationType.Dead_Start) && mTouchingGround) {
          setState(PlayerState.Dead);
        }
        mRigidBody.drag = 0;
        break;
      case PlayerState.Dead:
        mRigidBody.drag = StopDrag;
        mTimeToLoseRevive -= Time.deltaTime;
        if (mTimeToLoseRevive > 0) {
          mReviveEnergy = Mathf.Min(1, mReviveEnergy + ReviveEnergyGain*Time.deltaTime);
        } else {
          mReviveEnergy = Mathf.Max(0, mReviveEnergy - ReviveEnergyLose*Time.deltaTime);
          if (mRevivingParticles != null) {
            mRevivingParticles.enableEmission(false);
          }
        }

        _reviveBar.setValue(mReviveEnergy, true);
        if (mReviveEnergy >= 1) {
          resurrect();
        }
        break;
      default:
        return;
    }
  }

  /// <summary>
  /// Driven by iTween through its name; it applies the flash ratio to both the skeleton and the
  /// separate grab arm.
  /// </summary>
  private void updateOverrideRatio(float value) {
    _skeletonAnimation.setOverrideRatio(value);
    mLeftGrabArmRenderer.material.SetFloat("_OverrideRatio", value);
  }

  private void onFlashFadeIn() {
    iTween.ValueTo(gameObject, iTween.Hash("delay", 0.1f,
                                           "time", 0.1f,
                                           "from", 1.0f,
                                           "to", 0.0f,
                                           "onupdate", "updateOverrideRatio"));
  }

  /// <summary>
  /// The attacker position prefers an enemy's center, then the owner's position, then the bullet
  /// position. PlayerManager is told about the hit even when dealDamage ignored it.
  /// </summary>
  public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
    Vector3 attackerPos = bulletPosition;
    if (bulletOwner != null) {
      Enemy enemy = bulletOwner.GetComponent<Enemy>();
      if (enemy != null) {
        attackerPos = enemy.getCenter();
      } else {
        attackerPos = bulletOwner.transform.position;
      }
    }

    dealDamage(damage, attackerPos);

    PlayerManager.getInstance().onPlayerHit(this, bulletOwner, bulletPosition, damage, collider);
  }

  public override void onBulletHit(Bullet bullet, Collider2D collider) {
    onBulletHit(bullet.Owner, bullet.transform.position, bullet.Damage, collider);
  }

  public override void onScreamReached(PlayerController sender) {
  }

  public override void onPlayerCallReached(PlayerController sender, bool shake) {
  }

  /// <summary>
  /// Life is capped at the total. The recover sound plays only if life actually rose.
  /// </summary>
  public override void onHealthGiven(int amount) {
    int oldHealth = mLife;
    mLife = Mathf.Min(mLife + amount, mTotalLife);
    if (mLife > oldHealth) {
      EffectsPrefabsManager.getInstance().playHealthRecoverSound();
    }
  }

  public override void onHealthTaken(int amount) {
    dealDamage(amount, Vector3.zero);
  }

  /// <summary>
  /// A normal kill deals int.MaxValue through forceDealDamage, which skips the invulnerability
  /// check. Spikes remove the player instantly; other reasons do nothing.
  /// </summary>
  public override void kill(KillReason reason) {
    if (isDead()) {
      return;
    }

    switch (reason) {
      case KillReason.Normal:
        forceDealDamage(int.MaxValue, Vector3.zero);
        break;
      case KillReason.Spikes:
        dieInstantly();
        break;
      default:
        break;
    }
  }

  public void setTotalLife(int life) {
    mTotalLife = life;
  }

  public int getTotalLife() {
    return mTotalLife;
  }

  public void setLife(int life) {
    mLife = life;
  }

  public int getLife() {
    return mLife;
  }

  public float getScreamEnergy() {
    return mScreamEnergy;
  }

  public override bool shouldDestroy() {
    return false;
  }

  public override bool canAttachModifier() {
    return true;
  }

  /// <summary>
  /// Each attached modifier's removal is watched. Only the latest modifier's particles are tracked,
  /// so an earlier one's are replaced.
  /// </summary>
  public override void onModifierAttached(Modifier modifier) {
    modifier.OnModifierRemoved += onModifierRemoved;

    if (modifier._particlesPlayerPrefab != null) {
      var go = Instantiate(modifier._particlesPlayerPrefab,
                           transform.position,
                           transform.rotation) as GameObject;
      go.transform.parent = transform;
      mModifierParticles = go.GetComponent<ParticlesController>();
    }
  }

  /// <summary>
  /// Clears the tracked particles over 0.3 s.
  /// </summary>
  private void onModifierRemoved(Modifier modifier) {
    if (mModifierParticles == null) {
      return;
    }

    mModifierParticles.clearParticles(0.3f);
    mModifierParticles = null;
  }

  public float getOutOfBoundsTime() {
    return mOutOfBoundsTime;
  }

  /// <summary>
  /// Refused while firing, dead or when the object cannot be caught. Otherwise the object is
  /// reparented to the skeleton while keeping its world position.
  /// </summary>
  public void catchCarriable(Carriable carriable) {
    if (mShooting || isDead() || !carriable.canBeCatched()) {
      return;
    }

    dropItems();

    mCarriedObject = carriable;

    var pos = mCarriedObject.transform.position;
    mCarriedObject.transform.parent = _skeletonAnimation.transform;
    mCarriedObject.transform.position = pos;
    mCarriedObject.onCaught(this);
  }

  /// <summary>
  /// Skips the checks of catchCarriable. It moves the object to the body center and grabs it at
  /// once.
  /// </summary>
  public void forceCatchKey(Carriable carriable) {
    dropItems();

    mCarriedObject = carriable;
    mCarriedObject.onCaught(this);
    Vector3 pos = getCenterPos();
    pos.z = mCarriedObject.transform.position.z;

    mCarriedObject.transform.parent = _skeletonAnimation.transform;
    mCarriedObject.transform.position = pos;
    mShouldGrabObject = true;
    updateCarriablePosition();
  }

  /// <summary>
  /// Leaves PickingUp before dropping so the pickup pose does not stay.
  /// </summary>
  private void dropItems() {
    if (mCarriedObject == null) {
      return;
    }

    if (mPlayerState == PlayerState.PickingUp) {
      setState(PlayerState.Stopped);
      updateStance();
    }

    mCarriedObject.drop();
    mCarriedObject = null;
  }

  public bool isCarryingObject() {
    return mCarriedObject != null;
  }

  /// <summary>
  /// False when no key is carried; otherwise compares the key's door id with doorId.
  /// </summary>
  public bool hasKey(string doorId) {
    string id = getKeyId();
    return id != null && id.CompareTo(doorId) == 0;
  }

  public string getKeyId() {
    if (isCarryingObject() && mCarriedObject.getCarriableType() == Carriable.CarriableType.Key) {
      return mCarriedObject.getDoorId();
    }

    return null;
  }

  /// <summary>
  /// Hands the carried object to the door as an OrbKey (null if it is another type) and forgets it
  /// without dropping it.
  /// </summary>
  public void unlock(Door door) {
    OrbKey key = mCarriedObject as OrbKey;
    door.unlock(key);
    mCarriedObject = null;
  }

  /// <summary>
  /// Resets carrying, platforms, input, aim and velocity, then restarts the Respawn sequence. Both
  /// the transform and the rigidbody positions are set so physics starts from the new spot.
  /// </summary>
  public void teleportTo(Vector2 position) {
    dropItems();
    detachMovingPlatforms();
    clearInput();
    clearFireAnimation();
    mPointing = false;
    mRigidBody.velocity = Vector2.zero;
    mRigidBody.angularVelocity = 0;
    _rollParticles.enableEmission = false;
    _slideParticles.enableEmission = false;
    setState(PlayerState.Spawning);
    mEnterAnimationUnlocked = false;
    setAnimation(AnimationType.Respawn);
    Vector3 pos = position;
    pos.z = transform.position.z;
    transform.position = pos;
    mRigidBody.position = position;
    pos = _renderObject.transform.position;
    pos.z -= 0.5f;
    Instantiate(_respawnParticles, pos, Quaternion.identity);
    AudioManager.playOneShot(mPlayerDetails.teleportSound);
  }

  /// <summary>
  /// True only on the frame the button is pressed, and only when stopped, running or screaming.
  /// </summary>
  public bool isInteracting() {
    bool buttonDown = mInputManager.getButtonDown(mPlayerIndex, ButtonType.Interact);
    if (!buttonDown) {
      return false;
    }

    switch (mPlayerState) {
      case PlayerState.Stopped:
      case PlayerState.Running:
      case PlayerState.Screaming:
        return true;
    }

    return false;
  }

  /// <summary>
  /// Maximum drag freezes the player until the "receive_power_fall" event. The "receive_power"
  /// event's flash then ends the ability state through onAbilityFlashEnded.
  /// </summary>
  public void onCaughtRollAbility() {
    mRigidBody.drag = float.MaxValue;
    PlayerManager.getInstance().unlockAbility(PlayerManager.AbilityType.Roll);
    setState(PlayerState.GettingAbility);

    var go = Instantiate(_abilityGotParticles) as GameObject;
    Vector3 pos = getCenterPos();
    pos.z -= 0.5f;
    go.transform.position = pos;

    AudioManager.playOneShot(mPlayerDetails.powerUpRoll);
  }

  public void onCaughtKeyCallAbility() {
    mRigidBody.drag = float.MaxValue;
    PlayerManager.getInstance().unlockAbility(PlayerManager.AbilityType.CallKey);
    setState(PlayerState.GettingAbility);

    var go = Instantiate(_abilityGotParticles) as GameObject;
    Vector3 pos = getCenterPos();
    pos.z -= 0.5f;
    go.transform.position = pos;

    AudioManager.playOneShot(mPlayerDetails.powerUpRoll);
  }

  private void onAbilityFlashEnded() {
    setState(PlayerState.Stopped);
    updateInput();
    updateStance();

    if (OnAbilityGetAnimationEnd != null) {
      OnAbilityGetAnimationEnd(this);
    }
  }

  /// <summary>
  /// Freezes the player like an ability pickup, but the flash callback only raises
  /// OnHealthTokenGetAnimationEnd and leaves the state unchanged.
  /// </summary>
  public void onCaughtHealthToken(IngameHealthToken token) {
    mRigidBody.drag = float.MaxValue;
    setState(PlayerState.GettingHealthToken);
  }

  private void onHealthTokenAnimationEnded() {
    if (OnHealthTokenGetAnimationEnd != null) {
      OnHealthTokenGetAnimationEnd(this);
    }
  }
}
