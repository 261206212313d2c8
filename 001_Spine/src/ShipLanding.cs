/*
 * Runs the ship landing cutscene at level start and its aftermath. Start takes one of two paths
 * from the spawn point: at the start spawn the ship stays Waiting, and at any other spawn
 * everything is placed straight into its landed state. While Waiting, frameUpdate calls
 * initialize, which waits out a short countdown, then starts the animator and disables the
 * players. The public methods then switch particles, kill frogs, shake the camera and give control
 * back as the landing goes on. OnShipStopped starts a delay, after which onShipDone hides the
 * ship's front and moves the coins to their landed depth.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipLanding : UpdatableObject
{
    public float BeforeLandingCoinsZ = -0.7f;
    public float AfterLandingCoinsZ = -0.1f;
    public float InitialCameraZoom = 0.35f;
    public float FinalCameraZoom = 0.7f;
    public Vector3 _finalShipPosition = new Vector3(9.308341f, 4.521509f, 0.3f);

    public float CameraJetShakeTime = 0.3f;
    public float CameraJetShakeAmount = 0.2f;
    public float JetVibrationAmount = 0.4f;

    public float CameraLandingShakeTime = 0.5f;
    public float CameraLandingShakeAmount = 0.3f;
    public float LandingVibrationAmount = 0.8f;

    public float DelayBeforeFrontHide = 1.0f;

    public AudioClip _shipAnimationSound;
    public Animator _animator;

    public GameObject _frontShipObject;
    public ParticlesController _engineParticlesUp;
    public ParticlesController _engineParticlesDown;
    public ParticlesController _grassParticles;
    public ParticlesController _landParticles;

    public FrogJumper[] _jetFrogs;
    public FrogJumper[] _afterFrogsLeft;
    public FrogJumper[] _afterFrogsRight;

    public string _dialogueId;
    public string _objectiveId;
    public string _bossMapName;

    enum ShipState
    {
        Waiting = 0,
        Animating,
        DelayBeforeFinish,
        Done,
    }

    private ShipState mShipState;
    private bool mShipInitialized;
    /// <summary>
    /// Starts at a hundredth of a second, so initialize waits at least one frame's worth of time.
    /// OnShipStopped reuses it as the front-hide delay.
    /// </summary>
    private float mTimeLeft = 0.01f;

    protected override void Awake()
    {
        base.Awake();
        // The animator stays off until initialize runs, so the landing does not play early, and on
        // the landed path it never plays.
        _animator.enabled = false;
    }

    protected override void Start()
    {
        mPriority = -1;
        base.Start();
        _engineParticlesDown.gameObject.SetActive(true);
        // Any spawn other than the start spawn means the landing is already over. Particles are
        // activated and then stopped, the zoom is set to its final value, the ship is moved to its
        // landed position and the frogs are removed without coins.
        if (SpawnManager.getInstance().getSpawnPointId() != "start_spawn")
        {
            CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
            _engineParticlesUp.gameObject.SetActive(true);
            _grassParticles.gameObject.SetActive(true);
            _landParticles.gameObject.SetActive(true);

            _engineParticlesUp.stopEmitting();
            _engineParticlesDown.stopEmitting();
            _grassParticles.stopEmitting();
            _landParticles.stopEmitting();
            cameraFollow.setOriginalZoom(FinalCameraZoom);
            cameraFollow.setTargetZoom(FinalCameraZoom);
            transform.position = _finalShipPosition;
            killFrogs(_jetFrogs, false);
            killFrogs(_afterFrogsLeft, false);
            killFrogs(_afterFrogsRight, false);
            _frontShipObject.SetActive(false);

            mShipInitialized = true;
            mShipState = ShipState.Done;
            fixCoinsZ(AfterLandingCoinsZ);
        }
        else
        {
            mShipState = ShipState.Waiting;
            // Coins sit at the pre-landing depth until onShipDone moves them to
            // AfterLandingCoinsZ.
            fixCoinsZ(BeforeLandingCoinsZ);
        }
    }

    public override void fixedUpdate()
    {
    }

    public override void frameUpdate()
    {
        switch (mShipState)
        {
            case ShipState.Waiting:
                if (!mShipInitialized)
                {
                    // initialize counts mTimeLeft down every frame and does its setup only once
                    // the countdown reaches zero; it then switches the state to Animating.
                    initialize();
                }
                break;

            case ShipState.Animating:
                break;

            case ShipState.DelayBeforeFinish:
                // Example: with DelayBeforeFrontHide 1.0 at 60 fps, about 60 frames pass before
                // onShipDone runs.
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0)
                {
                    onShipDone();
                }
                break;

            case ShipState.Done:
                break;
        }
    }

    private void initialize()
    {
        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft > 0)
        {
            return;
        }
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        AudioManager.playOneShot(_shipAnimationSound, true);
        cameraFollow.setOriginalZoom(InitialCameraZoom);
        cameraFollow.setTargetZoom(InitialCameraZoom);
        _animator.enabled = true;
        _grassParticles.gameObject.SetActive(false);
        _landParticles.gameObject.SetActive(false);
        _engineParticlesUp.gameObject.SetActive(false);
        // Players stay disabled for the whole animation; OnShipStopped enables them again.
        PlayerManager.getInstance().setPlayersEnabled(false, false);
        // Marks the current level's map section as the ship cell.
        MapManager.getInstance().addSectionType(LevelManager.getInstance().getCurrentLevelName(), MapManager.CellType.Ship);
        mShipInitialized = true;
        mShipState = ShipState.Animating;
    }

    private void killFrogs(FrogJumper[] frogs, bool dropCoins)
    {
        foreach (FrogJumper frog in frogs)
        {
            if (!dropCoins)
            {
                // Without drops, a frog's max coin value is set to 0 and its death sound is
                // cleared, so it dies with no reward and no sound.
                frog.setMaxCoinValue(0);
                frog._deathSound = null;
            }
            frog.kill(DamageReceiver.KillReason.Normal);
        }
    }

    public void TrustParticleOff()
    {
        // Stops the lower engine emission and drops the reference to those particles.
        _engineParticlesDown.enableEmission(false);
		_engineParticlesDown = null;
    }

    public void TrustParticleBoom()
    {
        _engineParticlesUp.gameObject.SetActive(true);
        _engineParticlesUp.enableEmission(true);
        _engineParticlesUp.play();
    }

    public void TrustParticleGround()
    {
        _grassParticles.gameObject.SetActive(true);
        _grassParticles.enableEmission(true);
        _grassParticles.play();
    }

    public void StartLandingParticles()
    {
        _landParticles.gameObject.SetActive(true);
        _landParticles.play();
    }

    public void OnShipLanded()
    {
        _grassParticles.enableEmission(false);
    }

    public void OnShipStopped()
    {
        PlayerManager.getInstance().setPlayersEnabled(true, true);
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.setTargetZoom(FinalCameraZoom);
        _animator.enabled = false;
        DialogueManager.getInstance().createDialogue(_dialogueId);
        ObjectivesManager.getInstance().setCurrentObjectiveId(_objectiveId);
        MapManager.getInstance().addSectionType(_bossMapName, MapManager.CellType.Objective);
        // Switches to the delayed finish; frameUpdate counts mTimeLeft down from
        // DelayBeforeFrontHide.
        mShipState = ShipState.DelayBeforeFinish;
        mTimeLeft = DelayBeforeFrontHide;
    }

    public void KillJetFrogs()
    {
        killFrogs(_jetFrogs, true);
        foreach (var frog in _afterFrogsLeft)
        {
            // The surviving frogs jump apart: the left group uses 1 and the right group uses -1.
            frog.forceJump(1);
        }
        foreach (var frog in _afterFrogsRight)
        {
            frog.forceJump(-1);
        }
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        // The jet moment uses a zoom shake. The landing below uses a positional shake with equal x
        // and y amounts.
        cameraFollow.addCameraZoomShake(CameraJetShakeTime, CameraJetShakeAmount);
        VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, JetVibrationAmount, CameraJetShakeTime);
    }

    public void KillAfterFrogs()
    {
        killFrogs(_afterFrogsLeft, true);
        killFrogs(_afterFrogsRight, true);
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(CameraLandingShakeTime, Vector2.one * CameraLandingShakeAmount);
        VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, LandingVibrationAmount, CameraLandingShakeTime);
    }

    private void onShipDone()
    {
        _frontShipObject.SetActive(false);
        fixCoinsZ(AfterLandingCoinsZ);
        mShipState = ShipState.Done;
    }

    private void fixCoinsZ(float z)
    {
        // Existing coins come from UpdateManager, whose list also includes objects still waiting
        // to be added. The same z is stored on CoinManager too.
        List<Coin> coins = UpdateManager.getInstance().getAllObjects<Coin>();
        foreach (var coin in coins)
        {
            Vector3 p = coin.transform.position;
            p.z = z;
            coin.transform.position = p;
        }
        CoinManager.getInstance().zPosition = z;
    }

    public override bool shouldDestroy()
    {
        // The UpdateManager never destroys the ship.
        return false;
    }
}
