/*
 * Plays a cutscene in which a missile lands and breaks open into a store. showCutscene shows
 * cinematic bars, freezes player movement and forces the camera trigger. Once the bars are in
 * place, onBarAppeared starts the "store_missile" animation and the looping missile sound. smash
 * swaps the missile for the store and its physics parts, pushes them apart, shakes the camera and
 * plays the explosion. onAnimationFinished removes the bars, gives back movement and camera
 * settings, opens a dialogue and activates the persistent controller.
 */
using UnityEngine;

public class StoreMissileLanding : MonoBehaviour
{
    public AudioClip _missileLoopSound;
    public AudioClip _missileExplosionSound;
    public Animator _animator;
    public CameraAreaTrigger _cameraTrigger;

    public GameObject _smashParticles;
    public ParticleSystem _engineParticles;

    public GameObject _renderObject;
    public GameObject _storePartsObject;
    public GameObject _storeObject;
    public Rigidbody2D _leftSide;
    public Rigidbody2D _rightSide;
    public Rigidbody2D _thrust;
    public Vector2 _leftForce;
    public Vector2 _rightForce;
    public Vector2 _thrustForce;
    public float _thrustTorque;
    public float _centerPositionYOffset;

    public float CameraShakeTime;
    public float CameraShakeAmount;
    public float VibrationAmount;

    public float DirectMoveSpeed;

    public string DialogueId;

    public PersistentController _perstistentController;

    private CinematicBars mCinematicBars;
    private AudioSource mMissileLoopSource;

    private void Awake()
    {
        _animator.enabled = false;
    }

    private void Start()
    {
        _smashParticles.SetActive(false);
        // The looped source is created once and stopped at once, so it can be started with the
        // animation; OnDestroy releases it.
        mMissileLoopSource = AudioManager.createLoopedSource(_missileLoopSound);
        mMissileLoopSource.Stop();
    }

    private void OnDestroy()
    {
        AudioManager.destroyLoopedSource(mMissileLoopSource);
    }

    public void showCutscene()
    {
        GameObject obj = new GameObject();
        // A new empty GameObject is created to hold the bars for each cutscene.
        mCinematicBars = obj.AddComponent<CinematicBars>();
        mCinematicBars.OnBarAppeared += onBarAppeared;
        mCinematicBars.appear();
        // The second argument stays true here and when movement is restored; only the first flag
        // is toggled.
        PlayerManager.getInstance().setPlayersMovement(false, true);
        _cameraTrigger.forceTrigger();
    }

    private void onBarAppeared()
    {
        _animator.enabled = true;
        _animator.Play("store_missile");
        mMissileLoopSource.Play();
    }

    public void smash()
    {
        _renderObject.SetActive(false);
        _smashParticles.SetActive(true);
        _engineParticles.enableEmission = false;
        _storeObject.SetActive(true);
        _storePartsObject.SetActive(true);
        // Both side pieces are pushed at one point midway between them, raised by
        // _centerPositionYOffset, and the z value is dropped. Example: sides at x=-1 and x=3 on
        // y=0 with an offset of 0.5 give (1, 0.5).
        Vector2 centerPosition = (_rightSide.transform.position + _leftSide.transform.position) * 0.5f;
        centerPosition.y += _centerPositionYOffset;
        _leftSide.AddForceAtPosition(_leftForce, centerPosition);
        _rightSide.AddForceAtPosition(_rightForce, centerPosition);
        _thrust.AddForce(_thrustForce);
        _thrust.AddTorque(_thrustTorque);

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraZoomShake(CameraShakeTime, CameraShakeAmount);
        VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, VibrationAmount, CameraShakeTime);

        // The loop is stopped before the one-shot explosion, so the two do not overlap.
        mMissileLoopSource.Stop();
        AudioManager.playOneShot(_missileExplosionSound, true);
    }

    public void onAnimationFinished()
    {
        mCinematicBars.disappear();
        mCinematicBars = null;
        PlayerManager.getInstance().setPlayersMovement(true, true);
        DialogueManager.getInstance().createDialogue(DialogueId);
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        // Zoom, centre, offset and zoom speed go back to the camera's original values, but the
        // move speed is set to DirectMoveSpeed.
        cameraFollow.setTargetZoom(cameraFollow.originalZoomFactor);
        cameraFollow.unsetFixedCenter();
        cameraFollow.setOffset(cameraFollow.originalOffset);
        cameraFollow.setZoomSpeed(cameraFollow._zoomSpeed);
        cameraFollow.setMoveSpeed(DirectMoveSpeed, false);
        _perstistentController.activate();
    }
}
