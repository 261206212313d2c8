/*
 * Builds pieces of the first level by hand (an enemy, coins, exits, an orb key pedestal and door,
 * a store kiosk, a health pedestal) and checks what the game does with them, including what ends
 * up saved. Objects are created inactive, wired field by field, then activated so their components
 * wake with every reference set. Player contact is simulated by sending OnTriggerEnter2D with the
 * player's main collider. Many tests call resetSingletons to prove that a value came back from the
 * save, and Dispose fails any test whose log holds an exception or error line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 11 (coins and bank), 12 (health tokens), 13 (store), 14 (orb keys and doors),
/// 15 (exits) and 19 (save and load), in the level scene of host/Scenes.cs.
/// </summary>
public class WorldTests : GameTest
{
    /// <summary>
    /// The whole log as one string, used as the message of failed asserts.
    /// </summary>
    string log { get { return string.Join("\n", mLog); } }

    // No message of the game may have failed on the way (the engine logs and goes on, as Unity).
    public override void Dispose()
    {
        // The check runs in try so that base.Dispose still runs in finally when the assertion
        // throws.
        try { Assert.DoesNotContain(mLog, l => l.StartsWith("[exception]") || l.StartsWith("[error]")); }
        finally { base.Dispose(); }
    }

    // The first level loaded as the game loads it; returns its main player.
    PlayerController level()
    {
        // Loads through LevelManager and steps three frames, then fails with the log if no main
        // player was spawned.
        LevelManager.getInstance().loadLevel(Scenes.FirstLevel);
        step(3);
        PlayerController player = PlayerManager.getInstance().getMainPlayer();
        Assert.True(player != null, log);
        return player;
    }

    /// <summary>
    /// Creates a named object under parent at a local offset.
    /// </summary>
    static GameObject child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    // An area the object reads with PlayerDetect (a trigger box on its own child, as in the scene).
    static PlayerDetect detect(GameObject parent, Vector2 size)
    {
        GameObject go = child(parent, "Detect", Vector3.zero);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        // A trigger box, so detection does not physically block the player.
        box.isTrigger = true;
        box.size = size;
        return go.AddComponent<PlayerDetect>();
    }

    // The level's orb key "key_01" (KeyManager's prefab), lying at the given place.
    static OrbKey orbKey(Vector3 position)
    {
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("keys/orb_key"), position, Quaternion.identity);
        OrbKey key = go.GetComponent<OrbKey>();
        // The door id is set after instantiation, so this copy of the prefab belongs to door
        // "key_01".
        key._doorId = "key_01";
        return key;
    }

    static void touch(Component trigger, PlayerController player)
    {
        // Calls the handler directly through SendMessage, which reaches every component on that
        // object, so no physics step is needed.
        trigger.gameObject.SendMessage("OnTriggerEnter2D", player._mainCollider);
    }

    [Fact]
    public void saveSurvivesARestartAndResetClearsIt()
    {
        SaveManager save = SaveManager.getInstance();
        save.setInt("saved_health_tokens_count", 2);
        save.setFloat("saved_game_time", 12.5f);
        save.setString("saved_last_levelname", Scenes.SecondLevel);
        save.save();
        // Set after save(), so it only lives in memory and is gone after the reset below.
        save.setInt("saved_rare_objects_count", 7); // not saved

        // Rebuilding the singletons makes SaveManager read the values back from disk.
        resetSingletons();
        save = SaveManager.getInstance();
        Assert.Equal(2, save.getInt("saved_health_tokens_count", 0));
        Assert.Equal(12.5f, save.getFloat("saved_game_time", 0f));
        Assert.Equal(Scenes.SecondLevel, save.getString("saved_last_levelname", ""));
        Assert.False(save.hasKey("saved_rare_objects_count"));

        int raised = 0;
        save.onSaveReset += () => raised++;
        // reset() raises onSaveReset exactly once and removes the keys, and the emptied save also
        // persists across a further reset.
        save.reset();
        Assert.Equal(1, raised);
        Assert.False(save.hasKey("saved_health_tokens_count"));
        resetSingletons();
        Assert.Equal(0, SaveManager.getInstance().getInt("saved_health_tokens_count", 0));
    }

    [Fact]
    public void killedEnemyDropsCoinsThatThePlayerBanksAndTheHudShows()
    {
        PlayerController player = level();
        NumberLabel label = Object.FindObjectOfType<MainHud>()._coinsLabel;

        GameObject enemyObj = new GameObject("Lizard");
        enemyObj.SetActive(false);                // wired before it wakes, as in the scene
        enemyObj.transform.position = new Vector3(3f, 0.5f, 0f);
        enemyObj.AddComponent<BoxCollider2D>();
        EnemySprite enemy = enemyObj.AddComponent<EnemySprite>();
        enemy.EnemyId = "Lizard";                 // 8 coins in the enemies sheet
        // The fields the enemy reads on waking get empty arrays and a minimal render object.
        enemy._modifierParticlesHeadPosition = new Transform[0];
        enemy._modifierParticlesFeetPosition = new Transform[0];
        enemy._renderObject = new GameObject("Render");
        enemy._renderObject.transform.parent = enemyObj.transform;
        enemy._renderObject.AddComponent<MeshRenderer>();
        enemy._renderObject.AddComponent<tk2dSprite>();
        enemyObj.SetActive(true);
        step(2);
        // A hit of 1000 kills the enemy, which drops its coins.
        enemy.onBulletHit(player.gameObject, enemy.getCenter(), 1000, null);
        step(2);

        List<Coin> coins = UpdateManager.getInstance().getAllObjects<Coin>();
        // The enemy's 8 coins come as four coin objects worth 5, 1, 1 and 1.
        Assert.Equal(4, coins.Count);             // 5 + 1 + 1 + 1
        foreach (Coin coin in coins)
        {
            touch(coin.GetComponentInChildren<CoinTrigger>(), player);
            touch(coin.GetComponentInChildren<CoinTrigger>(), player); // a coin pays once
        }
        step(2);
        // 5 + 1 + 1 + 1 = 8: every coin paid once, into both the bank and the player.
        Assert.Equal(8, BankManager.getInstance().getAvailableCoins());
        Assert.Equal(8, player.getCoinAmount());
        Assert.Empty(Object.FindObjectsOfType<Coin>());
        Assert.Equal("$8", label._textLabel.text);

        Application.LoadLevel(Scenes.MainMenu);   // the level ends: GameController saves
        step(2);
        // The 8 coins are still in the bank after rebuilding the managers, so they were saved when
        // the level ended.
        resetSingletons();
        Assert.Equal(8, BankManager.getInstance().getAvailableCoins());
    }

    [Fact]
    public void mainPlayerInAnExitLoadsTheConnectedLevelAndSavesIt()
    {
        PlayerController player = level();
        ExitArea exit = Object.FindObjectOfType<ExitArea>();  // beside spawn "exit_east", a passage in the sheet
        exit._levelToLoad = "nowhere";                      // the sheet wins over the exit's own

        touch(exit, player);
        touch(exit, player);                                // a second overlap loads nothing more
        // 120 frames leave time for the fade and the load of the next level.
        step(120);

        Assert.Equal(Scenes.SecondLevel, LevelManager.getInstance().getCurrentLevelName());
        // Exactly one load of the second level, despite the two touches.
        Assert.Single(mLog, l => l.StartsWith("[scene] load " + Scenes.SecondLevel));
        PlayerController arrived = PlayerManager.getInstance().getMainPlayer();
        Assert.True(arrived != null && arrived != player, log);
        // The new level does not leave a second GameController behind.
        Assert.Single(Object.FindObjectsOfType<GameController>());
        // Only x is compared, since the player may already be falling or standing after the load.
        Assert.Equal(GameObject.Find("entrance").transform.position.x, arrived.transform.position.x);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(SceneFadeTransition.isTransitioning());

        resetSingletons();
        // After a rebuild, SpawnManager reports the second level and its "entrance" spawn as
        // saved.
        SpawnManager spawn = SpawnManager.getInstance();
        Assert.Equal(Scenes.SecondLevel, spawn.getSavedLevel());
        Assert.Equal("entrance", spawn.getSavedSpawnPointId());
    }

    [Fact]
    public void keyPlacedOnItsPedestalUnlocksAndSavesTheDoor()
    {
        PlayerController player = level();
        GameObject pedestalObj = new GameObject("OrbKeyPedestal");
        pedestalObj.SetActive(false);
        pedestalObj.transform.position = new Vector3(0.5f, 0f, 0f);
        OrbKeyPedestal pedestal = pedestalObj.AddComponent<OrbKeyPedestal>();
        pedestal._doorId = "key_01";
        // The activate area is 6 units wide and the place area 2 units wide, both centred on the
        // pedestal at x 0.5; the door stands 6 units to its right.
        pedestal._playerDetectActivate = detect(pedestalObj, new Vector2(6f, 4f));
        pedestal._playerDetectPlace = detect(pedestalObj, new Vector2(2f, 4f));
        pedestal._pedestal = child(pedestalObj, "Pedestal", Vector3.zero);
        pedestal._pedestalOrb = child(pedestal._pedestal, "Orb", new Vector3(0f, 0.5f, 0f));
        pedestal._orbPlaceParticlesPrefab = Resources.Load<GameObject>("effects/particles");
        pedestal.FlyingTime = 0.5f;
        GameObject doorObj = child(pedestalObj, "LockedDoor", new Vector3(6f, 0f, 0f));
        doorObj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
        LockedDoor door = doorObj.AddComponent<LockedDoor>();
        door._doorId = "key_01";
        door._doorObject = child(doorObj, "Door", Vector3.zero).AddComponent<tk2dClippedSprite>();
        door._doorOpenParticles = child(doorObj, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
        pedestal._door = door;
        // The key starts at x -3, away from the pedestal.
        OrbKey key = orbKey(new Vector3(-3f, 0.5f, 0f));
        step(2);

        player.catchCarriable(key);
        Assert.True(player.hasKey("key_01"));
        // Activating the pedestal while the player holds the key takes the key at once: within two
        // steps the player carries nothing and the key is Used.
        pedestalObj.SetActive(true);
        step(2);
        Assert.False(player.isCarryingObject());
        Assert.Equal(KeyManager.KeyState.Used, KeyManager.getInstance().getKeyState(key));
        Assert.NotNull(doorObj.GetComponent<Collider2D>());   // the orb is still flying
        // 120 frames are well past the 0.5 s FlyingTime of the orb.
        step(120);

        Assert.True(key == null, log);                         // placed: the pedestal's orb stands for it
        Assert.True(pedestal._pedestalOrb.activeSelf);
        // The door loses its collider and hides its door sprite once the orb lands.
        Assert.Null(doorObj.GetComponent<Collider2D>());
        Assert.False(door._doorObject.gameObject.activeSelf);
        resetSingletons();
        Assert.Equal(1, SaveManager.getInstance().getInt("door_unlocked_key_01", 0));
        // The key manager's saved record of the key is compared as a whole string.
        Assert.Equal("key_01;3;-1", SaveManager.getInstance().getString("keymanager_keys_info", ""));
    }

    [Fact]
    public void droppedKeyNotCaughtInTimeIsLostAndTheLevelRestarts()
    {
        PlayerController player = level();
        OrbKey key = orbKey(new Vector3(1f, 0.5f, 0f));
        step(2);
        player.catchCarriable(key);
        Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
        // The button stays down for two steps so the drop is read.
        input.SetButton("Fire", true);                         // firing drops what the player carries
        step(2);
        input.SetButton("Fire", false);
        Assert.False(player.isCarryingObject());
        // The key manager counts the dropped key as lost until it is caught again.
        Assert.True(KeyManager.getInstance().isKeyDropped());

        // 310 frames; once the catch time has passed, the key is destroyed and the player dies.
        step(60 * 5 + 10);                                    // _timeToCatch passes
        Assert.True(key == null);
        Assert.True(player.isDead());
        step(60 * 3);                                         // GameController's RespawnTime, the fade

        // Two loads of the first level: one by level() and one by the restart after death.
        Assert.Equal(2, mLog.Count(l => l.StartsWith("[scene] load " + Scenes.FirstLevel)));
        PlayerController again = PlayerManager.getInstance().getMainPlayer();
        Assert.True(again != null && !again.isDead(), log);
    }

    // The store kiosk as the level holds it, with the given coins in the bank; the player presses
    // Interact in front of it. Returns the store menu once it has slid in.
    StoreMenu openStore(PlayerController player, int coins)
    {
        // Coins are added before the kiosk wakes, so the menu's label shows them.
        BankManager.getInstance().addCoins(coins);
        GameObject kiosk = new GameObject("Store");
        kiosk.SetActive(false);
        kiosk.transform.position = new Vector3(1f, 0f, 0f);
        StoreObject store = kiosk.AddComponent<StoreObject>();
        store._skeletonAnimation = child(kiosk, "Skeleton", Vector3.zero).AddComponent<SkeletonAnimation>();
        store._playerDetect = detect(kiosk, new Vector2(8f, 4f));
        store._playerInteractDetect = detect(kiosk, new Vector2(4f, 4f));
        store._interactMessage = child(kiosk, "InteractMessage", new Vector3(0f, 2f, 0f));
        child(store._interactMessage, "Text", Vector3.zero).AddComponent<tk2dTextMesh>();
        // The menu prefab is instantiated when the store opens; the kiosk's own children are built
        // the same way as in detect.
        store._storeMenu = Resources.Load<GameObject>("store/store_menu");
        store._openParticles = store._closeParticles = Resources.Load<GameObject>("effects/particles");
        kiosk.SetActive(true);
        step(2);

        // The kiosk reads the press in its fixed update; a frame without one misses it, so the
        // player presses again, as one would.
        Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
        for (int i = 0; i < 3 && Object.FindObjectOfType<StoreMenu>() == null; i++)
        {
            input.SetButton("Interact", true);
            step();
            input.SetButton("Interact", false);
            step();
        }
        StoreMenu menu = Object.FindObjectOfType<StoreMenu>();
        Assert.True(menu != null, log);
        // An open store pauses the game: time scale 0 and the controller paused.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameController.getInstance().isPaused());
        step(60);                                            // the menu slides in (real time)
        Assert.Equal("$" + coins, menu._coinsLabel._textLabel.text);
        return menu;
    }

    // The weapons tab lists the unlocked weapons of the sheet: blaster, shotgun, laser (100 coins).
    static void selectLaser(StoreMenu menu)
    {
        // The third listed weapon; Single throws unless exactly one item has index 2.
        StoreItem laser = menu._tabsContent.GetComponentsInChildren<StoreItem>().Single(i => i.listIndex == 2);
        Assert.Equal("$100", laser._priceLabel.text);
        laser.GetComponent<tk2dUIItem>().SimulateClick();
    }

    [Fact]
    public void storeSellsAndEquipsAWeaponForCoins()
    {
        PlayerController player = level();
        // 120 coins for a 100-coin laser leaves 20.
        StoreMenu menu = openStore(player, 120);
        selectLaser(menu);
        menu._buttonBuy.SimulateClick();
        step(30);                                            // browse panel fades out, equip panel in
        // The second equip button puts the weapon in slot index 1, saved under
        // "equiped_weapon_0_1" for player 0.
        menu._equipButtonSlot2.SimulateClick();
        menu._equipButtonBuy.SimulateClick();
        step(15);                                            // the coins label counts down

        Assert.Equal(20, BankManager.getInstance().getAvailableCoins());
        Assert.Equal("$20", menu._coinsLabel._textLabel.text);
        Assert.Equal("weapon_laser", ItemsManager.getInstance().getWeaponIdForSlot(1, 0));
        menu._equipButtonExit.SimulateClick();
        step(30);

        // A destroyed Unity object compares equal to null, so this checks that the menu was
        // removed.
        Assert.True(menu == null);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameController.getInstance().isPaused());
        Assert.IsType<WeaponLaser>(player.getWeapon(1));
        resetSingletons();
        SaveManager save = SaveManager.getInstance();
        Assert.Equal(1, save.getInt("weapon_laser_bought", 0));
        Assert.Equal("weapon_laser", save.getString("equiped_weapon_0_1", ""));
    }

    [Fact]
    public void storeRefusesAWeaponTheBankCannotPayWithADialog()
    {
        PlayerController player = level();
        // 50 coins do not cover the 100-coin laser.
        StoreMenu menu = openStore(player, 50);
        selectLaser(menu);
        menu._buttonBuy.SimulateClick();
        step(60);

        GenericDialog dialog = Object.FindObjectOfType<GenericDialog>();
        Assert.True(dialog != null, log);
        Assert.Equal("You don't have enough coins.", dialog._text.text);
        // The equip panel never opens when the purchase is refused.
        Assert.False(menu._equipNode.gameObject.activeSelf);
        dialog.GetComponentInChildren<GenericDialogButton>().GetComponent<tk2dUIItem>().SimulateClick();
        step(60);
        Assert.True(dialog == null);

        menu._buttonExit.SimulateClick();                     // the store answers again after the dialog
        step(30);
        Assert.True(menu == null);
        // Nothing was charged and the laser is not marked bought.
        Assert.Equal(50, BankManager.getInstance().getAvailableCoins());
        Assert.False(ItemsManager.getInstance().isItemBought(ConfigManager.getInstance().getWeaponDataById("weapon_laser")));
    }

    // A health pedestal of the level (an enemy holding a token) is shot down; the player touches
    // the released token and plays the catch animation, whose "receive_power" event the art sends.
    void catchHealthToken(PlayerController player)
    {
        GameObject pedestalObj = new GameObject("IngameHealthPedestal");
        pedestalObj.SetActive(false);
        pedestalObj.transform.position = new Vector3(2f, 0.5f, 0f);
        pedestalObj.AddComponent<BoxCollider2D>();
        IngameHealthPedestal pedestal = pedestalObj.AddComponent<IngameHealthPedestal>();
        pedestal.EnemyId = "IngameHealthPedestal";           // life 30 in the enemies sheet
        pedestal._pedestalId = "p1";
        pedestal._modifierParticlesHeadPosition = new Transform[0];
        pedestal._modifierParticlesFeetPosition = new Transform[0];
        pedestal._hitParticlesPrefab = Resources.Load<GameObject>("effects/particles");
        // Three health thresholds, one per status object, with index 0 for a health of 0.
        pedestal._minHealthPercentages = new[] { 0f, 0.5f, 1f };
        pedestal._statusObjects = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            pedestal._statusObjects[i] = child(pedestalObj, "Status" + i, Vector3.zero);
            pedestal._statusObjects[i].AddComponent<MeshRenderer>();
        }
        GameObject tokenObj = child(pedestalObj, "Token", new Vector3(0f, 0.5f, 0f));
        tokenObj.AddComponent<BoxCollider2D>().isTrigger = true;
        IngameHealthToken token = tokenObj.AddComponent<IngameHealthToken>();
        token._unlockedPosition = child(pedestalObj, "TokenUnlocked", new Vector3(0f, 1.5f, 0f)).transform;
        token._glintParticles = child(tokenObj, "Glint", Vector3.zero).AddComponent<ParticleSystem>();
        token._catchingParticlesPrefab = pedestal._hitParticlesPrefab;
        pedestal._token = token;
        pedestalObj.SetActive(true);
        step(2);

        // Three hits of 10 use up the pedestal's life of 30, so the status object for zero health
        // turns on.
        for (int i = 0; i < 3; i++) pedestal.onBulletHit(player.gameObject, pedestal.getCenter(), 10, null);
        Assert.True(pedestal._statusObjects[0].activeSelf);
        step(10);
        Assert.Null(token.transform.parent);                  // released, gliding up
        touch(token, player);
        step(10);
        Spine.AnimationState state = player._skeletonAnimation.state;
        // The test raises the "receive_power" event itself on track 0 of the player's animation
        // state.
        state.Event(state, 0, new Spine.Event(new Spine.EventData("receive_power")));
        // Six seconds at 60 frames each let the catch and the display finish.
        step(60 * 6);
        Assert.True(token == null, log);
        // The destroyed pedestal is saved under a key made of its id and the level name.
        Assert.Equal(1, SaveManager.getInstance().getInt("pedestaldestroyed_p1_" + Scenes.FirstLevel, 0));
    }

    static bool anyObjectNamed(string prefix)
    {
        // True when any object's name starts with prefix, active or not found by FindObjectsOfType
        // aside.
        return Object.FindObjectsOfType<Transform>().Any(t => t.name.StartsWith(prefix));
    }

    [Fact]
    public void caughtHealthTokenAddsASavedPartialToken()
    {
        PlayerController player = level();
        catchHealthToken(player);

        Assert.Null(Object.FindObjectOfType<HealthTokenDisplay>());
        // No "fade_layer" objects may remain after the token display has closed.
        Assert.False(anyObjectNamed("fade_layer"), "fade layers left: the display leaves none behind");
        resetSingletons();
        // One catch from none gives one partial token and no full token.
        Assert.Equal(1, SpawnManager.getInstance().getPartialHealthTokensCount());
        Assert.Equal(0, SpawnManager.getInstance().getHealthTokensCount());
    }

    [Fact]
    public void fourthPartialTokenMakesAFullTokenThatRaisesLife()
    {
        // With 3 partial tokens saved, the next one makes 4, which turns into one full token and
        // resets the partial count to 0.
        SaveManager.getInstance().setInt("saved_partial_health_tokens_count", 3);
        PlayerController player = level();
        int life = player.getTotalLife();
        catchHealthToken(player);

        // The full token raises total life by the amount SpawnManager gives per full token.
        Assert.Equal(life + SpawnManager.getInstance().getLifePerFullToken(), player.getTotalLife());
        Assert.Null(Object.FindObjectOfType<HealthUpText>());  // shown, then gone into the HUD
        Assert.False(anyObjectNamed("fade_layer"));
        resetSingletons();
        Assert.Equal(0, SpawnManager.getInstance().getPartialHealthTokensCount());
        Assert.Equal(1, SpawnManager.getInstance().getHealthTokensCount());
    }
}
