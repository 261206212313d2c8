/*
 * Runs a swamp boss fight as two nested state machines driven from updateLiving. The phase machine
 * goes from Idle through Appearing to four fighting phases, which dealDamage advances as remaining
 * life falls. The boss-state machine (Idle, Waiting, Jumping, Moving, Attacking) is advanced each
 * call by updateState. Each phase update acts only when the boss state is Idle, and it mostly
 * picks the next action from mLastStates[1], the state held before the wait that just ended.
 * Attacks are sub-state machines that ease the boss along x, fire configured bullet waves, or wait
 * for Spine animation events that set pukes moving or force enemy spawners to start. awake must be
 * called to begin the fight; the UI health bar is built in Start and revealed there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;

public class BossSwampKing : EnemySkeleton
{
    /// <summary>
    /// Size cap of mLastStates. The phase logic reads index 1, so any value of 2 or more keeps that
    /// read in range once two entries exist.
    /// </summary>
    private const int MaxLastBossStates = 5;

    /// <summary>
    /// Inspector bundle for one attack pattern. fire assigns its prefab, damage and owner to
    /// bulletWave just before restarting it, so the wave carries them for that shot.
    /// </summary>
    [Serializable]
    public class BulletWaveParameter
    {
        public BulletWave bulletWave;
        public AudioClip fireSound;
        public GameObject bulletPrefab;
        public int bulletDamage;
        /// <summary>
        /// When true, fixedDirection is used as given, not normalized, and no player is needed.
        /// When false, the shot aims at a random player and fireInArc is consulted.
        /// </summary>
        public bool useFixedDirection;
        public Vector2 fixedDirection;
        public bool fireInArc;
    }

    /// <summary>
    /// The member names are lowercased in Start and become _animationNames. Each value is the index
    /// passed to setAnimation, so the order and spelling must match the skeleton's animations.
    /// </summary>
    private enum AnimationType
    {
        Idle = 0,
        Walk,
        Jump,
        Dash,
        Flush,
        Call_Puke,
        Call_Spiders,
        Death
    }

    /// <summary>
    /// Per-phase tuning. Each min/max pair is sampled with UnityEngine.Random.Range when it is
    /// needed. Speeds divide distances and times count down Time.deltaTime, so they are units per
    /// second and seconds.
    /// </summary>
    [Serializable]
    public struct PhaseParameters
    {
        public float minJumpVelocity;
        public float maxJumpVelocity;

        public float minMoveSpeed;
        public float maxMoveSpeed;

        public float minFlushMoveSpeed;
        public float maxFlushMoveSpeed;

        public float minCallPukeMoveSpeed;
        public float maxCallPukeMoveSpeed;

        public float minCallEnemiesMoveSpeed;
        public float maxCallEnemiesMoveSpeed;

        public float minDashSpeed;
        public float maxDashSpeed;

        public float minPukeMoveSpeed;
        public float maxPukeMoveSpeed;

        public float minTimeAfterAttack;
        public float maxTimeAfterAttack;

        public float minTimeAfterJump;
        public float maxTimeAfterJump;

        public float minTimeAfterMove;
        public float maxTimeAfterMove;

        /// <summary>
        /// Besides the dash pause, this range also sets the pause before a flush fires, and it is
        /// assigned when an enemy call begins.
        /// </summary>
        public float minTimeAfterDash;
        public float maxTimeAfterDash;
    }

    /// <summary>
    /// awake moves Idle to Appearing. Appearing becomes Phase1 after the entry jump and its wait.
    /// Later phases are reached only in dealDamage, as life drops below the thresholds.
    /// </summary>
    private enum PhaseState
    {
        Idle,
        Appearing,
        Phase1,
        Phase2,
        Phase3,
        Phase4
    }

    /// <summary>
    /// Waiting returns to Idle when mTimeLeft runs out. Moving and Jumping end in Waiting.
    /// Attacking ends in Waiting or in a new attack, depending on the attack type.
    /// </summary>
    private enum BossState
    {
        Idle,
        Waiting,
        Jumping,
        Moving,
        Attacking
    }

    private enum AttackType
    {
        Arc,
        Flush,
        CallPuke,
        CallEnemies,
        Dash
    }

    private enum FlushAttackState
    {
        MovingToPlayer,
        DelayAfterMove,
        Flushing
    }

    private enum CallPukeAttackState
    {
        MovingToCenter,
        Calling
    }

    private enum CallEnemiesAttackState
    {
        MovingToCenter,
        CallingEnemies,
        WaitingForEnemies
    }

    /// <summary>
    /// A dash walks to the nearer outer edge, pauses, then crosses to the other edge while firing.
    /// </summary>
    private enum DashAttackState
    {
        MovingToStart,
        DelayAfterMove,
        Dashing
    }

    public GameObject _healthBarPrefab;
    public PhaseParameters _phase1Parameters;
    public PhaseParameters _phase2Parameters;
    public PhaseParameters _phase3Parameters;
    public PhaseParameters _phase4Parameters;

    public BossSwampKingPuke[] _swampKingPukes;

    /// <summary>
    /// Scales Physics2D gravity for the entry jump only; bullets take their own Rigidbody2D gravity
    /// scale in fire.
    /// </summary>
    public float _gravityScale;

    /// <summary>
    /// Random platform range. Its min, together with _rightPlatformMaxX, bounds flush targets and
    /// marks the two dash end points.
    /// </summary>
    public float _leftPlatformMinX;
    public float _leftPlatformMaxX;

    /// <summary>
    /// The x the boss walks to before calling pukes or enemies, and in phase 2 after a flush.
    /// </summary>
    public float _throneX;

    public float _rightPlatformMinX;
    public float _rightPlatformMaxX;

    public BulletWaveParameter _bulletWaveArc;
    public BulletWaveParameter _bulletWaveFlush;
    public BulletWaveParameter _bulletWaveFlushIntense;
    public BulletWaveParameter _bulletWaveDash;

    /// <summary>
    /// Integer range for the arc shots fired between dashes in phase 1. The max is exclusive, so 2
    /// and 5 give 2 to 4 shots.
    /// </summary>
    public int _phase1MinArcAttackCount;
    public int _phase1MaxArcAttackCount;

    public int _phase3MinArcAttackCount;
    public int _phase3MaxArcAttackCount;

    public WaveSpawner[] _phase3WavesSpawners;

    /// <summary>
    /// Fractions of full life at which dealDamage moves from phase 1 to 2, 2 to 3 and 3 to 4. Each
    /// one is only checked while its own phase is active.
    /// </summary>
    public float _phase1Life = 0.75f;
    public float _phase2Life = 0.5f;
    public float _phase3Life = 0.25f;

    public ScriptTrigger _onFinishTrigger;

    private BossState mBossState;
    private PhaseState mPhaseState;

    private AttackType mAttackType;
    private DashAttackState mDashAttackState;
    private FlushAttackState mFlushAttackState;
    private CallPukeAttackState mCallPukeAttackState;
    private CallEnemiesAttackState mCallEnemiesAttackState;

    /// <summary>
    /// Start and end of the current move or jump. The end keeps the start's y, so only x changes
    /// between them.
    /// </summary>
    private Vector2 mStartPos;
    private Vector2 mEndPos;
    private Vector2 mVelocity;

    /// <summary>
    /// mTimeLeft is shared: it counts down moves, waits and the pauses inside attacks. mTimeAmount
    /// holds a move's total duration, or the elapsed time of a jump.
    /// </summary>
    private float mTimeLeft;
    private float mTimeAmount;

    /// <summary>
    /// Arc shots still to fire before the next dash. It is set in phase 1 and counted down further
    /// in phase 3 without being reset.
    /// </summary>
    private int mAttackCountLeft;

    private float mGravity;

    /// <summary>
    /// Previous boss states, newest first. setBossState records the state being left, so when the
    /// boss is Idle, index 0 is usually Waiting and index 1 is what came before that wait.
    /// </summary>
    List<BossState> mLastStates;

    /// <summary>
    /// A copy of the active phase's struct, swapped in by setPhase. Timers and speeds already
    /// sampled for a running move keep their values after a switch.
    /// </summary>
    PhaseParameters mCurrentParameters;

    private GameObject mHealthBarObj;
    private ProgressBar mHealthBar;

    protected override void Start()
    {
        // Filled before base.Start is called, and lowercased to form the skeleton animation names.
        _animationNames = Enum.GetNames(typeof(AnimationType));
        for (int i = _animationNames.Length - 1; i >= 0; i--)
        {
            _animationNames[i] = _animationNames[i].ToLower();
        }

        base.Start();

        // Negative when gravity points down; jumpTo and the Jumping branch pass it to
        // ProjectileUtils.
        mGravity = Physics2D.gravity.y * _gravityScale;

        mLastStates = new List<BossState>();

        mBossState = BossState.Idle;
        // Seeds the history so it has an entry before the first setBossState call.
        addLastBossState(mBossState);

        mPhaseState = PhaseState.Idle;

        mAttackType = AttackType.Arc;

        mCurrentParameters = _phase1Parameters;

        // Index 0 is AnimationType.Idle.
        setAnimation(0);

        // Spine events drive the call attacks; see onAnimationEvent.
        mSkeletonAnimation.state.Event += onAnimationEvent;
        
        // Built now but hidden until awake starts the fight.
        createHealthBar();
        mHealthBarObj.SetActive(false);
    }

    /// <summary>
    /// Builds an anchor object under the UI camera, pinned to the upper centre and offset by -30
    /// pixels on each axis, then parents a health bar instance to it. ForceUpdateTransform places
    /// the anchor before the bar is attached. The bar starts full, and setAllLayers moves the whole
    /// hierarchy to the UI layer.
    /// </summary>
    private void createHealthBar()
    {
        tk2dCamera cam = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
        GameObject sizeRef = new GameObject();
        sizeRef.transform.parent = cam.transform;
        sizeRef.transform.localPosition = new Vector3(0, 0, -cam.transform.position.z);
        tk2dCameraAnchor anchor = sizeRef.AddComponent<tk2dCameraAnchor>();
        anchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
        anchor.AnchorOffsetPixels = new Vector2(-30, -30);
        anchor.AnchorCamera = cam.GetComponent<Camera>();
        anchor.ForceUpdateTransform();

        mHealthBarObj = (GameObject)Instantiate(_healthBarPrefab);
        mHealthBarObj.transform.parent = sizeRef.transform;
        mHealthBarObj.transform.localPosition = Vector3.zero;
        mHealthBarObj.SetActive(true);
        
        mHealthBar = mHealthBarObj.GetComponentInChildren<ProgressBar>();
        mHealthBar.setValue(1.0f, true);
        
        Utils.setAllLayers(mHealthBarObj, LayerMask.NameToLayer("UI Layer"));
    }

    /// <summary>
    /// Inserts at the front and trims the tail, so the list holds at most MaxLastBossStates
    /// entries. With five entries, inserting a sixth drops the one pushed to index 5.
    /// </summary>
    private void addLastBossState(BossState state)
    {
        mLastStates.Insert(0, state);
        while (mLastStates.Count > MaxLastBossStates)
        {
            mLastStates.RemoveAt(MaxLastBossStates);
        }
    }

    /// <summary>
    /// Records the state being left, not the new one. After Attacking, then Waiting, then Idle, the
    /// list reads Waiting, Attacking and so on.
    /// </summary>
    private void setBossState(BossState state)
    {
        addLastBossState(mBossState);
        mBossState = state;
    }

    /// <summary>
    /// Advances the health bar each physics step, after the base update.
    /// </summary>
    public override void fixedUpdate()
    {
        base.fixedUpdate();
        if (mHealthBar != null)
        {
            mHealthBar.update();
        }
    }

    /// <summary>
    /// updateState runs first, so a boss state that turns Idle in this call is acted on by the
    /// phase logic in the same call.
    /// </summary>
    protected override void updateLiving()
    {
        updateState();

        switch (mPhaseState)
        {
            case PhaseState.Idle:
                break;
            case PhaseState.Appearing:
                // The entry jump ends in a wait; once that wait is over, the first phase begins.
                if (mBossState == BossState.Idle)
                {
                    setPhase(PhaseState.Phase1);
                }
                break;
            case PhaseState.Phase1:
                updatePhase1();
                break;
            case PhaseState.Phase2:
                updatePhase2();
                break;
            case PhaseState.Phase3:
                updatePhase3();
                break;
            case PhaseState.Phase4:
                updatePhase4();
                break;
        }
    }

    /// <summary>
    /// Returns true as soon as any puke is not idle; with an empty array it returns false.
    /// </summary>
    private bool arePukesMoving()
    {
        foreach (BossSwampKingPuke puke in _swampKingPukes)
        {
            if (!puke.isIdle())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the four fighting phases choose parameters and start an attack; Appearing is just
    /// stored. startAttack resets the boss state, so the new attack replaces whatever the boss was
    /// doing.
    /// </summary>
    private void setPhase(PhaseState phase)
    {
        mPhaseState = phase;
        switch (phase)
        {
            case PhaseState.Phase1:
                mCurrentParameters = _phase1Parameters;
                // Int Random.Range excludes the max, and minus one counts the arc fired just
                // below. For example, min 2 and max 5 give 2 to 4 arcs in all before the first
                // dash.
                mAttackCountLeft = UnityEngine.Random.Range(_phase1MinArcAttackCount, _phase1MaxArcAttackCount) - 1;
                startAttack(AttackType.Arc);
                break;
            case PhaseState.Phase2:
                mCurrentParameters = _phase2Parameters;
                startAttack(AttackType.CallPuke);
                break;
            case PhaseState.Phase3:
                mCurrentParameters = _phase3Parameters;
                startAttack(AttackType.CallEnemies);
                break;
            case PhaseState.Phase4:
                mCurrentParameters = _phase4Parameters;
                startAttack(AttackType.CallPuke);
                break;
        }
    }

    /// <summary>
    /// Cycle: arc, wait, walk to a random platform, wait. Then another arc while the counter lasts,
    /// or else a dash, which is again followed by a walk.
    /// </summary>
    private void updatePhase1()
    {
        if (mBossState != BossState.Idle)
        {
            return;
        }
    
        // Index 0 is the Waiting that just ended; index 1 is the state before it.
        switch (mLastStates[1])
        {
            case BossState.Attacking:
                setBossState(BossState.Moving);
                moveTo(getRandomPlatformPosition(), UnityEngine.Random.Range(mCurrentParameters.minMoveSpeed, mCurrentParameters.maxMoveSpeed));
                break;
            case BossState.Moving:
                if (mAttackCountLeft > 0)
                {
                    --mAttackCountLeft;
                    startAttack(AttackType.Arc);
                }
                else
                {
                    // The counter is refilled with the phase 1 range for the next cycle after the dash.
                    mAttackCountLeft = UnityEngine.Random.Range(_phase1MinArcAttackCount, _phase1MaxArcAttackCount);
                    startAttack(AttackType.Dash);
                }
                break;
        }
    }

    /// <summary>
    /// Phase 2 keeps pukes moving: whenever all are idle, it calls them again. Otherwise a call is
    /// followed by a flush, and a flush by a walk back to the throne. Any other attack or walk
    /// leads to a flush or a dash chosen at random.
    /// </summary>
    private void updatePhase2()
    {
        if (mBossState != BossState.Idle)
        {
            return;
        }

        if (!arePukesMoving())
        {
            startAttack(AttackType.CallPuke);
            return;
        }

        bool nextAction = false;
        switch (mLastStates[1])
        {
            case BossState.Attacking:
                if (mAttackType == AttackType.CallPuke)
                {
                    startAttack(AttackType.Flush);
                }
                else if (mAttackType == AttackType.Flush)
                {
                    setBossState(BossState.Moving);
                    moveTo(_throneX, UnityEngine.Random.Range(mCurrentParameters.minMoveSpeed, mCurrentParameters.maxMoveSpeed));
                }
                else
                {
                    nextAction = true;
                }
                break;
            case BossState.Moving:
                nextAction = true;
                break;
        }

        if (nextAction)
        {
            // Int Random.Range excludes 2, so the two choices have even odds.
            int nextAttack = UnityEngine.Random.Range(0, 2);
            switch (nextAttack)
            {
                case 0:
                    startAttack(AttackType.Flush);
                    break;
                case 1:
                    startAttack(AttackType.Dash);
                    break;
            }
        }
    }

    /// <summary>
    /// Phase 3 recalls the pukes whenever all are idle. After an arc or a call, it walks to a
    /// platform while mAttackCountLeft is positive, then fires an arc on arrival and decrements the
    /// count. Once the count is spent it dashes, and keeps dashing until the pukes stop. The enemy
    /// call is left through onCalledEnemiesKilled, not here.
    /// </summary>
    private void updatePhase3()
    {
        if (mBossState != BossState.Idle)
        {
            return;
        }

        switch (mLastStates[1])
        {
            case BossState.Moving:
                if (!arePukesMoving())
                {
                    startAttack(AttackType.CallPuke);
                }
                else
                {
                    mAttackCountLeft--;
                    startAttack(AttackType.Arc);
                }
                break;
            case BossState.Attacking:
                switch (mAttackType)
                {
                    case AttackType.Arc:
                    case AttackType.CallPuke:
                        if (!arePukesMoving())
                        {
                            startAttack(AttackType.CallPuke);
                        }
                        else if (mAttackCountLeft > 0)
                        {
                            setBossState(BossState.Moving);
                            moveTo(getRandomPlatformPosition(), UnityEngine.Random.Range(mCurrentParameters.minMoveSpeed, mCurrentParameters.maxMoveSpeed));
                        }
                        else
                        {
                            startAttack(AttackType.Dash);
                        }
                        break;
                    case AttackType.Dash:
                        if (!arePukesMoving())
                        {
                            startAttack(AttackType.CallPuke);
                        }
                        else
                        {
                            startAttack(AttackType.Dash);
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Phase 4: after a walk, fire an arc. After any attack, choose with equal odds among walking
    /// to a random platform, flushing with the intense wave, or dashing.
    /// </summary>
    private void updatePhase4()
    {
        if (mBossState != BossState.Idle)
        {
            return;
        }

        bool nextAction = false;
        switch (mLastStates[1])
        {
            case BossState.Moving:
                startAttack(AttackType.Arc);
                break;
            case BossState.Attacking:
                nextAction = true;
                break;
        }

        if (nextAction)
        {
            int nextAttack = UnityEngine.Random.Range(0, 3);
            switch (nextAttack)
            {
                case 0:
                    setBossState(BossState.Moving);
                    moveTo(getRandomPlatformPosition(), UnityEngine.Random.Range(mCurrentParameters.minMoveSpeed, mCurrentParameters.maxMoveSpeed));
                    break;
                case 1:
                    startAttack(AttackType.Flush);
                    break;
                case 2:
                    startAttack(AttackType.Dash);
                    break;
            }
        }
    }

    private void updateState()
    {
        switch (mBossState)
        {
            case BossState.Idle:
                break;
            case BossState.Waiting:
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0)
                {
                    setBossState(BossState.Idle);
                }
                break;
            case BossState.Jumping:
                mTimeAmount += Time.deltaTime;
                // Position at the elapsed time along the projectile path from the start, using the
                // chosen velocity and the scaled gravity.
                Vector3 pos = ProjectileUtils.getProjectilePositionAtTime(mStartPos, mVelocity, mGravity, mTimeAmount);
                // Landing is detected when the path falls below the start height, which matches
                // the end point because jumpTo keeps y. The position then snaps exactly to
                // mEndPos.
                if (pos.y < mStartPos.y)
                {
                    pos = mEndPos;
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterJump, mCurrentParameters.maxTimeAfterJump);
                    setBossState(BossState.Waiting);
                }
                // Keeps the boss on its current z plane.
                pos.z = transform.position.z;
                transform.position = pos;
                break;
            case BossState.Moving:
                updateMove();

                // updateMove has already counted mTimeLeft down; the same field is then reused for
                // the wait.
                if (mTimeLeft <= 0)
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterMove, mCurrentParameters.maxTimeAfterMove);
                    setBossState(BossState.Waiting);
                }
                break;
            case BossState.Attacking:
                updateAttacking();
                break;
        }
    }

    /// <summary>
    /// Eases x from mStartPos to mEndPos by the fraction of mTimeAmount elapsed; 0.5 s left of 2 s
    /// gives t = 0.75. y and z are untouched. Callers check mTimeLeft &lt;= 0 afterwards to detect
    /// arrival, which has also switched the animation to Idle.
    /// </summary>
    private void updateMove()
    {
        mTimeLeft -= Time.deltaTime;
        Vector3 pos = transform.position;
        float t = 1.0f - Mathf.Clamp01(mTimeLeft / mTimeAmount);
        pos.x = EaseUtils.easeInOutSine(mStartPos.x, mEndPos.x, t);
        transform.position = pos;
        if (mTimeLeft <= 0)
        {
            setAnimation((int)AnimationType.Idle);
        }
    }

    /// <summary>
    /// Returns null when there are no players. Int Random.Range excludes Count, so the index always
    /// lies inside the list.
    /// </summary>
    private PlayerController getRandomPlayer()
    {
        var list = PlayerManager.getInstance().getPlayerList();
        if (list == null || list.Count <= 0)
        {
            return null;
        }

        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Aims and restarts the given wave. Without a fixed direction, it targets a random player's
    /// centre and returns without firing if there is none. Arc waves get a launch direction from
    /// the first wave config's maxVelocity and the bullet prefab's gravity.
    /// </summary>
    private void fire(BulletWaveParameter parameter)
    {
        Vector2 bulletDir = parameter.fixedDirection;
        if (!parameter.useFixedDirection)
        {
            PlayerController target = getRandomPlayer();
            if (target == null)
            {
                return;
            }
            bulletDir = (Vector2)(target.getCenterPos() - transform.position);
            if (parameter.fireInArc)
            {
                // Requires a Rigidbody2D on the bullet prefab.
                float gravity = Physics2D.gravity.y * parameter.bulletPrefab.GetComponent<Rigidbody2D>().gravityScale;
                bulletDir = ProjectileUtils.getDirectionForProjectile(bulletDir, parameter.bulletWave._wavesConfig[0].maxVelocity, gravity);
            }
            bulletDir.Normalize();
        }

        // A shot straight up or down keeps the current facing instead of taking the sign of zero.
        if (!Utils.approximately(bulletDir.x, 0))
        {
            setFacingDirection(Mathf.Sign(bulletDir.x));
        }

        parameter.bulletWave.setMainDirection(bulletDir);
        // Fires from the boss position, one unit toward negative z.
        parameter.bulletWave.setFirePos(transform.position + new Vector3(0, 0, -1));
        parameter.bulletWave._bulletOwner = this.gameObject;
        parameter.bulletWave._bulletPrefab = parameter.bulletPrefab;
        parameter.bulletWave._bulletDamage = parameter.bulletDamage;
        parameter.bulletWave.restart();

        if (parameter.fireSound != null)
        {
            AudioManager.playOneShot(parameter.fireSound, true);
        }
    }

    /// <summary>
    /// Enters Attacking, recording the previous state, and sets up the first sub-state of the
    /// chosen attack. Arcs fire at once; the others begin with a walk set by moveTo, which their
    /// update methods then advance.
    /// </summary>
    private void startAttack(AttackType type)
    {
        setBossState(BossState.Attacking);
        mAttackType = type;

        switch (type)
        {
            case AttackType.Arc:
            {
                fire(_bulletWaveArc);
                break;
            }
            case AttackType.Flush:
            {
                mFlushAttackState = FlushAttackState.MovingToPlayer;
                float flushMoveSpeed = UnityEngine.Random.Range(mCurrentParameters.minFlushMoveSpeed, mCurrentParameters.maxFlushMoveSpeed);
                PlayerController targetPlayer = getRandomPlayer();
                if (targetPlayer == null)
                {
                    return;
                }
                // The target x is clamped to the full span from the left platform's min to the
                // right platform's max.
                moveTo(Mathf.Clamp(targetPlayer.getCenterPos().x, _leftPlatformMinX, _rightPlatformMaxX), flushMoveSpeed);
                break;
            }
            case AttackType.CallPuke:
            {
                mCallPukeAttackState = CallPukeAttackState.MovingToCenter;
                moveTo(_throneX, UnityEngine.Random.Range(mCurrentParameters.minCallPukeMoveSpeed, mCurrentParameters.maxCallPukeMoveSpeed));
                break;
            }
            case AttackType.CallEnemies:
            {
                mCallEnemiesAttackState = CallEnemiesAttackState.MovingToCenter;
                moveTo(_throneX, UnityEngine.Random.Range(mCurrentParameters.minCallEnemiesMoveSpeed, mCurrentParameters.maxCallEnemiesMoveSpeed));
                break;
            }
            case AttackType.Dash:
            {
                mDashAttackState = DashAttackState.MovingToStart;
                float dashMoveSpeed = UnityEngine.Random.Range(mCurrentParameters.minDashSpeed, mCurrentParameters.maxDashSpeed);
                // Walks first to whichever outer edge is nearer. With edges at -10 and 10 and the
                // boss at -3, it walks to -10 and later dashes to 10.
                if (Mathf.Abs(transform.position.x - _leftPlatformMinX) < Mathf.Abs(transform.position.x - _rightPlatformMaxX))
                {
                    moveTo(_leftPlatformMinX, dashMoveSpeed);
                }
                else
                {
                    moveTo(_rightPlatformMaxX, dashMoveSpeed);
                }
                // Set after moveTo, which had switched the animation to Walk.
                setAnimation((int)AnimationType.Dash);
                break;
            }
        }
    }

    /// <summary>
    /// An arc finishes when its wave stops spawning; the other attacks run their own sub-state
    /// updates.
    /// </summary>
    private void updateAttacking()
    {
        switch (mAttackType)
        {
            case AttackType.Arc:
                if (!_bulletWaveArc.bulletWave.isSpawningBullets())
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterAttack, mCurrentParameters.maxTimeAfterAttack);
                    setBossState(BossState.Waiting);
                }
                break;
            case AttackType.Flush:
                updateFlushAttack();
                break;
            case AttackType.CallPuke:
                updateCallPukeAttack();
                break;
            case AttackType.CallEnemies:
                updateCallEnemiesAttack();
                break;
            case AttackType.Dash:
                updateDashAttack();
                break;
        }
    }

    /// <summary>
    /// Walks to the throne, then plays the call animation. Leaving Calling happens in
    /// onAnimationEvent, not here.
    /// </summary>
    private void updateCallPukeAttack()
    {
        switch (mCallPukeAttackState)
        {
            case CallPukeAttackState.MovingToCenter:
                updateMove();
                
                if (mTimeLeft <= 0)
                {
                    mCallPukeAttackState = CallPukeAttackState.Calling;
                    setAnimation((int)AnimationType.Call_Puke);
                }
                break;
            case CallPukeAttackState.Calling:
                break;
        }
    }

    /// <summary>
    /// Runs from the Spine event of the call animation; phase 1 does nothing. Phase 2 starts only
    /// the puke whose x is nearest a random player, over that puke's own limits. Phases 3 and 4
    /// start every puke over the combined span of all limits at one shared speed.
    /// </summary>
    private void callPuke()
    {
        switch (mPhaseState)
        {
            case PhaseState.Phase1:
                break;
            case PhaseState.Phase2:
            {
                PlayerController target = getRandomPlayer();
                if (target == null)
                {
                    return;
                }
                int pukeIndex = 0;
                // Starts from puke 0 and scans the rest from the end. Because the test is strict,
                // on a tie the puke found first keeps the choice, so index 0 beats an equally
                // close index 2.
                float minDistance = Mathf.Abs(_swampKingPukes[0].transform.position.x - target.transform.position.x);
                for (int i = _swampKingPukes.Length - 1; i > 0; --i)
                {
                    float distance = Mathf.Abs(_swampKingPukes[i].transform.position.x - target.transform.position.x);
                    if (distance < minDistance)
                    {
                        pukeIndex = i;
                        minDistance = distance;
                    }
                }

                float speed = UnityEngine.Random.Range(mCurrentParameters.minPukeMoveSpeed, mCurrentParameters.maxPukeMoveSpeed);
                _swampKingPukes[pukeIndex].startMoving(_swampKingPukes[pukeIndex]._leftLimit, _swampKingPukes[pukeIndex]._rightLimit, speed, 1);
                break;
            }
            case PhaseState.Phase3:
            case PhaseState.Phase4:
            {
                // Starting at the float extremes lets the first puke set both bounds.
                float minLimit = float.MaxValue;
                float maxLimit = float.MinValue;
                foreach (var puke in _swampKingPukes)
                {
                    minLimit = Mathf.Min(minLimit, puke._leftLimit);
                    maxLimit = Mathf.Max(maxLimit, puke._rightLimit);
                }
                float speed = UnityEngine.Random.Range(mCurrentParameters.minPukeMoveSpeed, mCurrentParameters.maxPukeMoveSpeed);
                foreach (var puke in _swampKingPukes)
                {
                    // Phase 3 passes 1 and phase 4 passes -1 as the last argument.
                    puke.startMoving(minLimit, maxLimit, speed, mPhaseState == PhaseState.Phase3 ? 1 : -1);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Walks to the throne and plays the spider call. The Spine event then spawns enemies and sets
    /// WaitingForEnemies, and only onCalledEnemiesKilled ends the attack.
    /// </summary>
    private void updateCallEnemiesAttack()
    {
        switch (mCallEnemiesAttackState)
        {
            case CallEnemiesAttackState.MovingToCenter:
                updateMove();

                if (mTimeLeft <= 0)
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterDash, mCurrentParameters.maxTimeAfterDash);
                    mCallEnemiesAttackState = CallEnemiesAttackState.CallingEnemies;
                    setAnimation((int)AnimationType.Call_Spiders);
                }
                break;
            case CallEnemiesAttackState.CallingEnemies:
                break;
            case CallEnemiesAttackState.WaitingForEnemies:
                break;
        }
    }

    /// <summary>
    /// Forces each phase 3 spawner to start.
    /// </summary>
    private void callEnemies()
    {
        foreach (var spawner in _phase3WavesSpawners)
        {
            spawner.forceStart();
        }
    }

    /// <summary>
    /// Public hook for when the called enemies are dead. It is ignored outside a phase 3 enemy call
    /// and while the boss is still walking to the throne. Otherwise it starts a puke call, even if
    /// the call animation's event has not fired yet.
    /// </summary>
    public void onCalledEnemiesKilled()
    {
        if (mPhaseState != PhaseState.Phase3 || mBossState != BossState.Attacking || mAttackType != AttackType.CallEnemies)
        {
            return;
        }

        switch (mCallEnemiesAttackState)
        {
            case CallEnemiesAttackState.MovingToCenter:
                break;
            case CallEnemiesAttackState.CallingEnemies:
            case CallEnemiesAttackState.WaitingForEnemies:
                startAttack(AttackType.CallPuke);
                break;
        }
    }

    /// <summary>
    /// Dash: walk to the nearer edge, then idle for the after-dash delay. Next, cross to the
    /// farther edge at a newly sampled speed, restarting the dash wave whenever it stops spawning.
    /// Wait once the crossing ends.
    /// </summary>
    private void updateDashAttack()
    {
        switch (mDashAttackState)
        {
            case DashAttackState.MovingToStart:
                updateMove();

                if (mTimeLeft <= 0)
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterDash, mCurrentParameters.maxTimeAfterDash);
                    mDashAttackState = DashAttackState.DelayAfterMove;

                    setAnimation((int)AnimationType.Idle);
                }
                break;
            case DashAttackState.DelayAfterMove:
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft > 0)
                {
                    return;
                }

                mDashAttackState = DashAttackState.Dashing;

                float dashMoveSpeed = UnityEngine.Random.Range(mCurrentParameters.minDashSpeed, mCurrentParameters.maxDashSpeed);
                // Picks the edge farther from where the boss stands now, which after the first
                // walk is the opposite one.
                if (Mathf.Abs(_leftPlatformMinX - transform.position.x) > Mathf.Abs(_rightPlatformMaxX - transform.position.x))
                {
                    moveTo(_leftPlatformMinX, dashMoveSpeed);
                }
                else
                {
                    moveTo(_rightPlatformMaxX, dashMoveSpeed);
                }
                break;
            case DashAttackState.Dashing:
                updateMove();

                // Restarts the wave as soon as it finishes, so bullets keep coming for the whole
                // crossing.
                if (!_bulletWaveDash.bulletWave.isSpawningBullets())
                {
                    fire(_bulletWaveDash);
                }

                if (mTimeLeft <= 0)
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterAttack, mCurrentParameters.maxTimeAfterAttack);
                    setBossState(BossState.Waiting);

                    setAnimation((int)AnimationType.Idle);
                }
                break;
        }
    }

    /// <summary>
    /// Phase 4 uses the intense wave. The same choice serves both firing and the check that the
    /// wave has finished, which keeps the two in step.
    /// </summary>
    private BulletWaveParameter getBulletWaveFlush()
    {
        if (mPhaseState == PhaseState.Phase4)
        {
            return _bulletWaveFlushIntense;
        }

        return _bulletWaveFlush;
    }

    /// <summary>
    /// Flush: walk to the clamped player x, then pause for the after-dash delay. Fire the flush
    /// wave with its animation, then wait once the wave stops spawning.
    /// </summary>
    private void updateFlushAttack()
    {
        switch (mFlushAttackState)
        {
            case FlushAttackState.MovingToPlayer:
                updateMove();

                if (mTimeLeft <= 0)
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterDash, mCurrentParameters.maxTimeAfterDash);
                    mFlushAttackState = FlushAttackState.DelayAfterMove;
                }
                break;
            case FlushAttackState.DelayAfterMove:
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0)
                {
                    fire(getBulletWaveFlush());
                    mFlushAttackState = FlushAttackState.Flushing;
                    setAnimation((int)AnimationType.Flush);
                }
                break;
            case FlushAttackState.Flushing:
                if (!getBulletWaveFlush().bulletWave.isSpawningBullets())
                {
                    mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterAttack, mCurrentParameters.maxTimeAfterAttack);
                    setBossState(BossState.Waiting);
                }
                break;
        }
    }

    /// <summary>
    /// Sets up a jump to xPos at the current height. It scans speeds from min to max jump velocity
    /// in tenths of the range, so 10 to 20 tries 10, 11, 12 and so on. It keeps the first speed for
    /// which ProjectileUtils finds a direction; if none works, it uses the 45-degree launch at max
    /// velocity.
    /// </summary>
    private void jumpTo(float xPos)
    {
        // Resets the elapsed time that the Jumping branch of updateState adds to.
        mTimeAmount = 0.0f;
        mStartPos = transform.position;
        mEndPos = new Vector2(xPos, transform.position.y);

        Vector2 offset = mEndPos - mStartPos;
        mVelocity = new Vector2(0.7f * Mathf.Sign(xPos - transform.position.x), 0.7f) * mCurrentParameters.maxJumpVelocity;

        const float step = 0.1f;
        float velStep = (mCurrentParameters.maxJumpVelocity - mCurrentParameters.minJumpVelocity) * step;
        Vector2 velocityDir;
        for (float velocity = mCurrentParameters.minJumpVelocity; velocity <= mCurrentParameters.maxJumpVelocity; velocity += velStep)
        {
            if (!ProjectileUtils.getDirectionForProjectile(offset, velocity, mGravity, out velocityDir))
            {
                continue;
            }

            mVelocity = velocityDir * velocity;
            break;
        }

        setFacingDirection(Mathf.Sign(mVelocity.x));
        setAnimation((int)AnimationType.Jump);
    }

    /// <summary>
    /// Sets a walk along x at constant speed. The duration is distance over speed, so x 2 to 8 at
    /// speed 3 takes 2 s, and updateMove eases across it. The boss faces the target and plays Walk.
    /// </summary>
    private void moveTo(float xPos, float speed)
    {
        mStartPos = transform.position;
        mEndPos = new Vector2(xPos, transform.position.y);

        mTimeAmount = Mathf.Abs(mEndPos.x - mStartPos.x) / speed;
        mTimeLeft = mTimeAmount;

        setFacingDirection(Mathf.Sign(mEndPos.x - mStartPos.x));
        setAnimation((int)AnimationType.Walk);
    }

    /// <summary>
    /// Side 0 picks left or right by the sign of a random float. Mathf.Sign returns 1 for zero, so
    /// side becomes -1 or 1. The x is then drawn from that platform's range.
    /// </summary>
    private float getRandomPlatformPosition(int side = 0)
    {
        if (side == 0)
        {
            side = Mathf.RoundToInt(Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f)));
        }

        if (side < 0)
        {
            return UnityEngine.Random.Range(_leftPlatformMinX, _leftPlatformMaxX);
        }

        return UnityEngine.Random.Range(_rightPlatformMinX, _rightPlatformMaxX);
    }

    /// <summary>
    /// Public entry point that starts the fight. Repeat calls are ignored because the phase is no
    /// longer Idle. The boss jumps to a random platform and the health bar is shown.
    /// </summary>
    public void awake()
    {
        if (mPhaseState != PhaseState.Idle)
        {
            return;
        }

        setPhase(PhaseState.Appearing);
        setBossState(BossState.Jumping);
        jumpTo(getRandomPlatformPosition());
        if (mHealthBarObj != null)
        {
            mHealthBarObj.SetActive(true);
        }
    }

    /// <summary>
    /// Updates the bar and can advance at most one phase per hit. With the default thresholds, a
    /// hit from 80% to 40% moves phase 1 to 2 only. The next hit moves to phase 3, since 0.4 is at
    /// or below 0.5.
    /// </summary>
    public override void dealDamage(int damage)
    {
        base.dealDamage(damage);

        // Stops here whenever the base call has left the boss not Living.
        if (mLifeState != LifeState.Living)
        {
            return;
        }

        // Both casts avoid integer division.
        var percentageLeft = (float)getLifeLeft() / (float)Life;
        if (mHealthBar != null)
        {
            mHealthBar.setValue(percentageLeft);
        }

        switch (mPhaseState)
        {
            case PhaseState.Phase1:
                if (percentageLeft <= _phase1Life)
                {
                    setPhase(PhaseState.Phase2);
                }
                break;
            case PhaseState.Phase2:
                if (percentageLeft <= _phase2Life)
                {
                    setPhase(PhaseState.Phase3);
                }
                break;
            case PhaseState.Phase3:
                if (percentageLeft <= _phase3Life)
                {
                    setPhase(PhaseState.Phase4);
                }
                break;
        }
    }

    /// <summary>
    /// No damage is taken before the fight or during the entry jump. In a fighting phase, the boss
    /// can be hit whenever its state is not Idle.
    /// </summary>
    public override bool isVulnerable()
    {
        switch (mPhaseState)
        {
            case PhaseState.Idle:
            case PhaseState.Appearing:
                return false;
            default:
                return mBossState != BossState.Idle;
        }
    }

    /// <summary>
    /// Notifies each puke, fires the finish trigger if one is set, and slides the health bar up 5
    /// units over half a second.
    /// </summary>
    protected override void die()
    {
        base.die();

        foreach (var puke in _swampKingPukes)
        {
            puke.onBossDied();
        }

        if (_onFinishTrigger != null)
        {
            _onFinishTrigger.trigger();
        }
        
        iTween.MoveBy(mHealthBarObj, iTween.Hash("amount", new Vector3(0, 5.0f, 0), "time", 0.5f, "easetype", iTween.EaseType.easeInSine));
    }

    /// <summary>
    /// Looping animations are left running; any one-shot animation returns to Idle when it
    /// completes.
    /// </summary>
    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).loop)
        {
            return;
        }

        setAnimation((int)AnimationType.Idle);
    }

    /// <summary>
    /// Acts on any Spine event while attacking, without reading the event's data. A puke call
    /// performs the call and switches to Waiting with the after-attack delay. An enemy call spawns
    /// the enemies and waits for onCalledEnemiesKilled. Other attacks ignore events.
    /// </summary>
    void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (mBossState != BossState.Attacking)
        {
            return;
        }

        switch (mAttackType)
        {
            case AttackType.CallPuke:
                callPuke();

                mTimeLeft = UnityEngine.Random.Range(mCurrentParameters.minTimeAfterAttack, mCurrentParameters.maxTimeAfterAttack);
                setBossState(BossState.Waiting);
                break;
            case AttackType.CallEnemies:
                callEnemies();
                mCallEnemiesAttackState = CallEnemiesAttackState.WaitingForEnemies;
                break;
        }
    }

    /// <summary>
    /// Idle, Walk and Dash loop. The rest play once, so onAnimationComplete returns them to Idle.
    /// </summary>
    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Idle:
            case AnimationType.Walk:
            case AnimationType.Dash:
                return true;
            case AnimationType.Jump:
            case AnimationType.Flush:
            case AnimationType.Call_Puke:
            case AnimationType.Call_Spiders:
            case AnimationType.Death:
                return false;
        }

        return false;
    }
}
