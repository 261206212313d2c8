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
    readonly List<string> mLog = new List<string>();

    public WorldTests()
    {
        Engine.Log = s => mLog.Add(s);
        Scenes.register();
    }

    string log { get { return string.Join("\n", mLog); } }

    // The first level loaded as the game loads it; returns its main player.
    PlayerController level()
    {
        LevelManager.getInstance().loadLevel(Scenes.FirstLevel);
        step(3);
        PlayerController player = PlayerManager.getInstance().getMainPlayer();
        Assert.True(player != null, log);
        return player;
    }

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
        box.isTrigger = true;
        box.size = size;
        return go.AddComponent<PlayerDetect>();
    }

    // The level's orb key "key_01" (KeyManager's prefab), lying at the given place.
    static OrbKey orbKey(Vector3 position)
    {
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("keys/orb_key"), position, Quaternion.identity);
        OrbKey key = go.GetComponent<OrbKey>();
        key._doorId = "key_01";
        return key;
    }

    static void touch(Component trigger, PlayerController player)
    {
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
        save.setInt("saved_rare_objects_count", 7); // not saved

        resetSingletons();
        save = SaveManager.getInstance();
        Assert.Equal(2, save.getInt("saved_health_tokens_count", 0));
        Assert.Equal(12.5f, save.getFloat("saved_game_time", 0f));
        Assert.Equal(Scenes.SecondLevel, save.getString("saved_last_levelname", ""));
        Assert.False(save.hasKey("saved_rare_objects_count"));
        Assert.Equal("", save.getString("saved_health_tokens_count", "")); // a key keeps one type

        int raised = 0;
        save.onSaveReset += () => raised++;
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
        enemy._modifierParticlesHeadPosition = new Transform[0];
        enemy._modifierParticlesFeetPosition = new Transform[0];
        enemy._renderObject = new GameObject("Render");
        enemy._renderObject.transform.parent = enemyObj.transform;
        enemy._renderObject.AddComponent<MeshRenderer>();
        enemy._renderObject.AddComponent<tk2dSprite>();
        enemyObj.SetActive(true);
        step(2);
        enemy.onBulletHit(player.gameObject, enemy.getCenter(), 1000, null);
        step(2);

        List<Coin> coins = UpdateManager.getInstance().getAllObjects<Coin>();
        Assert.Equal(4, coins.Count);             // 5 + 1 + 1 + 1
        foreach (Coin coin in coins)
        {
            touch(coin.GetComponentInChildren<CoinTrigger>(), player);
            touch(coin.GetComponentInChildren<CoinTrigger>(), player); // a coin pays once
        }
        step(2);
        Assert.Equal(8, BankManager.getInstance().getAvailableCoins());
        Assert.Equal(8, player.getCoinAmount());
        Assert.Empty(Object.FindObjectsOfType<Coin>());
        Assert.Equal("$8", label._textLabel.text);

        Application.LoadLevel(Scenes.MainMenu);   // the level ends: GameController saves
        step(2);
        resetSingletons();
        Assert.Equal(8, BankManager.getInstance().getAvailableCoins());
    }

    [Fact]
    public void mainPlayerInAnExitLoadsTheConnectedLevelAndSavesIt()
    {
        PlayerController player = level();
        GameObject passage = new GameObject("exit_east");   // the connections sheet names it
        passage.transform.position = new Vector3(10f, 0f, 0f);
        GameObject exitObj = new GameObject("ExitArea");
        exitObj.transform.parent = passage.transform;
        exitObj.AddComponent<BoxCollider2D>().isTrigger = true;
        ExitArea exit = exitObj.AddComponent<ExitArea>();
        exit._levelToLoad = "nowhere";                      // the sheet wins over the exit's own
        exit._levelSpawnId = "nowhere";
        step();

        touch(exit, player);
        touch(exit, player);                                // a second overlap loads nothing more
        step(120);

        Assert.Equal(Scenes.SecondLevel, LevelManager.getInstance().getCurrentLevelName());
        Assert.Single(mLog, l => l.StartsWith("[scene] load " + Scenes.SecondLevel));
        PlayerController arrived = PlayerManager.getInstance().getMainPlayer();
        Assert.True(arrived != null && arrived != player, log);
        Assert.Single(Object.FindObjectsOfType<GameController>());
        Assert.Equal(GameObject.Find("PlayerSpawn_entrance").transform.position.x, arrived.transform.position.x);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(SceneFadeTransition.isTransitioning());

        resetSingletons();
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
        OrbKey key = orbKey(new Vector3(-3f, 0.5f, 0f));
        step(2);

        player.catchCarriable(key);
        Assert.True(player.hasKey("key_01"));
        pedestalObj.SetActive(true);
        step(2);
        Assert.False(player.isCarryingObject());
        Assert.Equal(KeyManager.KeyState.Used, KeyManager.getInstance().getKeyState(key));
        Assert.NotNull(doorObj.GetComponent<Collider2D>());   // the orb is still flying
        step(120);

        Assert.True(key == null, log);                         // placed: the pedestal's orb stands for it
        Assert.True(pedestal._pedestalOrb.activeSelf);
        Assert.Null(doorObj.GetComponent<Collider2D>());
        Assert.False(door._doorObject.gameObject.activeSelf);
        resetSingletons();
        Assert.Equal(1, SaveManager.getInstance().getInt("door_unlocked_key_01", 0));
        Assert.Equal("key_01;3;-1", SaveManager.getInstance().getString("keymanager_keys_info", ""));
    }

    [Fact]
    public void droppedKeyNotCaughtInTimeIsLostAndTheLevelRestarts()
    {
        PlayerController player = level();
        OrbKey key = orbKey(new Vector3(1f, 0.5f, 0f));
        step(2);
        player.catchCarriable(key);
        player.dealDamage(1, new Vector3(2f, 0.5f, 0f));      // a hit drops what the player carries
        step(2);
        Assert.False(player.isCarryingObject());
        Assert.True(KeyManager.getInstance().isKeyDropped());

        step(60 * 5 + 10);                                    // _timeToCatch passes
        Assert.True(key == null);
        Assert.True(player.isDead());
        step(60 * 3);                                         // GameController's RespawnTime, the fade

        Assert.Equal(2, mLog.Count(l => l.StartsWith("[scene] load " + Scenes.FirstLevel)));
        PlayerController again = PlayerManager.getInstance().getMainPlayer();
        Assert.True(again != null && !again.isDead(), log);
    }
}
