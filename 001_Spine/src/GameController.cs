/*
 * Acts as the per-scene driver. It sets up the level on Start, then runs the scene's managers in a
 * fixed order from Update, FixedUpdate and LateUpdate, all of which do nothing while paused. Each
 * frame it points the game camera at the main player and pulses the camera mask at low life. Once
 * the death or key conditions hold, it counts down RespawnTime and then reloads the current level.
 * Play time and a rare object count persist through SaveManager, and OnDestroy saves and releases
 * the scene-level managers.
 */
using UnityEngine;
using Selbevio.Core;
using System.Collections.Generic;

public class GameController : MonoBehaviour {
    private static GameController mInstance = null;

    public int MinAmountForHighMusic = 7;
    public int MinAmountForMediumMusic = 3;
    public int MaxAmountForMediumMusic = 5;
    public int MaxAmountForLowMusic = 1;
    public GameObject _screenshotManagerPrefab;
    public float RespawnTime = 2f;
    public Camera _UICamera;
    public Camera _gameCamera;

    private CameraFollow mCameraFollow;
    private float mRespawnTimeLeft;
    private bool mPaused;
    private float mGameTime;
    private bool mWasKeyDestroyed;

    /// <summary>
    /// Looked up from _gameCamera on first use and cached; a value assigned through the setter is
    /// kept instead.
    /// </summary>
    public CameraFollow _gameCameraFollow {
        get { 
            if(mCameraFollow == null) {
                mCameraFollow = _gameCamera.GetComponent<CameraFollow>();
            }
            return mCameraFollow; 
        }
        set { mCameraFollow = value; }
    }

    void Awake() {
        // Registered in Awake so that other objects' Start methods, which run after every Awake,
        // can reach it.
        mInstance = this;
    }

    void Start() {
        Resources.UnloadUnusedAssets();

        LogManager.getInstance().onLevelEntered();

        if(_screenshotManagerPrefab != null) {
            Instantiate(_screenshotManagerPrefab);
        }

        Utils.setMouseLock(true);

        mRespawnTimeLeft = RespawnTime;

        MusicManager.getInstance().onLevelLoaded(LevelManager.getInstance().getCurrentLevelName());		

        tk2dCamera uiCamera = getInstance()._UICamera.GetComponent<tk2dCamera>();
        // Two player HUDs, for indices 0 and 1, are built before the player is spawned.
        for(int i = 0; i < 2; i++) {
            PlayerHud.createHud(uiCamera, i);
        }

        SpawnManager.getInstance().spawnPlayer();

        MainHud.createHud(uiCamera);

        MapManager.getInstance().setSectionVisible(LevelManager.getInstance().getCurrentLevelName(), true);

        // Play time resumes from the saved value, defaulting to 0.
        mGameTime = SaveManager.getInstance().getFloat("saved_game_time", 0f);

        initCheats();
    }

    private void initCheats() {
        GameObject go = new GameObject("CheatManager");
        go.AddComponent<CheatManager>();
    }

    public static void releaseSceneObjects() {
        CoinManager.release();
        BulletManager.release();
        PlayerManager.release();
        SwarmManager.release();
        TileMapManager.release();
        SimpleAnimationFactory.release();
        UpdateManager.release();
    }

    void OnDestroy() {
        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setFloat("saved_game_time", mGameTime);
        saveManager.save();

        MapManager.getInstance().save();

        releaseSceneObjects();

        // Clear the static only if it still points at this object, so a controller that registered
        // later stays reachable.
        if(mInstance == this) {
            mInstance = null;
        }
    }

    public static GameController getInstance() {
        return mInstance;
    }

    public void openIngameMenu() {
        pause();
        // Progress is saved before the menu appears. The menu is parented to the UI camera at
        // local depth 5 and resumes the game through its exit event.
        SaveManager.getInstance().save();
        GameObject menu = (GameObject) Instantiate(Resources.Load("ingame_menu"));
        menu.transform.parent = _UICamera.transform;
        menu.transform.localPosition = new Vector3(0f, 0f, 5f);

        IngameMenu menuObject = menu.GetComponent<IngameMenu>();
        menuObject.OnIngameMenuExit += resumeFromIngameMenu;
    }

