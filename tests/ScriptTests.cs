using System.Collections.Generic;
using System.Linq;
using Selbevio.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 16-18, 20, 21: script triggers, conditions, waves and persistent changes; dialogues; map;
/// languages; music and sound. Each runs in a level built as host/Scenes.cs builds it.
/// </summary>
public class ScriptTests : GameTest
{
    string log { get { return string.Join("\n", mLog); } }

    PlayerController startLevel(string level = Scenes.FirstLevel)
    {
        LevelManager.getInstance().loadLevel(level);
        step(3);
        PlayerController player = PlayerManager.getInstance().getMainPlayer();
        Assert.True(player != null, log);
        return player;
    }

    // A restart of the game: everything gone but the save on disk.
    static void restart()
    {
        Engine.Reset();
        resetSingletons();
    }

    static void enter(Component trigger, PlayerController player)
    {
        trigger.gameObject.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
    }

    static void press(string button)
    {
        Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
        input.SetButton(button, true);
        step();
        input.SetButton(button, false);
        step();
    }

    static T add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    // Job 16: an area trigger sends its targets their message; the flags they set are saved and
    // change the world when the level is loaded again.
    [Fact]
    public void areaTriggerSetsSavedFlagsThatChangeTheWorldOnTheNextLoad()
    {
        PlayerController player = startLevel();
        SetConditionTrigger condition = add<SetConditionTrigger>("BridgeFlags");
        condition._condition = "bridge_down";
        condition._done = true;
        PersistentController persistent = add<PersistentController>("Bridge");
        persistent._persistentId = "bridge";
        ScriptTriggerObjects chain = condition.gameObject.AddComponent<ScriptTriggerObjects>();
        chain._targetObjects = new[] { persistent.gameObject };
        chain._targetFunction = "activate";
        ScriptAreaTrigger area = add<ScriptAreaTrigger>("Area");
        area._targetObjects = new[] { condition.gameObject };
        area._targetFunction = "trigger";
        step();

        enter(area, player);
        step();
        Assert.True(ConditionManager.isConditionSet("bridge_down"), log);

        restart();
        startLevel();
        GameObject door = new GameObject("Door");
        door.SetActive(false);
        GameObject oldBridge = new GameObject("OldBridge"), newBridge = new GameObject("NewBridge");
        newBridge.SetActive(false);
        ScriptTriggerActivateObjects openDoor = add<ScriptTriggerActivateObjects>("OpenDoor");
        openDoor._objects = new[] { door };
        openDoor._activate = true;
        ConditionalTrigger conditional = add<ConditionalTrigger>("IfBridgeDown");
        conditional._condition = "bridge_down";
        conditional._onConditionMet = openDoor;
        persistent = add<PersistentController>("Bridge");
        persistent._persistentId = "bridge";
        persistent._beforeObjects = new[] { oldBridge };
        persistent._afterObjects = new[] { newBridge };
        step();
        Assert.True(door.activeSelf && newBridge.activeSelf && !oldBridge.activeSelf, log);
    }

    static PermanentWall permanentWall()
    {
        GameObject go = new GameObject("Wall");
        go.SetActive(false);
        PermanentWall wall = go.AddComponent<PermanentWall>();
        wall.EnemyId = "PermanentWall";
        wall._wallId = "cave_wall";
        wall._permanentDestruction = true;
        go.AddComponent<BoxCollider2D>();
        GameObject piece = new GameObject("Piece");
        piece.transform.parent = go.transform;
        piece.AddComponent<MeshRenderer>();
        piece.AddComponent<Rigidbody2D>().isKinematic = true;
        wall._wallComponents = new[] { piece };
        GameObject blocker = new GameObject("Blocker");
        blocker.transform.parent = go.transform;
        wall._physicalObjects = new[] { blocker };
        wall._blowupParticlesPrefab = new GameObject("BlowUp");
        go.SetActive(true);
        return wall;
    }

