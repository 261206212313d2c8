/*
 * Drives a scripted platform enemy through a fixed sequence: it slides in on a rail, moves to the
 * player's platform, falls and crashes, and only then can be shot down. External scripts call
 * appear, moveToPlayer and fall in that order. The iTween "oncomplete" callbacks chain the
 * movement steps and fire ScriptTriggers as each step ends. mPlatformState gates movement, damage,
 * healing and vulnerability, and mCameraObj is a shared camera anchor that several steps
 * reposition. Once destroyed, the platform breaks into physics blocks, kills its attached spitters
 * and returns the camera to the player platform.
 */
using UnityEngine;
using System;

public class PreludeEnemyPlatform : Enemy
{
    public AudioClip        _crashSound;
    public AudioClip        _railSound;

    public float            _moveSpeed;
	public float		    _targetX;
    public float            _cameraTargetZoom;

    public float            _fallTime;
    public float            _fallTargetX;

    public float            _crashTime;
    public float            _crashShakeAmount;
    public int              _crashGibsCount;

    public int              _explosionGibsCount;
    public Vector2          _explosionMinForce;
    public Vector2          _explosionMaxForce;
    public float            _explosionMinTorque;
    public float            _explosionMaxTorque;
    public float            _explosionDisplayTime;
    public GameObject       _explosionParticlesPrefab;

    public float            _explosionCameraShakeAmount;
    public float            _explosionCameraShakeTime;

    public GameObject       _bulletHitParticlesPrefab;

    public ParticleSystem[] _sparklesParticles;
    public PreludeSpitterArc[]  _spitterArcEnemies;
    public PreludeWaveSpitter _spitterBoss;

    public GameObject[]     _blocks;
    public GameObject       _playerPlatform;

	public ScriptTrigger    _onPlatformReachedTrigger;
	public ScriptTrigger    _onPlatformReachedPlayerTrigger;
    public ScriptTrigger    _afterPlatformFinishedTrigger;

    enum PlatformState
    {
        Waiting,
        Moving,
        InPlace,
        Falling,
        Crashing,
        Done,
    }
    PlatformState           mPlatformState;

    GameObject              mCameraObj;
    float                   mTimeLeft;
    Vector3                 mStartPos;
    Vector3                 mEndPos;
    AudioSource             mRailLoopSource;

