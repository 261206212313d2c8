/*
 * A destructible level object whose destroyed state is kept in the save store per object id and
 * per level. On Start it reads that flag and either shows the intact set (_onObjects) or shows the
 * wreck set (_offObjects) and moves itself to the "Dead Body" layer. When killed it holds back the
 * base coin drop and spawns a coin shower of the full value instead, then shakes the camera. While
 * its dead animation plays it saves the flag, swaps the object sets and notifies the game
 * controller. It never asks to be destroyed and refuses modifiers.
 */
using UnityEngine;

public class RareObject : EnemySprite {
    public string _objectId;
    public GameObject[] _onObjects;
    public GameObject[] _offObjects;

    public int MinSpawnCoinValue = 2;
    public int MaxSpawnCoinValue = 10;
    public float SpawnCoinsPerSecond = 10;

    public float CameraShakeAmount = 0.2f;
    public float CameraShakeTime = 0.2f;

    private ObjectState mObjectState;

    /// <summary>
    /// The key joins the id and the current level name, so one id used in two levels is tracked
    /// apart; id "crate" in level "L1" gives "object_destroyed_crate_L1".
    /// </summary>
    protected string getSaveKey() {
        return "object_destroyed_" + _objectId + "_" + LevelManager.getInstance().getCurrentLevelName();
    }

    protected override void Start() {
        base.Start();
        // A missing key reads as the default 0, which means the object is still intact.
        if(SaveManager.getInstance().getInt(getSaveKey(), 0) == 0) {
            setObjectsOn();
            mObjectState = ObjectState.Normal;
        } else {
            setObjectsOff();
            mObjectState = ObjectState.Destroyed;
            UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
        }
    }

    public override bool shouldDestroy() {
        return false;
    }

    public override void fixedUpdate() {
        switch(mObjectState) {
            case ObjectState.Normal:
                break;

            case ObjectState.Destroyed:
            break;
        }
    }

    public override bool canAttachModifier() {
        return false;
    }

    private void setObjectsOff() {
        foreach(GameObject obj in _onObjects) {
            obj.SetActive(false);
        }

        foreach(GameObject obj in _offObjects) {
            obj.SetActive(true);
        }
    }

    private void setObjectsOn() {
        foreach(GameObject obj in _onObjects) {
            obj.SetActive(true);
        }

        foreach(GameObject obj in _offObjects) {
            obj.SetActive(false);
        }
    }
    
    /// <summary>
    /// CoinValue is zeroed around base.die() so the base drop yields nothing, then restored so the
    /// shower below spawns the full value.
    /// </summary>
    protected override void die() {
        int coinValue = CoinValue;
        CoinValue = 0;
        base.die();
        CoinValue = coinValue;

        CoinManager.getInstance().spawnCoinShower(CoinValue, getCoinSpawnPosition(), SpawnCoinsPerSecond, MinSpawnCoinValue, MaxSpawnCoinValue);
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(CameraShakeTime, Vector2.one * CameraShakeAmount);
    }

    protected override void playDeadAnimation() {
        // The flag is written and saved before the animation runs, so a later Start of this object
        // in the same level takes the destroyed branch.
        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setInt(getSaveKey(), 1);
        saveManager.save();

        base.playDeadAnimation();
        setObjectsOff();
        
        GameController.getInstance().onRareObjectDestroyed(this);
    }

    /// <summary>
    /// Only the intact objects get the override ratio; the wreck set is not touched.
    /// </summary>
    protected override void updateOverrideRatio(float value) {
        foreach(GameObject obj in _onObjects) {
            obj.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
        }
    }

    private enum ObjectState {
        Normal,
        Destroyed
    }
}