    void Update() {
        if(mPaused) {
            return;
        }

        // Game time accumulates only on unpaused frames.
        mGameTime += Time.deltaTime;

        if(InputManager.getInstance().getButton(ButtonType.Menu)) {
            openIngameMenu();
            // Opening the menu pauses, so the rest of this frame and all later frames are skipped
            // until resume.
            return;
        }
        
        UpdateManager.getInstance().updateInput();
        UpdateManager.getInstance().frameUpdate();
        SwarmManager.getInstance().frameUpdate();
        BulletManager.getInstance().frameUpdate();
        SimpleAnimationFactory.getInstance().update();

        PlayerManager playerManager = PlayerManager.getInstance();
        PlayerController mainPlayer = playerManager.getMainPlayer();

        if(mainPlayer != null) {
            Transform playerTransform = _gameCameraFollow._transform;
            // Retarget only when the main player changed. Reset runs only when the camera had no
            // target before, so switching between players does not call it.
            if(playerTransform != mainPlayer.transform) {
                _gameCameraFollow._transform = mainPlayer.transform;

                if(playerTransform == null) {
                    _gameCameraFollow.reset();
                }
            }
        }

        // Stays true for an empty player list, since the loop never clears it.
        bool allPlayersDead = true;
        List<PlayerController> playerList = playerManager.getPlayerList();
        foreach(PlayerController player in playerList) {
            if(!player.isDead()) {
                allPlayersDead = false;
                break;
            }
        }

        // The countdown runs while any of these holds. At zero, the current level is reloaded
        // through a fade and this object is deactivated, which stops its updates.
        if(allPlayersDead || mWasKeyDestroyed || ((mainPlayer == null || mainPlayer.isDead()) && PlayerOwnership.getCurrentInstance() == null)) {
            mRespawnTimeLeft -= Time.deltaTime;
            if(mRespawnTimeLeft <= 0.0f) {
                SceneFadeTransition.transitionTo(LevelManager.getInstance().getCurrentLevelName(), false);
                gameObject.SetActive(false);
            }
        } else if(mainPlayer != null) {
            // Reset only while the main player exists and no death condition holds. If mainPlayer
            // is null without those conditions, the timer is left as it is.
            mRespawnTimeLeft = RespawnTime;

            CameraMask cameraMask = CameraMask.currentInstance();
            if(cameraMask != null) {
                // Floored percentage: life 3 of total 10 gives 30, which pulses if MaxLifeForPulse
                // is above 30.
                int lifePercent = Mathf.FloorToInt((float) mainPlayer.getLife() / (float) mainPlayer.getTotalLife() * 100.0f);
                if(lifePercent < cameraMask.MaxLifeForPulse) {
                    cameraMask.startPulsing();
                } else {
                    cameraMask.stopPulsing();
                }
            }
        }
    }

    public void onKeyDestroyed() {
        // Nothing in this class clears the flag, so from here the countdown in Update runs until
        // the level reloads.
        mWasKeyDestroyed = true;
        foreach(PlayerController player in PlayerManager.getInstance().getPlayerList()) {
            player.kill(DamageReceiver.KillReason.Normal);
        }
    }

    void FixedUpdate() {
        if(mPaused) {
            return;
        }

        UpdateManager.getInstance().fixedUpdate();
        BulletManager.getInstance().fixedUpdate();
    }

    void LateUpdate() {
        if(mPaused) {
            return;
        }

        _gameCameraFollow.update();

        UpdateManager.getInstance().lateUpdate();
    }

    public bool isPaused() {
        return mPaused;
    }

    public void pause() {
        mPaused = true;
        PlayerManager.getInstance().clearInput();
        // Held input is cleared and the mouse unlocked; resume locks it again.
        Utils.setMouseLock(false);
    }

    public void resume() {
        mPaused = false;
        Utils.setMouseLock(true);

    }

    private void resumeFromIngameMenu(IngameMenu menu) {
        resume();
        Time.timeScale = 1.0f; // Not sure why we need this.
    }

    public int getRareObjectsDestroyedCount() {
        return SaveManager.getInstance().getInt("saved_rare_objects_count", 0);
    }

    public void onRareObjectDestroyed(RareObject obj) {
        SaveManager saveManager = SaveManager.getInstance();

        // The count lives only in SaveManager and is saved at once on every destroy.
        int rareObjectsCount = saveManager.getInt("saved_rare_objects_count", 0);
        saveManager.setInt("saved_rare_objects_count", rareObjectsCount + 1);
        saveManager.save();

        LogManager.getInstance().onRareObjectDestroyed(obj);
    }

    public float getGameTime() {
        return mGameTime;
    }
}