    static PermanentNode permanentNode()
    {
        GameObject go = new GameObject("Node");
        go.SetActive(false);
        PermanentNode node = go.AddComponent<PermanentNode>();
        node._objectId = "altar";
        node._onNode = new GameObject("On");
        node._offNode = new GameObject("Off");
        go.SetActive(true);
        return node;
    }

    // Job 16: a permanent wall broken once (its pieces ease down to nothing, then it is gone) and
    // a permanent node completed once stay so when the level is loaded again.
    [Fact]
    public void brokenWallAndCompletedNodeStayChangedAfterReload()
    {
        startLevel();
        PermanentWall wall = permanentWall();
        GameObject blocker = wall._physicalObjects[0];
        PermanentNode node = permanentNode();
        step();
        Assert.True(node._onNode.activeSelf && !node._offNode.activeSelf);
        wall.dealDamage(100);
        node.setCompleted();
        step();
        Assert.True(blocker == null, log);
        step(180);
        Assert.True(wall == null, log);

        restart();
        startLevel();
        wall = permanentWall();
        node = permanentNode();
        step();
        Assert.True(wall == null && !node._onNode.activeSelf && node._offNode.activeSelf, log);
    }

    // Job 16: a delayed trigger starts a scripted move; every object arrives exactly at the target
    // and the finish trigger fires once all have.
    [Fact]
    public void delayedMoveBringsEveryObjectToItsTargetThenFiresItsFinishTrigger()
    {
        startLevel();
        SetConditionTrigger arrived = add<SetConditionTrigger>("Arrived");
        arrived._condition = "platforms_arrived";
        arrived._done = true;
        ScriptTriggerMoveTo move = add<ScriptTriggerMoveTo>("Move");
        move._targetPosition = new GameObject("Target").transform;
        move._targetPosition.position = new Vector3(3f, 2f, 0f);
        move._time = 1f;
        move._easeType = iTween.EaseType.easeInOutSine;
        move._objects = new[] { new GameObject("PlatformA"), new GameObject("PlatformB") };
        move._objects[1].transform.position = new Vector3(-4f, 0f, 0f);
        move._onFinishedTrigger = arrived;
        ScriptTriggerAfterTime delay = add<ScriptTriggerAfterTime>("Delay");
        delay._delay = 0.5f;
        delay._targetObjects = new[] { move.gameObject };
        delay._targetFunction = "trigger";
        step();

        delay.trigger();
        step(25);
        Assert.Equal(Vector3.zero, move._objects[0].transform.position);
        step(50);
        Assert.False(ConditionManager.isConditionSet("platforms_arrived"));
        step(30);
        Assert.True(delay == null, "a delayed trigger removes itself once it has fired");
        foreach (GameObject go in move._objects) Assert.Equal(move._targetPosition.position, go.transform.position);
        Assert.True(ConditionManager.isConditionSet("platforms_arrived"), log);
    }

    // Job 16: destroy and camera triggers act for the main player only and remove themselves.
    [Fact]
    public void destroyAndCameraTriggersActForTheMainPlayer()
    {
        PlayerController player = startLevel();
        GameObject rock = new GameObject("Rock");
        DestroyTrigger destroy = add<DestroyTrigger>("DestroyArea");
        destroy._targets = new[] { rock };
        CameraTrigger cameraTrigger = add<CameraTrigger>("CameraArea");
        cameraTrigger._useZoom = true;
        cameraTrigger._zoomFactor = 2f;
        cameraTrigger._destroyOnTrigger = true;
        Assert.True(SpawnManager.getInstance().insertNewPlayer(1), log);
        step(3);
        PlayerController second = PlayerManager.getInstance().getPlayerAtIndex(1);
        enter(destroy, second);
        enter(cameraTrigger, second);
        step();
        Assert.True(rock != null && destroy != null && cameraTrigger != null, "a second player does not fire them");

        enter(destroy, player);
        enter(cameraTrigger, player);
        step(120);
        Assert.True(rock == null && destroy == null && cameraTrigger == null, log);
        Assert.InRange(GameController.getInstance()._gameCamera.GetComponent<tk2dCamera>().ZoomFactor, 1.9f, 2f);
    }

