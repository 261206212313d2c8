/*
 * Runs a multi-phase boss on a Spine skeleton. It sleeps until wakeup() is called, and an intro
 * follows that is chained through CinematicBars and BossText callbacks. In the Normal state it
 * alternately spawns objects from bone-mounted spawners and fires bullet chains at the nearest
 * living player. Bubbles created on skeleton bones must all die before the boss enrages, and the
 * enraged phase reuses the same spawn and fire loops with EnragedParameters. WakingUp→Normal and
 * Enraging→Enraged happen when a track-0 animation completes, while firing and the death sequence
 * are driven by Spine events. After death a DNA object flies out, and onDNACaught saves the defeat
 * so a later Start goes straight to the dead pose.
 */
using UnityEngine;
using Selbevio.Core;
using System.Collections.Generic;
using Spine;

public class BossMotherRoll : BossMotherRollBase
{
    /// <summary>
    /// Enum order matters: Start turns these names into lower-case animation names, and each
    /// value's integer is the index passed to setAnimation and used in mAnimations.
    /// </summary>
    private enum AnimationType
    {
        Death,
        Idle,
        Get_Angry,
        Idle_Rage,
        Idle_After_Death,
        Shoot_Eye_Normal,
        Shoot_Eye_Rage,
        Sleep,
        Wake_Up,
    }

    /// <summary>
    /// The usual path is Sleep, then NameAppearing (wakeup), WakingUp (intro bars gone), Normal
    /// (Wake_Up finished), Enraging (last bubble died) and Enraged (Get_Angry finished).
    /// </summary>
    private enum BossState
    {
        Sleep,
        NameAppearing,
        WakingUp,
        Normal,
        Enraging,
        Enraged,
    }

    /// <summary>
    /// DelayBeforeFire counts down to the shoot animation. Firing waits for the shoot_normal event,
    /// fires a chain, then returns to the delay.
    /// </summary>
    private enum AttackState
    {
        DelayBeforeFire,
        Firing,
    }

    /// <summary>
    /// Pairs each bubble enemy with the skeleton bone it follows; updateBubblePositions moves it
    /// there on every skeleton update.
    /// </summary>
    private struct Bubble
    {
        public BossMotherRollBubble bubble;
        public Bone bone;
    }

    /// <summary>
    /// Same pairing for spawners: updateSpawnersPositions places them, and updateSpawn uses them
    /// round-robin.
    /// </summary>
    private struct Spawner
    {
        public Bone bone;
        public BossMotherRollSpawner spawner;
    }

    /// <summary>
    /// One tuning set per phase, with each min/max pair fed to Random.Range. For float pairs both
    /// ends can be picked. For the int counts the max is excluded in resetParameters and
    /// updateFiring, but included in updateSpawn's refill (max + 1).
    /// </summary>
    [System.Serializable]
    public struct Parameters
    {
        public float bulletVelocity;

        public int minSpawnCountPerSide;
        public int maxSpawnCountPerSide;
        public float minTimeBetweenSpawns;
        public float maxTimeBetweenSpawns;
        public float minTimeBetweenSpawnSide;
        public float maxTimeBetweenSpawnSide;

        public float minTimeBetweenShots;
        public float maxTimeBetweenShots;
        public int minShotChainCount;
        public int maxShotChainCount;
        public float minTimeBetweenChains;
        public float maxTimeBetweenChains;

        /// <summary>
        /// Not set in the inspector: Start writes each phase's shoot animation here.
        /// </summary>
        [HideInInspector]
        public int shootAnimationIndex;
    }

    public AudioClip _bossMusic;
    public AudioClip _afterBossMusic;
    public string _afterBossMusicList;
    public AudioClip[] _hitSound;
    public AudioClip _fireSound;
    public AudioClip _angrySound;
    public AudioClip _ambientLoopSound;
    public AudioClip _bloodSpray;

    public GameObject _healthBarPrefab;

    /// <summary>
    /// Share of the health bar covered by the bubbles; e.g. 0.6 means the bubble phase drains the
    /// bar from 1 to 0.4 and the boss's own life drains the last 0.4.
    /// </summary>
    public float BubblesHealthPercentage;
    public GameObject _bubblePrefab;
    public string[] _bubbleBoneNames;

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

    public Parameters NormalParameters;
    public Parameters EnragedParameters;

    public float CameraDirectMoveSpeed;

