/*
 * Runs a door made of a clipped sprite that sinks out of view when every id it lists is marked
 * unlocked in the save data. The door goes Locked, then BeforeOpen once a placed key finds all ids
 * unlocked, then Opening, then Unlocked. During the delay and the eased, shaking slide its timer
 * counts down in fixedUpdate. After that the 2D collider is destroyed so the path is open;
 * already-unlocked doors start in that state.
 */
using UnityEngine;
using System.Collections.Generic;

public class LockedDoor : UpdatableObject {
    public string _doorId;
    public string[] _extraIds;
    public tk2dClippedSprite _doorObject;
    public ParticleSystem _doorOpenParticles;
    public ScriptTrigger _onDoorUnlockedTrigger;
    public float DoorOpenDuration = 0.5f;
    public float DoorShakeAmount = 0.05f;
    public float DelayBeforeOpening = 0.5f;
        
    private DoorState mDoorState;
    private enum DoorState { Locked, BeforeOpen, Opening, Unlocked };
    
    private Vector3 mTotalDoorPos;
    private float mDoorHeight;
    private float mTimeLeft;

    protected override void Start() {
        base.Start();
        
        // mTotalDoorPos is the closed local position lowered by one door height, the position
        // where the door is fully sunk.
        mTotalDoorPos = _doorObject.transform.localPosition;
        mDoorHeight = _doorObject.GetBounds().size.y;
        mTotalDoorPos.y -= mDoorHeight;

        bool unlocked = isUnlocked();

        if (unlocked) {
            mDoorState = DoorState.Unlocked;
            setDoorRatio(0.0f, 0.0f);
            // The collider is removed because an unlocked door no longer blocks the path.
            Destroy(GetComponent<Collider2D>());
        }
        else {
            mDoorState = DoorState.Locked;
            setDoorRatio(1.0f, 0.0f);
        }

        _doorOpenParticles.enableEmission = false;
    }
    
    /// <summary>
    /// Opens the door instantly, with no animation, particles or trigger; the collider check allows
    /// repeat calls.
    /// </summary>
    public void setUnlocked() {
        mDoorState = DoorState.Unlocked;
        setDoorRatio(0.0f, 0.0f);

        Collider2D coll = GetComponent<Collider2D>();
        if (coll != null) {
            Destroy(coll);
        }
    }

    /// <summary>
    /// The door counts as unlocked only when every id, _doorId if non-empty plus all _extraIds, has
    /// a non-zero "door_unlocked_" flag. With no ids at all it is unlocked.
    /// </summary>
    private bool isUnlocked() {
        List<string> ids = new List<string>();
        if (_doorId != null && _doorId.Length > 0) ids.Add(_doorId);
        if (_extraIds != null) ids.AddRange(_extraIds);

        SaveManager saveManager = SaveManager.getInstance();

        foreach (string id in ids) {
            int unlocked = saveManager.getInt("door_unlocked_" + id, 0);
            if (unlocked == 0)
                return false;
        }
        return true;
    }

    public override void fixedUpdate() {
        switch (mDoorState) {
            case DoorState.Locked: {
                break;
            }
            case DoorState.BeforeOpen: {
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0.0f) {
                    openDoor();
                }
                break;
            }
            case DoorState.Opening: {
                    mTimeLeft -= Time.deltaTime;
                    if (mTimeLeft <= 0.0f) {
                        _doorOpenParticles.enableEmission = false;
                        mDoorState = DoorState.Unlocked;

                        Destroy(GetComponent<Collider2D>());
                    }

                    // Runs after the end check, so on the final tick ratio is 1, the eased value
                    // is 0 and the door is hidden. Ratio grows from 0 to 1 as mTimeLeft falls from
                    // DoorOpenDuration to 0.
                    float ratio = 1.0f - Mathf.Clamp01(mTimeLeft / DoorOpenDuration);

                    // Each tick adds a new random horizontal offset in ±DoorShakeAmount, which
                    // makes the door shake as it sinks.
                    setDoorRatio(EaseUtils.easeInOutSine(1.0f, 0.0f, ratio), Random.Range(-DoorShakeAmount, DoorShakeAmount));
                    break;
                }
            case DoorState.Unlocked: {
                    break;
                }
        }
    }

    public override bool shouldDestroy() {
        return false;
    }

    /// <summary>
    /// Starts the animated opening and fires the optional script trigger at the start, not at the
    /// end.
    /// </summary>
    public void openDoor() {
        mTimeLeft = DoorOpenDuration;
        mDoorState = DoorState.Opening;
        _doorOpenParticles.enableEmission = true;

        if (_onDoorUnlockedTrigger != null) {
            _onDoorUnlockedTrigger.trigger();
        }
    }

    /// <summary>
    /// If any listed id is still locked, the door stays Locked.
    /// </summary>
    public void onKeyPlaced() {
        if (isUnlocked()) {
            mDoorState = DoorState.BeforeOpen;
            mTimeLeft = DelayBeforeOpening;
        }
    }
    
    /// <summary>
    /// Ratio 1 is fully closed and 0 fully sunk. The sprite drops by (1 - ratio) heights and the
    /// same fraction is clipped from its bottom, so ratio 0.25 lowers it 0.75 heights and clips
    /// 75%. At 0 it is deactivated.
    /// </summary>
    private void setDoorRatio(float ratio, float shakeAmount) {
        _doorObject.clipBottomLeft = new Vector2(0.0f, 1.0f - ratio);
        _doorObject.transform.localPosition = new Vector3(mTotalDoorPos.x + shakeAmount, mTotalDoorPos.y + mDoorHeight * ratio, mTotalDoorPos.z);
        _doorObject.gameObject.SetActive(ratio > 0.0f);
    }
}