    static WaveSpawner waveSpawner(WaveSpawnerWave wave)
    {
        WaveSpawner spawner = add<WaveSpawner>("WaveSpawner");
        spawner.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        BoxCollider2D area = new GameObject("SpawnArea").AddComponent<BoxCollider2D>();
        area.size = new Vector2(4f, 1f);
        area.transform.parent = spawner.transform;
        spawner._spawnArea = area;
        spawner._waves = new[] { wave };
        return spawner;
    }

    static DummyEnemy enemyTemplate(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        DummyEnemy enemy = go.AddComponent<DummyEnemy>();
        enemy.EnemyId = "dummy";
        return enemy;
    }

    static DummyEnemy[] liveEnemies()
    {
        return Object.FindObjectsOfType<DummyEnemy>().Where(e => e.gameObject.activeInHierarchy).ToArray();
    }

    // Job 16: a wave spawner runs its wave while the main player is inside and fires its finish
    // trigger once the spawned enemies are dead.
    [Fact]
    public void waveSpawnerSpawnsItsWaveAndFiresItsFinishTriggerWhenCleared()
    {
        PlayerController player = startLevel();
        WaveStatic wave = add<WaveStatic>("Wave");
        wave._enemies = new[] { enemyTemplate("Enemy1").gameObject, enemyTemplate("Enemy2").gameObject };
        wave._maxLiveEnemiesCount = -1;
        wave._sequence = true;
        wave._maxCoinValue = -1;
        WaveSpawner spawner = waveSpawner(wave);
        SetConditionTrigger cleared = add<SetConditionTrigger>("Cleared");
        cleared._condition = "arena_cleared";
        cleared._done = true;
        spawner._onFinishTrigger = cleared;
        step(5);
        Assert.Empty(liveEnemies());

        enter(spawner, player);
        step(5);
        DummyEnemy[] enemies = liveEnemies();
        Assert.True(enemies.Length == 2, log);
        foreach (DummyEnemy enemy in enemies) enemy.kill(DamageReceiver.KillReason.Normal);
        step(5);
        Assert.Empty(liveEnemies());
        Assert.True(ConditionManager.isConditionSet("arena_cleared"), log);
        Assert.True(spawner == null, "a finished spawner is removed");
    }

    // gaps.md D: a looping wave that restarts with an enemy still alive drops its onKilled
    // handler (the old exact-type check never matched an Enemy subclass).
    [Fact]
    public void loopingWaveReleasesItsEnemiesWhenItRestarts()
    {
        PlayerController player = startLevel();
        Wave wave = add<Wave>("Wave");
        wave._enemyPrefabs = new[] { enemyTemplate("Enemy").gameObject };
        wave._totalCount = 2;
        wave._maxLiveEnemiesCount = -1;
        wave._minEnemiesCountForFinish = 1;
        wave._maxCoinValue = -1;
        WaveSpawner spawner = waveSpawner(wave);
        spawner._loop = true;
        step();
        enter(spawner, player);
        step(3);
        DummyEnemy[] first = liveEnemies();
        Assert.True(first.Length >= 2, log);
        first[0].kill(DamageReceiver.KillReason.Normal);
        step(3);
        Assert.Null(first[1].onKilled);
        Assert.True(liveEnemies().Length > 2, "the wave starts again");
    }