    public int MinSpawnCoinValue = 2;
    public int MaxSpawnCoinValue = 10;
    public float SpawnCoinsPerSecond = 10f;

    public ScriptTrigger _bossFinishedTrigger;

    public float _ambientVolumeSpeed = 1f;

    public float RageFlashFadeInTime = 0.25f;
    public float RageFlashShowTime = 0.1f;
    public float RageFlashFadeOutTime = 0.25f;

    public GameObject[] _objectsToDisableAfterDeath;

    public string _nextObjectiveId;
    public string _nextObjectiveMap;

    BossState mBossState;
    AttackState mAttackState;

    List<Bubble> mBubbles;

    /// <summary>
    /// Spawn cycle state: time to the next spawn, spawns left on the current spawner, and which
    /// spawner is active.
    /// </summary>
    float mSpawnTimeLeft;
    int mSpawnCountLeft;
    int mCurrSpawnIndex;
    Spawner[] mSpawners;

    /// <summary>
    /// Set by the shoot_normal Spine event; after each shoot animation starts, firing waits for it.
    /// </summary>
    bool mCanFire;
    float mShotTimeLeft;
    int mShotCount;
    Bone mEyeBone;

    BossMotherRollEye mEye;

    CinematicBars mCinematicBars;

    /// <summary>
    /// Aim point captured at the shoot_normal event, so every bullet of the chain goes toward this
    /// same point even if the player moves.
    /// </summary>
    Vector3 mTarget;
    bool mHasTarget;

    /// <summary>
    /// The ambient loop fades in at _ambientVolumeSpeed; mVolume is the fade level before the
    /// master SFX volume is applied.
    /// </summary>
    AudioSource mAmbientLoopSource;
    float mVolume;

    /// <summary>
    /// Stays null when the boss was already defeated on load, which turns off all health bar
    /// updates.
    /// </summary>
    GameObject mHealthBarObj;
    ProgressBar mHealthBar;

    private bool wasDefeated()
    {
        // Reads the flag written by onDefeated; any nonzero value means the fight is over.
        return SaveManager.getInstance().getInt("boss_mother_roll_defeated", 0) != 0;
    }