    protected override void Awake()
    {
        base.Awake();

        // Blocks stay hidden until playDeadAnimation turns them into flying debris.
        foreach (GameObject block in _blocks)
        {
            block.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();

        mPlatformState          = PlatformState.Waiting;
        // Play followed at once by Pause leaves the loop ready, so appear only needs UnPause to
        // start the rail sound.
        mRailLoopSource         = AudioManager.createLoopedSource(_railSound);
        mRailLoopSource.Play();
        mRailLoopSource.Pause();
    }

    protected override void OnDestroy()
    {
        // fall may already have released this source, so the null check keeps it from being
        // stopped or destroyed twice.
        if (mRailLoopSource != null)
        {
            mRailLoopSource.Stop();
            AudioManager.destroyLoopedSource(mRailLoopSource);
            mRailLoopSource = null;
        }

        base.OnDestroy();
    }
    #region Update & state changes

    protected override void updateLiving()
    {
        switch (mPlatformState)
        {
            case PlatformState.Waiting:
                {
                }
                break;
            
            case PlatformState.Moving:
                {
                }
                break;

            case PlatformState.InPlace:
                {
                }
                break;

            // Only Falling does work here; movement in the other states is driven by iTween
            // callbacks. Crashing has no case and waits for onCrashDone.
            case PlatformState.Falling:
                {
                    mTimeLeft -=Time.deltaTime;

                    // factor runs from 0 to 1 as mTimeLeft drops; with _fallTime 2, after 0.5 s
                    // mTimeLeft is 1.5 and factor is 0.25.
                    float factor    = (1f - Mathf.Clamp01(mTimeLeft / _fallTime));

                    Vector3 dir     = transform.position;
                    // Each axis uses a different curve, so the drift sideways starts gently while
                    // the drop speeds up sharply, giving a falling arc.
                    dir.x           = EaseUtils.easeInSine(mStartPos.x, mEndPos.x, factor);
                    dir.y           = EaseUtils.easeInExpo(mStartPos.y, mEndPos.y, factor);
                    dir.z           = Mathf.Lerp(mStartPos.z, mEndPos.z, factor);

                    transform.position = dir;

                    // crash changes the state to Crashing, so this branch runs only once.
                    if (mTimeLeft <= 0)
                    {
                        crash();
                    }
                }
                break;

            case PlatformState.Done:
                {
                }
                break;
        }        
    }

    protected override void updateDying()
    {
        // Counts down the _explosionDisplayTime that playDeadAnimation stores in mTimeLeft, so the
        // explosion stays in view before the camera returns.
        mTimeLeft -=Time.deltaTime;
        if (mTimeLeft <= 0)
        {
            CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
    		cameraFollow.setFollowTarget(_playerPlatform.transform);
            cameraFollow.setTargetZoom(cameraFollow.originalZoomFactor);

            // Setting Dead here, and not earlier, holds the dying phase open for the whole display
            // time.
            mLifeState = Enemy.LifeState.Dead;

            if (_afterPlatformFinishedTrigger != null)
            {
                _afterPlatformFinishedTrigger.trigger();
            }
        }
    }
    #endregion

    #region Smalene tal

    /// <summary>
    /// The first leg goes only to the midpoint between _targetX and the player platform;
    /// onMidPlatformReached then eases the rest of the way. With the player at x 0 and _targetX 10,
    /// this leg stops at x 5.
    /// </summary>
    public void appear()
    {
        Vector3 targetPos   = transform.position;
        targetPos.x         = (_targetX + _playerPlatform.transform.position.x) * 0.5f;
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _moveSpeed, "easetype", iTween.EaseType.linear, "oncomplete", "onMidPlatformReached"));

