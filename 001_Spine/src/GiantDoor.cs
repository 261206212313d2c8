/*
 * Runs a large two-leaf door unlocked by the player holding the orb key with the matching id. It
 * moves through Closed, Unlocking, DelayBeforeOpen, Shaking, Opening and Open. iTween flight and
 * completion callbacks drive the first step, and timers counted down by Time.deltaTime in
 * fixedUpdate drive the rest. The unlocked flag is saved under "giant_door_unlocked_" plus
 * _doorId, so on later loads Start places the leaves straight in their open positions.
 */
using UnityEngine;

public class GiantDoor : Door {
    public string _doorId;
    public PlayerDetect _playerDetectPlace;

    public float InitialCameraShakeAmount;
    public float OpeningCameraShakeAmount;
    public float DelayBeforeOpen;
    public float ShakeTimeBeforeOpen;
    public float OpeningTime;
    public float FlyingTime;

    public GameObject _leftDoor;
    public GameObject _rightDoor;
    public GameObject _keyhole;
    public GameObject _doorOrb;

    public GameObject _orbPlaceParticlesPrefab;
    public GameObject _lockedNode;
    public GameObject _unlockedNode;

    public float _doorMoveDistance;

    private DoorState mDoorState;
    private enum DoorState { Closed, Unlocking, DelayBeforeOpen, Shaking, Opening, Open };

    private float mTimeLeft;

    protected override void Start() {
        base.Start();

        // A stored value of 0, or no stored value, means the door is still locked.
        bool isUnlocked = SaveManager.getInstance().getInt("giant_door_unlocked_" + _doorId, 0) != 0;

        if (isUnlocked) {
            // The leaves are offset directly by _doorMoveDistance, the same total distance open
            // slides them with iTween.
            Vector3 pos = _leftDoor.transform.position;
            pos.x -= _doorMoveDistance;
            _leftDoor.transform.position = pos;

            pos = _rightDoor.transform.position;
            pos.x += _doorMoveDistance;
            _rightDoor.transform.position = pos;

            _doorOrb.SetActive(true);
            _lockedNode.SetActive(false);
            _unlockedNode.SetActive(true);
            mDoorState = DoorState.Open;
        }
        else {
            _doorOrb.SetActive(false);
            _lockedNode.SetActive(true);
            _unlockedNode.SetActive(false);
            mDoorState = DoorState.Closed;
        }
    }

    public override void fixedUpdate() {
        switch (mDoorState) {
            case DoorState.Closed: {
                    // Only the first player found holding the key calls unlock in a tick; the
                    // inner break leaves only the loop.
                    foreach (PlayerController player in _playerDetectPlace.getPlayerList()) {
                        if (player.hasKey(_doorId)) {
                            player.unlock(this);
                            break;
                        }
                    }
                    break;
                }
            // Waits here while the key flies into the keyhole; onKeyPlaced leaves this state.
            case DoorState.Unlocking: {
                    break;
                }
            case DoorState.DelayBeforeOpen: {
                    mTimeLeft -= Time.deltaTime;
                    if (mTimeLeft <= 0.0f) {
                        startOpening();
                    }
                    break;
                }
            case DoorState.Shaking: {
                    mTimeLeft -= Time.deltaTime;
                    if (mTimeLeft <= 0.0f) {
                        open();
                    }
                    break;
                }
            // The locked and unlocked nodes swap only after the opening time has passed, not when
            // the leaves start to move.
            case DoorState.Opening: {
                    mTimeLeft -= Time.deltaTime;
                    if (mTimeLeft <= 0.0f) {
                        mDoorState = DoorState.Open;
                        _lockedNode.SetActive(false);
                        _unlockedNode.SetActive(true);
                    }
                    break;
                }
            case DoorState.Open: {
                    break;
                }
        }
    }

    public override bool shouldDestroy() {
        return false;
    }

    /// <summary>
    /// Reparents the key to the keyhole, then restores its world position so it does not jump, and
    /// tweens it to the orb's local position. The key is passed back to onKeyPlaced as the
    /// oncomplete parameter.
    /// </summary>
    public override void unlock(OrbKey key) {
        key.prepareToFly();

        Vector3 pos = key.transform.position;
        key.transform.parent = _keyhole.transform;
        key.transform.position = pos;

        iTween.MoveTo(key.gameObject, iTween.Hash("position", _doorOrb.transform.localPosition, "islocal", true, "time", FlyingTime, "easetype", iTween.EaseType.easeInOutExpo,
                                                  "oncompletetarget", gameObject, "oncomplete", "onKeyPlaced", "oncompleteparams", key));

        // The flag is saved at once, before the animation ends, so the unlock persists even if the
        // sequence is cut short.
        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setInt("giant_door_unlocked_" + _doorId, 1);
        saveManager.save();

        mDoorState = DoorState.Unlocking;
    }

    /// <summary>
    /// Called by name from the key's tween. It shows the door's own orb and starts the pre-open
    /// delay.
    /// </summary>
    private void onKeyPlaced(UnityEngine.Object arg) {
        OrbKey key = (OrbKey)arg;

        key.onPlaced();
        _doorOrb.SetActive(true);
        mDoorState = DoorState.DelayBeforeOpen;
        mTimeLeft = DelayBeforeOpen;

        GameObject particles = (GameObject)Instantiate(_orbPlaceParticlesPrefab);
        // Shifting z by -0.5 draws the particles in front of the orb.
        particles.transform.position = (_doorOrb.transform.position + new Vector3(0.0f, 0.0f, -0.5f));
    }

    /// <summary>
    /// A shake of ShakeTimeBeforeOpen plays before the leaves move, followed by a second shake in
    /// open that lasts as long as the slide.
    /// </summary>
    private void startOpening() {
        GameController.getInstance()._gameCameraFollow.addCameraShake(ShakeTimeBeforeOpen, Vector2.one * InitialCameraShakeAmount);
        mTimeLeft = ShakeTimeBeforeOpen;
        mDoorState = DoorState.Shaking;
    }

    private void open() {
        GameController.getInstance()._gameCameraFollow.addCameraShake(OpeningTime, Vector2.one * OpeningCameraShakeAmount);

        iTween.MoveBy(_leftDoor, iTween.Hash("amount", new Vector3(-_doorMoveDistance, 0.0f, 0.0f), "time", OpeningTime, "easetype", iTween.EaseType.easeInOutSine));
        iTween.MoveBy(_rightDoor, iTween.Hash("amount", new Vector3(_doorMoveDistance, 0.0f, 0.0f), "time", OpeningTime, "easetype", iTween.EaseType.easeInOutSine));

        mTimeLeft = OpeningTime;
        mDoorState = DoorState.Opening;
    }
}