    private void onDefeated()
    {
        // Saves progress in this order: the objective, the map's objective cells, then the defeat
        // flag, with each store saved right after its changes, and finally the post-boss music
        // list.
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

    protected override void Start()
    {
        // The names are set before base.Start() runs; lower-casing turns Get_Angry into get_angry,
        // and so on.
        _animationNames = System.Enum.GetNames(typeof(AnimationType));
        for (int i = _animationNames.Length - 1; i >= 0; i--)
        {
            _animationNames[i] = _animationNames[i].ToLower();
        }

        base.Start();

        // onEvent receives Spine events such as shoot_normal and eye_explode.
        mSkeletonAnimation.state.Event += onEvent;

        // The ambient loop starts playing at volume 0 and is faded in by updateLiving.
        mAmbientLoopSource = AudioManager.createLoopedSource(_ambientLoopSound);
        mAmbientLoopSource.volume = 0f;
        mVolume = 0f;
        mAmbientLoopSource.Play();

        // Keeps the ambient volume in step with the master SFX setting; OnDestroy unsubscribes it.
        tk2dUIAudioManager.Instance.onMasterSFXVolumeChanged += onVolumeChanged;

        // The angry eye stays hidden until the enrage animation finishes.
        _angryEyeObject.SetActive(false);
        mEye = _angryEyeObject.GetComponent<BossMotherRollEye>();

        _dnaObject.SetActive(false);
        // The DNA object gets a back-reference to this boss and stays hidden until eye_explode
        // releases it.
        _dnaObject.GetComponent<BossMotherRollDna>()._boss = this;

        mBubbles = new List<Bubble>();
        foreach (string boneName in _bubbleBoneNames)
        {
            // One bubble per bone name; onBubbleDie removes it from mBubbles when it is killed.
            GameObject bubble = (GameObject)Object.Instantiate(_bubblePrefab);

            Bubble b = new Bubble();
            b.bone = mSkeletonAnimation.skeleton.FindBone(boneName);
            b.bubble = bubble.GetComponent<BossMotherRollBubble>();
            b.bubble.onKilled += onBubbleDie;

            mBubbles.Add(b);
        }

        mBossState = BossState.Sleep;
        mAttackState = AttackState.DelayBeforeFire;

        int nbSpawners = _spawnBoneNames.Length;
        mSpawners = new Spawner[nbSpawners];
        for (int i = 0; i < nbSpawners; i++)
        {
            mSpawners[i].bone = mSkeletonAnimation.skeleton.FindBone(_spawnBoneNames[i]);

            GameObject spawnerObj = (GameObject)Object.Instantiate(_spawnerPrefab);
            mSpawners[i].spawner = spawnerObj.GetComponent<BossMotherRollSpawner>();
        }
        // Spawning begins on a random spawner and then cycles through them in order.
        mCurrSpawnIndex = UnityEngine.Random.Range(0, nbSpawners);

        // Arms the first spawn and shot delays with the normal-phase values.
        resetParameters(ref NormalParameters);
        
        mEyeBone = mSkeletonAnimation.skeleton.FindBone(_eyeBoneName);
        mCanFire = false;

        NormalParameters.shootAnimationIndex = (int)AnimationType.Shoot_Eye_Normal;
        EnragedParameters.shootAnimationIndex = (int)AnimationType.Shoot_Eye_Rage;
        
        // Idle is layered on track 1, while Sleep is set through setAnimation.
        playIdleAnimation((int)AnimationType.Idle);
        setAnimation((int)AnimationType.Sleep);

        // Places bubbles and spawners on their bones at once instead of waiting for the first
        // skeleton update.
        updateBubblePositions();
        updateSpawnersPositions();

        // Already beaten on an earlier visit: everything is shown dead, no health bar is created,
        // and mLifeState is set to Dead directly.
        if (wasDefeated())
        {
            foreach (Bubble b in mBubbles)
            {
                b.bubble.setDead();
            }
            foreach (Spawner s in mSpawners)
            {
                s.spawner.setDead();
            }

            setAnimation((int)AnimationType.Idle_After_Death);
            mLifeState = LifeState.Dead;

            foreach (GameObject obj in _objectsToDisableAfterDeath)
            {
                obj.SetActive(false);
            }
        }
        else
        {
            // Built now but hidden until the intro bars have appeared.
            createHealthBar();
            mHealthBarObj.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        // Removes the intro or death bars if this boss still holds them. It then detaches the
        // volume handler when the UI audio manager still exists and frees the ambient source.
        if (mCinematicBars != null)
        {
            Destroy(mCinematicBars.gameObject);
        }

        tk2dUIAudioManager uiManager = tk2dUIAudioManager.TryGetInstance();
        if (uiManager != null)
        {
            uiManager.onMasterSFXVolumeChanged -= onVolumeChanged;
        }
        AudioManager.destroyLoopedSource(mAmbientLoopSource);

        base.OnDestroy();
    }

    void onVolumeChanged(float oldVolume, float volume)
    {
        // Reapplies the current fade level against the new master volume; e.g. fade 0.5 and master
        // 0.8 give 0.4.
        mAmbientLoopSource.volume = mVolume * volume;
    }

    void resetParameters(ref Parameters parameters)
    {
        // Starts a fresh spawn and shot cycle with the given phase's values and forces the attack
        // back to its delay. It is called at Start and when enraging ends.
        mSpawnTimeLeft = Random.Range(parameters.minTimeBetweenSpawnSide, parameters.maxTimeBetweenSpawnSide);
        mSpawnCountLeft = Random.Range(parameters.minSpawnCountPerSide, parameters.maxSpawnCountPerSide);

        mShotCount = Random.Range(parameters.minShotChainCount, parameters.maxShotChainCount);
        mShotTimeLeft = Random.Range(parameters.minTimeBetweenChains, parameters.maxTimeBetweenChains);
        mAttackState = AttackState.DelayBeforeFire;
    }

    void createHealthBar()
    {
        // Builds a holder under the UI camera, anchored to the top center of the screen, then puts
        // the bar prefab in it at full value.
        tk2dCamera camera = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();

        GameObject go = new GameObject();
        go.transform.parent = camera.transform;
        // Negating the camera's z puts the holder at world z 0 when the camera is neither rotated
        // nor scaled.
        go.transform.localPosition = new Vector3(0f, 0f, -camera.transform.position.z);

        tk2dCameraAnchor anchor = go.AddComponent<tk2dCameraAnchor>();
        anchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
        anchor.AnchorOffsetPixels = new Vector2(-30f, -30f);
        anchor.AnchorCamera = camera.GetComponent<Camera>();
        anchor.ForceUpdateTransform();

        mHealthBarObj = (GameObject )Object.Instantiate(_healthBarPrefab);
        mHealthBarObj.transform.parent = go.transform;
        mHealthBarObj.transform.localPosition = Vector3.zero;
        mHealthBarObj.SetActive(true);

        mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
        mHealthBar.setValue(1f, true);

        // Moves the bar and all its children to the UI Layer.
        Utils.setAllLayers(mHealthBarObj, LayerMask.NameToLayer("UI Layer"));
    }

    /// <summary>
    /// Starts the intro: it replaces any existing bars, freezes player movement, and wakes the
    /// bubbles so they can take damage. The rest of the intro runs through the bar and boss text
    /// callbacks.
    /// </summary>
    public void wakeup()
    {
        if (mCinematicBars != null)
        {
            Destroy(mCinematicBars.gameObject);
        }

        GameObject cinematicBarsObj = new GameObject();
        mCinematicBars = cinematicBarsObj.AddComponent<CinematicBars>();
        mCinematicBars.OnBarAppeared += onWakeUpBarAppeared;
        mCinematicBars.appear();
        mBossState = BossState.NameAppearing;

        PlayerManager.getInstance().setPlayersMovement(false, true);

        foreach (Bubble b in mBubbles)
        {
            b.bubble.wakeUp();
        }
    }

    /// <summary>
    /// The bars are up, so the boss name and the health bar are shown; the bar is absent when the
    /// boss was already defeated.
    /// </summary>
    void onWakeUpBarAppeared()
    {
        GameObject bossTextObj = (GameObject)Instantiate(_bossTextPrefab);
        BossText bossText = bossTextObj.GetComponent<BossText>();
        bossText._bossType = BossText.BossType.MotherRoll;
        bossText.OnBossTextShowing += onBossTextShowing;
        bossText.show();

        if (mHealthBarObj != null)
        {
            mHealthBarObj.SetActive(true);
        }
    }

    /// <summary>
    /// Last step of the intro: Wake_Up plays, and its completion in onAnimationComplete switches to
    /// Normal.
    /// </summary>
    void onWakeUpBarDisappeared()
    {
        setAnimation((int)AnimationType.Wake_Up);
        mBossState = BossState.WakingUp;
        PlayerManager.getInstance().setPlayersMovement(true, true);
    }

    /// <summary>
    /// The name has been shown, so it is dismissed, the bars are hidden and the boss music starts.
    /// The field is cleared so this boss no longer destroys those bars, while the handler added
    /// here still reaches onWakeUpBarDisappeared.
    /// </summary>
    void onBossTextShowing(BossText bossText)
    {
        bossText.leave();

        mCinematicBars.disappear();
        mCinematicBars.OnBarDisappeared += onWakeUpBarDisappeared;
        mCinematicBars = null;

        MusicManager.getInstance().playMusic(_bossMusic, true, true, 0);
    }

    /// <summary>
    /// Runs when the last bubble dies; spawning and firing pause in Enraging until Get_Angry
    /// completes. The idle layer on track 1 is cleared so it doesn't play under the angry
    /// animation.
    /// </summary>
    void enrage()
    {
        mBossState = BossState.Enraging;
        stopIdleAnimation();
        setAnimation((int)AnimationType.Get_Angry);

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(RageCameraShakeTime, new Vector2(RageCameraShakeAmount, RageCameraShakeAmount));
        VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, RageVibrationAmount, RageCameraShakeTime);

        AudioManager.playOneShot(_angrySound, true);
    }

    /// <summary>
    /// Switches to the enraged tuning. resetParameters also restarts firing from its delay, which
    /// drops any chain that was in progress.
    /// </summary>
    void onEnragingFinished()
    {
        _angryEyeObject.SetActive(true);
        resetParameters(ref EnragedParameters);

        mBossState = BossState.Enraged;
        playIdleAnimation((int)AnimationType.Idle_Rage);        
    }

    /// <summary>
    /// The health bar's own update runs on each fixed step; updateLiving sets the value it shows.
    /// </summary>
    public override void fixedUpdate()
    {
        base.fixedUpdate();

        if (mHealthBar != null)
        {
            mHealthBar.update();
        }
    }

    protected override void updateLiving()
    {
        // Fade-in: with _ambientVolumeSpeed 1 the loop reaches full level after one second, capped
        // at 1.
        mVolume = Mathf.Min(1f, mVolume + Time.deltaTime * _ambientVolumeSpeed);
        mAmbientLoopSource.volume = mVolume * tk2dUIAudioManager.Instance.MasterSFXVolume;

        // Only Normal and Enraged run the attack loops; the intro and Enraging states do nothing
        // here.
        switch (mBossState)
        {
            case BossState.Sleep:
            case BossState.NameAppearing:
            case BossState.WakingUp:
                break;

            case BossState.Normal:
                updateSpawn(ref NormalParameters);
                updateFiring(ref NormalParameters);
                break;

            case BossState.Enraging:
                break;

            case BossState.Enraged:
                updateSpawn(ref EnragedParameters);
                updateFiring(ref EnragedParameters);
                break;
        }

        if (mHealthBar != null)
        {
            updateHealthBar();
        }
    }

    /// <summary>
    /// No per-frame work while dying or dead; the death sequence advances through animation
    /// completion, Spine events and the DNA tween.
    /// </summary>
    protected override void updateDying()
    {

    }

    protected override void updateDead()
    {
        
    }

    void updateHealthBar()
    {
        // Starts from the displayed value, so states other than Normal and Enraged leave the bar
        // unchanged.
        float health = mHealthBar.getValue();
        switch (mBossState)
        {
            case BossState.Normal:
                health = 0f;
                // Dead bubbles are already gone from mBubbles and count as 0, while the divisor is
                // the original bubble count. Example: 4 bubbles, 2 full and 2 dead, share 0.5: sum
                // 2, /4 = 0.5, *0.5 = 0.25, +0.5 = 0.75.
                foreach (Bubble b in mBubbles)
                {
                    health += (float)b.bubble.getLifeLeft() / (float)b.bubble.Life;
                }
                health /= _bubbleBoneNames.Length;
                health *= BubblesHealthPercentage;
                health += 1f - BubblesHealthPercentage;
                break;

            case BossState.Enraged:
                // Boss life maps onto the lower share, continuing down from where the bubble phase
                // ended; e.g. half life with share 0.5 shows 0.25.
                health = (float)getLifeLeft() / (float)Life;
                health *= (1f - BubblesHealthPercentage);
                break;
        }

        mHealthBar.setValue(health);
    }

    void updateSpawn(ref Parameters parameters)
    {
        // Each spawn calls the current spawner's spawn() and places the spawn prefab at that
        // spawner's bone.
        mSpawnTimeLeft -= Time.deltaTime;
        if (mSpawnTimeLeft <= 0f)
        {
            mSpawners[mCurrSpawnIndex].spawner.spawn();

            Bone spawnerBone = mSpawners[mCurrSpawnIndex].bone;
            GameObject spawnObj = (GameObject)Object.Instantiate(_spawnObjectPrefab);
            spawnObj.transform.position = _renderObject.transform.TransformPoint(new Vector3(spawnerBone.WorldX, spawnerBone.WorldY, 0f));

            mSpawnCountLeft--;
            // The side is finished: a new count is drawn from min to max inclusive, the next
            // spawner is chosen (with 2 spawners, index 1 wraps to 0), and the longer side delay
            // starts.
            if (mSpawnCountLeft <= 0)
            {
                mSpawnCountLeft = UnityEngine.Random.Range(parameters.minSpawnCountPerSide, parameters.maxSpawnCountPerSide + 1);
                mCurrSpawnIndex = (mCurrSpawnIndex + 1) % mSpawners.Length;
                mSpawnTimeLeft = UnityEngine.Random.Range(parameters.minTimeBetweenSpawnSide, parameters.maxTimeBetweenSpawnSide);
            }
            else
            {
                mSpawnTimeLeft = UnityEngine.Random.Range(parameters.minTimeBetweenSpawns, parameters.maxTimeBetweenSpawns);
            }
        }
    }

    /// <summary>
    /// Finds the living player nearest the boss's transform, compared by squared distance; returns
    /// null when every player is dead or the list is empty.
    /// </summary>
    PlayerController getClosestPlayer()
    {
        PlayerController target = null;
        float sqrDistance = float.MaxValue;

        foreach (PlayerController player in PlayerManager.getInstance().getPlayerList())
        {
            if (player.isDead())
            {
                continue;
            }

            float curSqrDistance = (this.transform.position - player.getCenterPos()).sqrMagnitude;
            if (curSqrDistance < sqrDistance)
            {
                sqrDistance = curSqrDistance;
                target = player;
            }
        }

        return target;
    }

    void updateFiring(ref Parameters parameters)
    {
        switch (mAttackState)
        {
            case AttackState.DelayBeforeFire:
                // When the delay ends the shoot animation starts. The targeting flags are cleared,
                // so nothing fires until its shoot_normal event arrives.
                mShotTimeLeft -= Time.deltaTime;
                if (mShotTimeLeft <= 0f)
                {
                    mAttackState = AttackState.Firing;
                    mCanFire = false;
                    mHasTarget = false;

                    setAnimation(parameters.shootAnimationIndex);
                }
                break;

            case AttackState.Firing:
                if (!mCanFire)
                {
                    break;
                }

                // mShotTimeLeft is already at or below 0 from the delay, so the first shot goes on
                // the first update after the event.
                mShotTimeLeft -= Time.deltaTime;
                if (mShotTimeLeft > 0f)
                {
                    break;
                }

                // Without a target no bullet is fired, and mShotCount is not decreased.
                if (mHasTarget)
                {
                    // The bullet starts at the eye bone, 0.1 lower in z. Its velocity ignores z
                    // because the direction is taken as a Vector2.
                    Vector3 bulletPosition = _renderObject.transform.TransformPoint(new Vector3(mEyeBone.WorldX, mEyeBone.WorldY, 0f));
                    GameObject bulletObj = (GameObject)Object.Instantiate(_bulletPrefab);
                    bulletPosition.z -= 0.1f;
                    bulletObj.transform.position = bulletPosition;
                    Bullet bullet = bulletObj.GetComponent<Bullet>();

                    Vector2 bulletVelocity = ((Vector2)(mTarget - bulletPosition)).normalized * parameters.bulletVelocity;
                    bullet.setVelocity(bulletVelocity);
                    bullet.Owner = this.gameObject;

                    // The muzzle particles sit a further 0.1 lower in z than the bullet.
                    bulletObj = (GameObject)Object.Instantiate(_shootParticles);
                    bulletPosition.z -= 0.1f;
                    bulletObj.transform.position = bulletPosition;

                    AudioManager.playOneShot(_fireSound, true);

                    mShotCount--;
                }

                // Chain done: the chain delay and length are redrawn (the int max is excluded) and
                // the attack returns to its delay. Otherwise it waits between shots.
                if (mShotCount <= 0)
                {
                    mShotTimeLeft = Random.Range(parameters.minTimeBetweenChains, parameters.maxTimeBetweenChains);
                    mShotCount = Random.Range(parameters.minShotChainCount, parameters.maxShotChainCount);
                    mAttackState = AttackState.DelayBeforeFire;
                }
                else
                {
                    mShotTimeLeft = Random.Range(parameters.minTimeBetweenShots, parameters.maxTimeBetweenShots);
                }
                break;
        }
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // Only completions on track 0 matter; track 1 holds the looping idle layer.
        if (trackIndex != 0)
        {
            return;
        }

        // Once the death animation ends, the boss stays on the looping after-death pose.
        if (mLifeState == LifeState.Dying)
        {
            setAnimation((int)AnimationType.Idle_After_Death);
            return;
        }

        switch (mBossState)
        {
            case BossState.WakingUp:
                mBossState = BossState.Normal;
                break;

            case BossState.Enraging:
                onEnragingFinished();
                break;
        }
    }

    protected override bool isLoopableAnimation(int animation)
    {
        // Only these loop. The shoot, wake-up, anger and death animations play once, so their
        // completion reaches onAnimationComplete.
        AnimationType type = (AnimationType)animation;
        switch (type)
        {
            case AnimationType.Idle:
            case AnimationType.Idle_Rage:
            case AnimationType.Idle_After_Death:
            case AnimationType.Sleep:
                return true;
        }

        return false;
    }

    protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
    {
        base.onUpdateSkeleton(skeletonRenderer);

        // The eye takes the bone's skeleton-space coordinates directly as its local position and
        // keeps its z. Bubbles and spawners are separate objects, moved to world positions through
        // _renderObject.
        Vector3 eyePosition = _angryEyeObject.transform.localPosition;
        eyePosition.x = mEyeBone.WorldX;
        eyePosition.y = mEyeBone.WorldY;
        _angryEyeObject.transform.localPosition = eyePosition;

        updateBubblePositions();
        updateSpawnersPositions();
    }

    void updateBubblePositions()
    {
        foreach (Bubble b in mBubbles)
        {
            Vector3 pos = new Vector3(b.bone.WorldX, b.bone.WorldY, 0f);
            pos = _renderObject.transform.TransformPoint(pos);
            // Keeps the bubble's own z, so only x and y follow the bone.
            pos.z = b.bubble.transform.position.z;
            b.bubble.transform.position = pos;
        }
    }

    void updateSpawnersPositions()
    {
        foreach (Spawner s in mSpawners)
        {
            Vector3 pos = new Vector3(s.bone.WorldX, s.bone.WorldY, 0f);
            pos = _renderObject.transform.TransformPoint(pos);
            pos.z = s.spawner.transform.position.z;
            s.spawner.transform.position = pos;
        }
    }

    public override Vector3 getCenter()
    {
        // The angry eye's position is used as the center even while the eye object is hidden.
        return _angryEyeObject.transform.position;
    }

    void onBubbleDie(Enemy enemy)
    {
        BossMotherRollBubble bubble = (BossMotherRollBubble)enemy;
        // Removes the killed bubble, and the last removal starts the rage phase. Example: with 3
        // bubbles, the third death leaves the list empty and calls enrage().
        for (int i = mBubbles.Count - 1; i >= 0; i--)
        {
            if (mBubbles[i].bubble == bubble)
            {
                mBubbles.RemoveAt(i);
                break;
            }
        }

        if (mBubbles.Count <= 0)
        {
            enrage();
        }
    }

    void playIdleAnimation(int idleAnimation)
    {
        // Track 1 and looping, so the idle plays alongside whatever runs on track 0.
        SpineUtils.setAnimation(mSkeletonAnimation, 1, mAnimations[idleAnimation], true, 0f, true, false);
    }

    void stopIdleAnimation()
    {
        mSkeletonAnimation.state.ClearTrack(1);
    }

    protected override void updateOverrideRatio(float value)
    {
        base.updateOverrideRatio(value);
        // Forwards the value so the eye follows the boss's override ratio.
        mEye.updateOverrideRatio(value);
    }

    protected override void die()
    {
        // base.die() sees CoinValue 0. The saved value is then restored and paid out as a coin
        // shower at SpawnCoinsPerSecond, in pieces between MinSpawnCoinValue and
        // MaxSpawnCoinValue.
        int oldCoinValue = CoinValue;
        CoinValue = 0;

        base.die();

        CoinValue = oldCoinValue;
        CoinManager.getInstance().spawnCoinShower(CoinValue, getCoinSpawnPosition(), SpawnCoinsPerSecond, MinSpawnCoinValue, MaxSpawnCoinValue);
    }

    /// <summary>
    /// Starts the death cinematic with new bars that replace any old ones. Death plays with the
    /// idle layer cleared, effects are spawned, spawners and threats are removed, the eye is
    /// hidden, and players stay frozen until the DNA tween ends.
    /// </summary>
    protected override void playDeadAnimation()
    {
        if (mCinematicBars != null)
        {
            Destroy(mCinematicBars.gameObject);
        }

        GameObject cinematicBarsObj = new GameObject();
        mCinematicBars = cinematicBarsObj.AddComponent<CinematicBars>();
        mCinematicBars.OnBarAppeared += onDeathCinematicBarsAppeared;
        mCinematicBars.appear();

        stopIdleAnimation();
        setAnimation((int)AnimationType.Death);
        
        const int nbEnemyDeaths = 5;
        EffectsPrefabsManager effectsPrefabManager = EffectsPrefabsManager.getInstance();
        BossMotherRollEye eye = _angryEyeObject.GetComponent<BossMotherRollEye>();
        float eyeWidth = eye._renderObject.GetComponent<tk2dSprite>().GetBounds().size.x;
        // Five big death effects are spread one eye width apart and centered on the eye: startX =
        // -2.5w + 0.5w = -2w, giving -2w, -w, 0, w, 2w. cinematicBarsObj is reused to hold each
        // effect instance.
        float startX = -eyeWidth * nbEnemyDeaths * 0.5f + eyeWidth * 0.5f;
        for (int i = 0; i < nbEnemyDeaths; i++)
        {
            cinematicBarsObj = (GameObject)Object.Instantiate(effectsPrefabManager.getBigEnemyDeathPrefab());
            cinematicBarsObj.transform.position = _angryEyeObject.transform.position + new Vector3(startX, 0f, -0.5f);
            startX += eyeWidth;
        }

        foreach (Spawner s in mSpawners)
        {
            s.spawner.die();
        }

        killAllThreats();

        _angryEyeObject.SetActive(false);

        PlayerManager.getInstance().setPlayersMovement(false, true);

        LogManager.getInstance().onBossKilled(this);

        MusicManager.getInstance().playMusic(_afterBossMusic, true, true, 0);
    }

    void onDeathCinematicBarsAppeared()
    {
        // The health bar is hidden once the death bars are up.
        if (mHealthBarObj != null)
        {
            mHealthBarObj.SetActive(false);
        }
    }

    void releaseDNAObject()
    {
        _dnaObject.SetActive(true);
        
        // iTween calls onDNAObjectReached on this GameObject by name when the move ends, so the
        // string must match the method name.
        iTween.MoveTo(_dnaObject, iTween.Hash("position", _dnaObjectDestination.transform.position, "time", DNAObjectFlyTime,
            "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget", this.gameObject, "oncomplete", "onDNAObjectReached"));
    }

    void onDNAObjectReached()
    {
        // Ends the death cinematic: the DNA hovers, the bars go away and players regain movement.
        // The optional trigger then fires, and the camera returns to its original zoom, offset and
        // free follow, moving at CameraDirectMoveSpeed.
        _dnaObject.GetComponent<BossMotherRollDna>().startHovering();

        mCinematicBars.disappear();
        mCinematicBars = null;
        PlayerManager.getInstance().setPlayersMovement(true, true);

        if (_bossFinishedTrigger != null)
        {
            _bossFinishedTrigger.trigger();
        }

        CameraFollow camFollow = GameController.getInstance()._gameCameraFollow;
        camFollow.setTargetZoom(camFollow.originalZoomFactor);
        camFollow.unsetFixedCenter();
        camFollow.setOffset(camFollow.originalOffset);
        camFollow.setZoomSpeed(camFollow._zoomSpeed);
        camFollow.setMoveSpeed(CameraDirectMoveSpeed, false);
    }

    public override void onDNACaught()
    {
        // Progress is saved only here, when the DNA is caught, not when the boss dies.
        onDefeated();
    }

    void killAllThreats()
    {
        // FindObjectsOfType finds every active WalkerRoll and Bullet in the scene, whoever spawned
        // or owns them.
        WalkerRoll[] walkers = FindObjectsOfType<WalkerRoll>();
        foreach (WalkerRoll walker in walkers)
        {
            walker.stopRolling();
            walker.kill(DamageReceiver.KillReason.Normal);
        }

        Bullet[] bullets = FindObjectsOfType<Bullet>();
        foreach (Bullet bullet in bullets)
        {
            bullet.destroyBullet();
        }
    }

    void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        // Event names come from the Spine animation data and must match these strings.
        switch (e.Data.Name)
        {
            case "shoot_normal":
                // Firing is enabled even when no living player exists; mHasTarget then stays
                // false, and updateFiring fires nothing.
                mCanFire = true;

                PlayerController target = getClosestPlayer();
                if (target != null)
                {
                    mTarget = target.getCenterPos();
                    mHasTarget = true;
                }
                break;

            case "eye_explode":
                // The eye bursts: the ambient loop stops, sound and particles play 0.2 lower in z
                // than the eye, and the DNA starts its flight.
                mAmbientLoopSource.Stop();
                AudioManager.playOneShot(_bloodSpray, true);
                GameObject particlesObj = (GameObject)Object.Instantiate(_eyeDeathParticles);
                Vector3 pos = mEye.transform.position;
                pos.z -= 0.2f;
                particlesObj.transform.position = pos;
                releaseDNAObject();
                break;
        }
    }

    protected override void playHitSound()
    {
        // int Random.Range excludes the upper bound, so the index always falls within _hitSound.
        AudioManager.playOneShot(_hitSound[Random.Range(0, _hitSound.Length)], true);
    }
}