    // Issue 9: a Modifier attached to an enemy scales the damage it takes; attaching another
    // removes the first.
    [Fact]
    public void modifierOnAnEnemyScalesDamageTakenUntilReplaced()
    {
        startLevel();
        DummyEnemy enemy = enemyTemplate("Enemy");
        enemy.EnemyId = "PlatformEnemy";
        enemy._canAttachModifier = true;
        enemy.gameObject.AddComponent<BoxCollider2D>();
        enemy.gameObject.SetActive(true);
        Modifier weakness = add<Modifier>("Weakness");
        weakness._damageTakenMultiplier = 2f;
        Modifier armour = add<Modifier>("Armour");
        armour._damageTakenMultiplier = 0.5f;
        step();
        enemy.attachModifier(weakness);
        step();
        enemy.dealDamage(10);
        Assert.True(enemy.getLifeLeft() == 20, log);

        enemy.attachModifier(armour);
        step(5);
        enemy.dealDamage(10);
        Assert.Equal(15, enemy.getLifeLeft());
        Assert.Same(armour, enemy.GetComponents<Modifier>().Single().originalInstance);
    }

    DialogueBox dialogueBox()
    {
        return Object.FindObjectsOfType<DialogueBox>().SingleOrDefault(b => b.enabled);
    }

    void assertShown(string name, string text)
    {
        DialogueBox box = dialogueBox();
        Assert.True(box != null, log);
        Assert.Equal(name, box._name.text);
        Assert.Equal(text, box._text.text);
    }

    // Job 17: a unique dialogue entered by the main player shows its chain row by row, each row
    // closed by input, and is not shown again after a reload.
    [Fact]
    public void uniqueDialogueShowsItsChainInOrderOnce()
    {
        PlayerController player = startLevel();
        OpenDialogueTrigger trigger = add<OpenDialogueTrigger>("DialogueArea");
        trigger._dialogueId = "test_1";
        trigger._isUnique = true;
        step();
        enter(trigger, player);
        step();
        assertShown("Bob", "Who goes there?");
        press("MenuYes");
        assertShown("Kate", "Just a friend.");
        press("MenuSkipDialog");
        Assert.Null(dialogueBox());

        restart();
        player = startLevel();
        trigger = add<OpenDialogueTrigger>("DialogueArea");
        trigger._dialogueId = "test_1";
        trigger._isUnique = true;
        step();
        Assert.True(trigger == null, "a unique dialogue already shown removes its trigger");
    }

    // Job 17: WaitForDialogTrigger opens its chain and fires its trigger only after the last row
    // closes (the last row closes with Fire).
    [Fact]
    public void waitForDialogTriggerFiresAfterTheLastRow()
    {
        startLevel();
        SetConditionTrigger after = add<SetConditionTrigger>("AfterTalk");
        after._condition = "talked";
        after._done = true;
        WaitForDialogTrigger wait = add<WaitForDialogTrigger>("Talk");
        wait._dialogueId = "test_1";
        wait._triggerOnDialogClosed = after;
        step();
        wait.trigger();
        step();
        assertShown("Bob", "Who goes there?");
        press("MenuYes");
        Assert.False(ConditionManager.isConditionSet("talked"));
        assertShown("Kate", "Just a friend.");
        press("Fire");
        Assert.Null(dialogueBox());
        Assert.True(ConditionManager.isConditionSet("talked"), log);
        Assert.True(wait == null);
    }