        mRailLoopSource.UnPause();
    }

	private void onMidPlatformReached()
	{
        Vector3 targetPos   = transform.position;
        targetPos.x         = _targetX;
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _moveSpeed, "easetype", iTween.EaseType.easeOutSine, "oncomplete", "onPlatformReached"));

        // mCameraObj is created here, so moveToPlayer and fall depend on this step having already
        // run.
        mCameraObj      = new GameObject();
        targetPos       = _playerPlatform.transform.position;
        targetPos.x     = (_targetX + targetPos.x) * 0.5f;
        // The anchor sits a quarter of the way up from the player platform toward this platform.
        // With the player at y 0 and this platform at y 4, it is placed at y 1.
        targetPos.y     = targetPos.y + (transform.position.y - targetPos.y) * 0.25f;
        mCameraObj.transform.position = targetPos;

		CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
		cameraFollow.setFollowTarget(mCameraObj.transform);
        cameraFollow.setTargetZoom(_cameraTargetZoom);
	}

    private void onPlatformReached()
    {
        mPlatformState = PlatformState.InPlace;

        if (_onPlatformReachedTrigger != null)
        {
            _onPlatformReachedTrigger.trigger();
        }
    }

    public void moveToPlayer()
    {
        Vector3 targetPos   = transform.position;
        targetPos.x         = _playerPlatform.transform.position.x;
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _moveSpeed, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "onPlayerPlatformReached"));

        // Only the anchor's x is moved onto the player platform; its height from
        // onMidPlatformReached is kept.
        targetPos           = mCameraObj.transform.position;
        targetPos.x         = _playerPlatform.transform.position.x;
        mCameraObj.transform.position = targetPos;
    }

    private void onPlayerPlatformReached()
	{
        if (_onPlatformReachedPlayerTrigger != null)
        {
            _onPlatformReachedPlayerTrigger.trigger();
        }
	}

    public void fall()
    {
        // The rail sound is released for good here, since no later state moves along the rail.
        if (mRailLoopSource != null)
        {
            mRailLoopSource.Stop();
            AudioManager.destroyLoopedSource(mRailLoopSource);
            mRailLoopSource = null;
        }

        mPlatformState  = PlatformState.Falling;
        mTimeLeft       = _fallTime;
        mStartPos       = transform.position;
        // The fall ends at the player platform's height and depth, at x _fallTargetX.
        mEndPos         = new Vector3(_fallTargetX, _playerPlatform.transform.position.y, _playerPlatform.transform.position.z);

        Vector3 targetPos   = _playerPlatform.transform.position;
        // The camera anchor is placed midway between the player platform and the landing x, so
        // both stay framed during the fall.
        targetPos.x         = (targetPos.x + mEndPos.x) * 0.5f;
        mCameraObj.transform.position = targetPos;
    }

    private void crash()
    {
        mPlatformState  = PlatformState.Crashing;

        foreach (ParticleSystem sparkle in _sparklesParticles)
        {
            sparkle.enableEmission = true;
        }

        // iTween shakes the platform for _crashTime, then onCrashDone runs.
        iTween.ShakePosition(gameObject, iTween.Hash("time", _crashTime, "amount", new Vector3(_crashShakeAmount, _crashShakeAmount, 0), "oncomplete", "onCrashDone"));

		tk2dSprite sprite = _renderObject.GetComponent<tk2dSprite>();
        // The broken look is chosen by name: the current sprite's name with "_broken" added.
        sprite.SetSprite(sprite.GetCurrentSpriteDef().name + "_broken");

        launchGibs(_crashGibsCount);

        AudioManager.playOneShot(_crashSound, true);
    }

    private void onCrashDone()
    {
        // The shake leaves the platform offset, so it is snapped back to its exact landing point.
        transform.position  = mEndPos;

        mPlatformState      = PlatformState.Done;

        foreach (PreludeSpitterArc enemy in _spitterArcEnemies)
        {
            CircleCollider2D playerDetect = enemy._playerDetect.GetComponent<CircleCollider2D>();
            // Every attached spitter gets a detection radius of 100 once the platform has landed.
            playerDetect.radius     = 100;
        }
    }
    #endregion

    #region Damage & death

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        // Before Done, bullets do no damage and only play the invulnerable hit sound.
        switch (mPlatformState)
        {
            case PlatformState.Done:
            {
                if (mLifeState == LifeState.Living && !mShouldDestroy && mInitialized)
                {
                    dealDamage(damage);

                    // Hit particles appear only if the shot did not kill it; a killing shot leaves
                    // the effects to the death code.
                    if (mLifeState == LifeState.Living)
                    {
                        Vector2 unitVector   = bulletPosition - getCenter();
                        // The particle angle points away from the center. A bullet straight above
                        // gives atan2 of 90°, minus 90 is 0, so no rotation.
                        float angle         = Mathf.Atan2(unitVector.y, unitVector.x) * Mathf.Rad2Deg - 90;

                        GameObject hitParticlesGo = (GameObject)Instantiate(_bulletHitParticlesPrefab);
                        hitParticlesGo.transform.position   = bulletPosition + new Vector3(0, 0, -0.5f);
                        hitParticlesGo.transform.Rotate(new Vector3(0, 0, angle), Space.World);
                    }
                }
            }
            break;

            default:
            {
                AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition, true);
            }
            break; 
        }
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider)
    {
        onBulletHit(bullet.Owner, bullet.transform.position, bullet.Damage, collider);
    }

    public override void onScreamReached(PlayerController sender)
    {
    }


    /// <summary>
    /// Health changes are ignored until the platform is Done, matching isVulnerable.
    /// </summary>
    public override void onHealthGiven(int amount)
    {
        switch (mPlatformState)
        {
            case PlatformState.Done:
            {
                base.onHealthGiven(amount);
            }
            break;
        }
    }

    public override void onHealthTaken(int amount)
    {
        switch (mPlatformState)
        {
            case PlatformState.Done:
            {
                base.onHealthTaken(amount);
            }
            break;
        }
    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();

        // The spitters and the boss are told first, then the platform's sprite is hidden and
        // replaced by the loose blocks.
        foreach (PreludeSpitterArc spitter in _spitterArcEnemies)
        {
            spitter.kill(DamageReceiver.KillReason.Normal);
        }

        foreach (ParticleSystem sparkle in _sparklesParticles)
        {
            sparkle.enableEmission = false;
        }

        _spitterBoss.onPlatformDestroyed();

		_renderObject.SetActive(false);

        float platformX     = transform.position.x;
        foreach (GameObject block in _blocks)
        {
            block.SetActive(true);

            Rigidbody2D rigidbody   = block.AddComponent<Rigidbody2D>();

            // Horizontal force is scaled by each block's offset from the platform center, so
            // blocks on opposite sides fly apart and blocks near the center barely move sideways.
            float blockDeltaX       = block.transform.position.x - platformX;
            Vector2 force           = new Vector2(UnityEngine.Random.Range(_explosionMinForce.x, _explosionMaxForce.x) * blockDeltaX,
                                                  UnityEngine.Random.Range(_explosionMinForce.y, _explosionMaxForce.y));
            rigidbody.AddForce(force);        
            rigidbody.AddTorque(UnityEngine.Random.Range(_explosionMinTorque, _explosionMaxTorque));
        }

        launchGibs(_explosionGibsCount);

        Vector3 pos         = transform.position;
        // The particles are spawned 0.2 units closer to the camera so they draw in front of the
        // platform.
        pos.z              -= 0.2f;
        GameObject.Instantiate(_explosionParticlesPrefab, pos, _explosionParticlesPrefab.transform.rotation);

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(_explosionCameraShakeTime, Vector2.one * _explosionCameraShakeAmount);

        mTimeLeft = _explosionDisplayTime;
    }

    /// <summary>
    /// Always false, so the platform object is kept in the scene after death.
    /// </summary>
    public override bool shouldDestroy()
    {
        return false;
    }

    public override bool blocksView()
    {
        return true;
    }

    public override bool isVulnerable()
    {
        return mPlatformState == PlatformState.Done;
    }


    public override Vector3 getCenter()
    {
        return transform.position;
    }

    /// <summary>
    /// Left empty so the base class launches no gibs of its own; gibs come only from
    /// launchGibs(int) with a set count.
    /// </summary>
    protected override void launchGibs()
    {
    }

    /// <summary>
    /// Spreads count gib launchers evenly across the collider's width less 0.2, each at the center
    /// of its slot. With a width of 2.2 and count 4, the usable width is 2 and the spacing 0.5, so
    /// launchers sit at offsets -0.75, -0.25, 0.25 and 0.75 from the center. With count 0 the loop
    /// does not run.
    /// </summary>
    private void launchGibs(int count)
    {
        Vector2 colliderSize = Utils.getColliderSize(mMainCollider);
        float width         = colliderSize.x - 0.2f;
        Vector3 launchPos   = getCenter();
        launchPos.x        -= width * 0.5f;

        float deltaX        = width / count;
        launchPos.x        += (deltaX * 0.5f);

        for (int i = 0; i < count; ++i)
        {
            GameObject instance         = (GameObject)Instantiate(_gibLauncher, launchPos, Quaternion.identity);
            GibsLauncher gibsLauncher   = instance.GetComponent<GibsLauncher>();
            gibsLauncher.launchGibs();

            launchPos.x                += deltaX;
        }
    }
    #endregion
}
