/*
 * Drives the first level through the base class's frame-stepping harness, with faked keyboard
 * text, key presses and joystick connections, and checks the cheat words, the screenshot key,
 * gamepad rumble, controller assignment and the out-of-view key indicator. Each test starts with
 * level(), which loads the scene and returns the main player. Helpers build scene-like objects:
 * turret() and explosion() fill their components while inactive, and child() hangs named parts
 * under them. Lines the game writes to mLog serve as failure messages and, through noExceptions(),
 * as a check that nothing threw.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 38 (cheat words), 39 (screenshot key), 40 (gamepad vibration) and 41 (controllers and
/// input hints), in the level scene of host/Scenes.cs.
/// </summary>
public class CheatTests : GameTest
{
    /// <summary>
    /// Every logged line joined into one string, passed as an assertion message so a failure shows
    /// everything the game logged.
    /// </summary>
    string log { get { return string.Join("\n", mLog); } }

    void noExceptions()
    {
        // Looks for the first line tagged as an exception; with none, first is null and the
        // assertion passes, otherwise that line becomes the failure message.
        string first = mLog.FirstOrDefault(l => l.StartsWith("[exception]"));
        Assert.True(first == null, first);
    }

    // The first level loaded as the game loads it (GameController creates the CheatManager); its main player.
    PlayerController level()
    {
        LevelManager.getInstance().loadLevel(Scenes.FirstLevel);
        // Three frames pass after the load before the main player is looked up.
        step(3);
        PlayerController player = PlayerManager.getInstance().getMainPlayer();
        Assert.True(player != null, log);
        return player;
    }

    // Typed a letter a frame, then the pause after which CheatManager checks the word.
    static void type(string word)
    {
        // One letter per frame.
        foreach (char c in word) { Input.TypeText(c.ToString()); step(); }
        step(40);
    }

    /// <summary>
    /// Creates a named object under parent at the given local position, the parent's origin by
    /// default.
    /// </summary>
    static GameObject child(GameObject parent, string name, Vector3 local = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go;
    }

    // An enemy as the scene holds it, its render object drawn by a renderer.
    static EnemyTurretOpen turret(Vector3 pos)
    {
        GameObject go = new GameObject("EnemyTurretOpen");
        // The object stays inactive while its components are added and filled, so their Awake and
        // OnEnable run only at SetActive(true), with every field already set.
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>().size = Vector2.one;
        EnemyTurretOpen e = go.AddComponent<EnemyTurretOpen>();
        e.EnemyId = "EnemyTurretOpen";
        // Empty arrays, not null, for the modifier particle positions.
        e._modifierParticlesHeadPosition = new Transform[0];
        e._modifierParticlesFeetPosition = new Transform[0];
        e._renderObject = child(go, "Render");
        e._renderObject.AddComponent<MeshRenderer>();
        e._renderObject.AddComponent<SkeletonAnimation>();
        e._animationNames = new[] { "idle", "alert", "shoot", "die", "hide", "open", "idle2" };
        GameObject detect = child(go, "PlayerDetect");
        detect.AddComponent<BoxCollider2D>().isTrigger = true;
        e._playerDetect = detect.AddComponent<PlayerDetect>();
        e._firePosition = child(go, "FirePosition").transform;
        e._bulletPrefab = (GameObject)Resources.Load("player/bullets/bullet_blaster");
        go.SetActive(true);
        return e;
    }

    [Fact]
    public void cheatWordsTypedInTheLevelDoWhatTheirCodeSays()
    {
        PlayerController p = level();
        BankManager bank = BankManager.getInstance();
        SpawnManager spawn = SpawnManager.getInstance();

        // The check is equality with 1000000, so the word sets this exact balance on a level that
        // starts with none.
        type("greed");
        Assert.Equal(1000000, bank.getAvailableCoins());

        // Damage 2 from a point one unit to the player's right; the next assert proves the player
        // really lost life first.
        p.dealDamage(2, p.transform.position + Vector3.right);
        Assert.True(p.getLife() < p.getTotalLife());
        type("health");
        Assert.Equal(p.getTotalLife(), p.getLife());

        // One partial token before the word: afterwards there is one full token, no partial one,
        // and total life has grown by exactly one token's worth.
        spawn.addPartialHealthToken();
        int life = p.getTotalLife();
        type("token");
        Assert.Equal(1, spawn.getHealthTokensCount());
        Assert.Equal(0, spawn.getPartialHealthTokensCount());
        Assert.Equal(life + spawn.getLifePerFullToken(), p.getTotalLife());

        ItemsManager items = ItemsManager.getInstance();
        SpreadsheetWeaponsData[] weapons = ConfigManager.getInstance().WeaponsSpreadSheet.dataArray;
        // At least one weapon is still unbought, so the check after the word shows a change.
        Assert.Contains(weapons, w => !items.isItemBought(w));
        type("maim");
        Assert.All(weapons, w => Assert.True(items.isItemBought(w)));

        // One turret two units from the player, inside the camera's view, and one sixty units
        // away, outside it; two frames let both start.
        EnemyTurretOpen seen = turret(new Vector3(2f, 1f, 0f)), away = turret(new Vector3(60f, 1f, 0f));
        step(2);
        Assert.False(seen.isDead());
        type("kill");
        // A killed enemy may already be destroyed, which Unity's == reports as null.
        Assert.True(seen == null || seen.isDead(), "the enemy in view is killed");
        Assert.False(away.isDead(), "the enemy out of view lives");

        GameObject crosshair = GameObject.Find("crosshair");
        GameObject render = crosshair.GetComponent<Crosshair>()._renderObject;
        // The word toggles the crosshair's render object: off after the first time, back on after
        // the second.
        type("cursor");
        Assert.False(render.activeSelf);
        type("cursor");
        Assert.True(render.activeSelf);

        // A no-op handler keeps a browser from opening while LastOpenedURL still records the
        // address.
        Engine.OpenURLHandler = url => { };
        type("twitch");
        Assert.NotNull(Object.FindObjectOfType<TwitchConnection>());
        Assert.StartsWith("https://api.twitch.tv/kraken/oauth2/authorize", Engine.LastOpenedURL);
        Object.Destroy(GameObject.Find("Twitch Connection"));

        // A preference set just before the word must be gone afterwards.
        PlayerPrefs.SetInt("some_pref", 1);
        type("reset");
        // 120 frames give the reload time to finish.
        step(120);
        // Two load lines for the first level: the one from level() and the reload the word
        // triggers.
        Assert.Equal(2, mLog.Count(l => l.StartsWith("[scene] load " + Scenes.FirstLevel)));
        Assert.Equal(0, BankManager.getInstance().getAvailableCoins());
        Assert.Equal(0, SpawnManager.getInstance().getHealthTokensCount());
        Assert.False(PlayerPrefs.HasKey("some_pref"));
        Assert.True(PlayerManager.getInstance().getMainPlayer() != null, log);
        noExceptions();
    }

    [Fact]
    public void aWordCountsOnlyWholeAndTypedWithoutAPause()
    {
        level();
        BankManager bank = BankManager.getInstance();
        // An incomplete word, a word with an extra letter, and a word split by a 40-frame pause
        // all leave the coins at zero; the same word in capitals works, so case does not matter.
        type("gree");
        type("greedy");
        Input.TypeText("gr"); step(40);
        type("eed");
        Assert.Equal(0, bank.getAvailableCoins());
        type("GREED");
        Assert.Equal(1000000, bank.getAvailableCoins());
    }

    [Fact]
    public void keyOWritesNumberedScreenshotsIntoTheWorkingFolder()
    {
        string cwd = Directory.GetCurrentDirectory();
        // Screenshots go into the working folder, so it points at the save folder here and is
        // restored in finally.
        Directory.SetCurrentDirectory(mSaveFolder);
        try
        {
            level();
            // The scene's screenshot object, and a second copy as a scene loaded again would bring: it removes itself.
            ScreenshotManager scene = Object.FindObjectOfType<ScreenshotManager>();
            // A second manager, as a reloaded scene would bring; one frame later only the scene's
            // own remains.
            new GameObject("Screenshots").AddComponent<ScreenshotManager>();
            step();
            Assert.Equal(new[] { scene }, Object.FindObjectsOfType<ScreenshotManager>());

            for (int i = 0; i < 2; i++)
            {
                // The key is down for one frame and up for five before the next press.
                Input.SetKey(KeyCode.O, true);
                step();
                Input.SetKey(KeyCode.O, false);
                step(5);
            }
            // Sorting by length, then by name, puts the files in numeric order, so
            // screenshot_9.png comes before screenshot_10.png.
            string[] shots = Directory.GetFiles(mSaveFolder, "screenshot_*.png").Select(Path.GetFileName).OrderBy(f => f.Length).ThenBy(f => f).ToArray();
            Assert.Equal(2, shots.Length);
            // The digits sit between the 11-character prefix and the 4-character extension:
            // screenshot_12.png, of length 17, gives Substring(11, 2), which is "12".
            int n = int.Parse(shots[0].Substring(11, shots[0].Length - 15));
            // The two presses wrote consecutive numbers.
            Assert.Equal("screenshot_" + (n + 1) + ".png", shots[1]);
            byte[] png = File.ReadAllBytes(Path.Combine(mSaveFolder, shots[0]));
            // The first four bytes of the standard PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4).ToArray());
            // Bytes 16 to 19 are the big-endian image width in the IHDR chunk, after the 8-byte
            // signature and the chunk's 4-byte length and 4-byte type.
            Assert.Equal(Screen.width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            noExceptions();
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    // An explosion as a bomb's prefab holds it: particles and the blast mesh, far from the player.
    static Explosion explosion(Vector3 pos)
    {
        GameObject go = new GameObject("Explosion");
        go.SetActive(false);
        go.transform.position = pos;
        Explosion e = go.AddComponent<Explosion>();
        e._radius = 1f;
        e._cameraShakeTime = 0.5f;
        e._cameraShakeAmount = 0.1f;
        e._particles = child(go, "Particles");
        e._particles.AddComponent<ParticleSystem>();
        GameObject mesh = child(go, "Mesh");
        // The blast mesh starts inactive, and its one texture is a 1x1 placeholder.
        mesh.SetActive(false);
        mesh.AddComponent<MeshFilter>();
        mesh.AddComponent<MeshRenderer>();
        e._explosionMesh = mesh.AddComponent<ExplosionMesh>();
        e._explosionMesh._textures = new[] { new Texture2D(1, 1, TextureFormat.RGB24, false) };
        go.SetActive(true);
        return e;
    }

    [Fact]
    public void hitsAndExplosionsRumbleThePlayersGamepadThenStop()
    {
        PlayerController p = level();
        // A virtual pad; one frame lets it be assigned to a player.
        Joystick pad = ReInput.ConnectJoystick();
        step();

        p.dealDamage(2, p.transform.position + Vector3.right);
        step();
        // Damage 2 on the hurt levels 1..4: a third of the way from HurtMinVibration to HurtMaxVibration.
        float hurt = p.HurtMinVibration + (p.HurtMaxVibration - p.HurtMinVibration) / 3f;
        // Compared to three decimal places.
        Assert.Equal(hurt, pad.vibrationLeftMotor, 3);
        Assert.Equal(hurt, pad.vibrationRightMotor, 3);
        // The shake duration in frames at 60 per second, plus one; a 0.5 s shake gives 31 frames,
        // after which the motors are off.
        step(Mathf.CeilToInt(p.HurtCameraShakeDuration * 60f) + 1);
        Assert.Equal(0f, pad.vibrationLeftMotor);

        // Thirty units from the player, yet both motors take the blast's full vibration amount.
        Explosion blast = explosion(new Vector3(30f, 1f, 0f));
        step(2);
        Assert.Equal(blast._vibrationAmount, pad.vibrationLeftMotor, 3);
        GameController.getInstance().pause();                 // paused: stopped, the time left kept
        step(60);
        Assert.Equal(0f, pad.vibrationLeftMotor);
        GameController.getInstance().resume();
        step();
        // After resume the rumble returns at full amount, so the pause did not use up its time; 30
        // more frames end it.
        Assert.Equal(blast._vibrationAmount, pad.vibrationRightMotor, 3);
        step(30);
        Assert.Equal(0f, pad.vibrationLeftMotor);
        Assert.Equal(0f, pad.vibrationRightMotor);
        noExceptions();
    }

    [Fact]
    public void connectedGamepadGoesToItsPlayerAndSwapsCrosshairAndHints()
    {
        level();
        // A tutorial sign of the level: the keyboard hint or the gamepad hint.
        GameObject sign = new GameObject("JumpHint");
        // Inactive until both hint objects are assigned, for the same reason as in turret().
        sign.SetActive(false);
        InputDependentObject hint = sign.AddComponent<InputDependentObject>();
        hint._keyboardObject = child(sign, "Keyboard");
        hint._gamePadObject = child(sign, "Gamepad");
        sign.SetActive(true);
        step();
        Player player0 = ReInput.players.GetPlayer(0), player1 = ReInput.players.GetPlayer(1);
        Assert.True(GameObject.Find("crosshair") != null, log);
        Assert.True(hint._keyboardObject.activeSelf && !hint._gamePadObject.activeSelf);

        // First pad to player 0, second to player 1; the system player still counts both, while
        // the mouse maps and crosshair go away and the gamepad hint shows.
        Joystick first = ReInput.ConnectJoystick(), second = ReInput.ConnectJoystick();
        step(2);
        Assert.Equal(new[] { first }, player0.controllers.Joysticks);
        Assert.Equal(new[] { second }, player1.controllers.Joysticks);
        Assert.Equal(2, ReInput.players.SystemPlayer.controllers.joystickCount);
        Assert.True(GameObject.Find("crosshair") == null, "the crosshair goes with the mouse");
        Assert.False(player0.controllers.maps.AreMapsEnabled(ControllerType.Mouse));
        Assert.True(!hint._keyboardObject.activeSelf && hint._gamePadObject.activeSelf);

        // Disconnected in reverse order; afterwards neither player holds a pad, the mouse maps are
        // enabled again and the keyboard hint returns.
        ReInput.DisconnectJoystick(second);
        ReInput.DisconnectJoystick(first);
        step(2);
        Assert.Empty(player0.controllers.Joysticks);
        Assert.Empty(player1.controllers.Joysticks);
        Assert.True(GameObject.Find("crosshair") != null, "back on the keyboard, the crosshair returns");
        Assert.True(player0.controllers.maps.AreMapsEnabled(ControllerType.Mouse));
        Assert.True(hint._keyboardObject.activeSelf && !hint._gamePadObject.activeSelf);

        // Gamepad 0 given to player 1 in the options is given to player 1 when it connects.
        InputManager.getInstance().assignGamepadToPlayer(0, 1);
        Joystick again = ReInput.ConnectJoystick();
        step(2);
        Assert.Empty(player0.controllers.Joysticks);
        Assert.Equal(new[] { again }, player1.controllers.Joysticks);
        // With only player 1 holding a pad, the keyboard hint stays.
        Assert.True(hint._keyboardObject.activeSelf);
        noExceptions();
    }

    [Fact]
    public void droppedKeyOutOfViewIsPointedAtFromTheScreenEdgeWithItsTimeLeft()
    {
        PlayerController p = level();
        // The key appears one unit from the player, inside the camera's view; two frames let it
        // start before it is caught.
        GameObject obj = (GameObject)Object.Instantiate(Resources.Load("keys/orb_key"), new Vector3(1f, 0.5f, 0f), Quaternion.identity);
        OrbKey key = obj.GetComponent<OrbKey>();
        key._doorId = "key_01";
        step(2);
        p.catchCarriable(key);
        // The button is held for two frames, then released.
        ReInput.players.GetPlayer(0).SetButton("Fire", true);   // firing drops what the player carries
        step(2);
        ReInput.players.GetPlayer(0).SetButton("Fire", false);
        UIKeyIndicator indicator = Object.FindObjectOfType<UIKeyIndicator>();
        step(30);
        Assert.Equal(0f, indicator._arrow.transform.localScale.x);  // in view: no arrow

        key.transform.position = new Vector3(40f, 1f, 0f);      // out of the game camera's view, to the right
        step(60);
        Camera ui = GameController.getInstance()._UICamera;
        // The arrow's position in the UI camera's viewport, where 1 is the right edge; 0.995 puts
        // it pinned at that edge.
        Vector3 arrow = ui.WorldToViewportPoint(indicator._arrow.transform.position);
        Assert.Equal(0.995f, arrow.x, 3);
        Assert.Equal(Vector3.one, indicator._arrow.transform.localScale);
        // The label shows the time left rounded up: 4.2 seconds shows "5".
        Assert.Equal(Mathf.CeilToInt(key.getTimeLeftToCatch()).ToString(), indicator._timeLabel.text);
        noExceptions();
    }
}