    // Job 18: entering levels marks their map sections visited; the marks and the objective set
    // on the way are saved, and the pause menu shows them with the visited share of the map. The
    // mark bobs (EaseUtils, issue 9) up to exactly its height while the game is paused.
    [Fact]
    public void visitedSectionsMarksAndObjectiveAreSavedAndShownInThePauseMenu()
    {
        startLevel();
        Assert.True(MapManager.getInstance().isSectionVisited(Scenes.FirstLevel));
        Assert.False(MapManager.getInstance().isSectionVisited(Scenes.SecondLevel));
        LevelManager.getInstance().loadLevel(Scenes.SecondLevel);
        step(3);
        MapManager.getInstance().addSectionType(Scenes.FirstLevel, MapManager.CellType.Objective);
        ObjectivesManager.getInstance().setCurrentObjectiveId("objective_mother_roll");

        restart();
        startLevel();
        GameController.getInstance().openIngameMenu();
        step(2);
        IngameMenu menu = Object.FindObjectOfType<IngameMenu>();
        Assert.True(menu != null, log);
        Assert.Equal("100 %", menu._labelPercentage.text);
        Assert.Equal("Find the Mother Roll in the caves.", menu._labelObjective.text);
        MarkerIcon mark = menu._grid._content.GetComponentsInChildren<MarkerIcon>().Single();
        Assert.StartsWith("MarkerObjective", mark.name);
        float top = 0f;
        for (int i = 0; i < 90; i++)
        {
            step();
            top = Mathf.Max(top, mark._marker.transform.localPosition.y);
        }
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(mark.VerticalDistance, top, 4);
    }

    // Job 20: texts are looked up in the language file; a missing language falls back to English.
    [Fact]
    public void textsComeFromTheLanguageFileWithEnglishFallback()
    {
        tk2dTextMesh label = add<tk2dTextMesh>("Label");
        label.text = "pause_resume";
        label.gameObject.AddComponent<LanguageTextTranslator>();
        step();
        Assert.Equal("Resume", label.text);

        LanguageManager.getInstance().setLanguage("klingon");
        Assert.Equal("Just a friend.", LanguageManager.getInstance().getText("dialogue_test_2"));
        Assert.Equal("<no_such_text>", LanguageManager.getInstance().getText("no_such_text"));
    }

    static AudioSource[] musicSources()
    {
        return MusicManager.getInstance().GetComponents<AudioSource>().Where(s => s != null).ToArray();
    }

    // Job 21: the level's map music starts at full volume; a music area cross-fades to its track;
    // the master volume caps the tracks; the map music and the music list chosen are saved and
    // used after a restart.
    [Fact]
    public void levelMusicCrossFadesToAnAreaTrackAndIsSaved()
    {
        PlayerController player = startLevel();
        AudioSource levelMusic = musicSources().Single();
        Assert.True(levelMusic.isPlaying && levelMusic.volume == 1f, log);
        Assert.Equal(Scenes.FirstLevel, SaveManager.getInstance().getString("saved_map_music", ""));

        MusicAreaTrigger area = add<MusicAreaTrigger>("MusicArea");
        area._musicToPlay = AudioClip.Create("cave_theme", 44100, 1, 44100, false);
        step();
        enter(area, player);
        step();
        AudioSource areaMusic = musicSources().Single(s => s.clip == area._musicToPlay);
        Assert.True(areaMusic.volume < 0.1f && levelMusic.volume > 0.9f);
        step(60);
        Assert.True(levelMusic == null && areaMusic.volume == 1f, log);

        tk2dUIAudioManager.Instance.MasterMusicVolume = 0.5f;
        Assert.Equal(0.5f, areaMusic.volume, 3);
        MusicManager.getInstance().setMusicList("after_boss");
        restart();
        startLevel();
        Assert.Equal("level_01_after_boss", musicSources().Single().clip.name);
        Assert.Equal(0.5f, musicSources().Single().volume, 3);
    }

    // Job 21: the same clip is not restarted within its repeat window.
    [Fact]
    public void oneShotSoundsOfOneClipAreThrottled()
    {
        AudioClip clip = AudioClip.Create("explosion", 88200, 1, 44100, false);
        tk2dUIAudioManager audio = tk2dUIAudioManager.Instance;
        step();
        int before = audio.GetComponents<AudioSource>().Length;
        AudioManager.playOneShot(clip);
        AudioManager.playOneShot(clip);
        Assert.Equal(before + 1, audio.GetComponents<AudioSource>().Length);
        step(4);
        AudioManager.playOneShot(clip);
        Assert.Equal(before + 2, audio.GetComponents<AudioSource>().Length);
    }
}
