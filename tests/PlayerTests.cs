/*
 * Tests player-facing game behaviour from start to finish: they load scenes through the test
 * engine, drive Rewired input players and the mouse, step frames, then check animation names,
 * rigidbody values, spawned bullets, HUD state and saved prefs. startLevel registers the first
 * level's builder, loads it and hands the main player to land, which records every track-0
 * animation start into mPlayed; played reads the latest one. run stands in for physics by sending
 * each player a ground contact every frame before stepping. Bullet hits and trigger entries are
 * also sent by hand with SendMessage. mSceneExtras must be set before startLevel, because the
 * builder reads it only when the scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;
using Xunit;

/// <summary>
/// Jobs 3 (options), 5 (level select), 7 (player moves), 8 (shooting), 9 (scream) and 10 (damage,
/// death, respawn, revive, second player), in the scenes of host/Scenes.cs, driven through the
/// input devices; Unity's contacts are sent by the test (no physics here).
/// </summary>
public class PlayerTests : GameTest
{
    /// <summary>
    /// Filled by the handler that land attaches, in start order. played reads the last entry, and
    /// tests search it for earlier ones such as hurt or revive. Entries come from anim, so an entry
    /// can be null.
    /// </summary>
    readonly List<string> mPlayed = new List<string>(); // animations started on the player's track 0


    // The first level loaded as the game loads it (host/Scenes.cs, plus what a test adds to the scene);
    // returns its main player, standing on the ground.
    PlayerController startLevel(params PlayerManager.AbilityType[] abilities)
    {
        // Abilities are unlocked before the load so the player the level spawns already has them.
        foreach (var a in abilities) PlayerManager.getInstance().unlockAbility(a);
        // The builder lambda runs at load time, not when it is registered, so it reads
        // mSceneExtras then. Each later load of this scene, such as the reload after a death, adds
        // the extras again.
        Engine.RegisterScene(Scenes.FirstLevel, () =>
        {
            Scenes.buildLevel("start");
            if (mSceneExtras != null) mSceneExtras();
        });
        LevelManager.getInstance().loadLevel(Scenes.FirstLevel);
        // Three frames are stepped before the main player is looked up. If there is none, the
        // assert prints the collected log.
        step(3);
        PlayerController p = PlayerManager.getInstance().getMainPlayer();
        Assert.True(p != null, string.Join("\n", mLog));
        land(p);
        return p;
    }

    /// <summary>
    /// Optional hook a test sets to add objects to the first level's scene. Null adds nothing.
    /// </summary>
    System.Action mSceneExtras;

    // Placed on the ground (no gravity here), and its animation starts are recorded.
    void land(PlayerController p)
    {
        // Only y is zeroed. x and z keep the spawn position.
        Vector3 pos = p.transform.position;
        p.transform.position = new Vector3(pos.x, 0, pos.z);
        // The handler reads the current track-0 animation when Start fires and maps it back to a
        // name through anim. Each land call adds one more handler, so landing the same player
        // twice would record each start twice.
        p._skeletonAnimation.state.Start += (state, track) => { if (track == 0) mPlayed.Add(anim(p)); };
    }

    // Steps frames with the ground under the players (the contacts Unity would send each physics step).
    void run(PlayerController p, int frames, bool grounded = true)
    {
        for (int i = 0; i < frames; i++)
        {
            // The ground is found again every frame, so a run that spans a level reload (as after
            // a death) uses the new scene's ground.
            Collider2D ground = GameObject.Find("Ground").GetComponent<Collider2D>();
            foreach (PlayerController player in PlayerManager.getInstance().getPlayerList())
                if (grounded || player != p)
                    player.SendMessage("OnCollisionStay2D", new Collision2D(ground, new ContactPoint2D(player.transform.position, Vector2.up)));
            step();
        }
    }

    /// <summary>
    /// Null until the first start is recorded.
    /// </summary>
    string played { get { return mPlayed.LastOrDefault(); } }

    static string anim(PlayerController p)
    {
        // Null when track 0 plays nothing.
        var entry = p._skeletonAnimation.state.GetCurrent(0);
        if (entry == null) return null;
        var data = p._skeletonAnimation.state.Data.SkeletonData;
        // Looks up each of the character's animationNames in the skeleton data and returns the
        // first whose Animation is the same object as the playing one. Returns null if none
        // matches.
        return PlayerManager.getInstance().getPlayerDetails(p.getPlayerCharacterType()).animationNames.FirstOrDefault(n => data.FindAnimation(n) == entry.Animation);
    }

    static Player input(int index = 0) { return ReInput.players.GetPlayer(index); }

    void noErrors()
    {
        // Only log lines containing lowercase "exception" count. The message lists them all, so a
        // failure shows each one.
        string errors = string.Join("\n", mLog.Where(l => l.Contains("exception")));
        Assert.True(errors == "", errors);
    }

    // Aims the mouse at a world point (the keyboard/mouse player aims with it).
    static void aimAt(Vector3 world)
    {
        // Converts through the game camera, so it needs a loaded level where GameController
        // exists.
        Input.SetMousePosition(GameController.getInstance()._gameCamera.WorldToScreenPoint(world));
    }

    static List<Bullet> bullets() { return Object.FindObjectsOfType<Bullet>().ToList(); }

    static void click(string name)
    {
        // Only active, enabled items match, so a same-named button on a closed popup is skipped.
        // If several match, the first one found wins.
        tk2dUIItem item = Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.name == name && i.isActiveAndEnabled);
        Assert.True(item != null, "no active item " + name);
        item.SimulateClick();
    }

    // Pushes a stick/arrow on a Rewired player for one switch of the controller page.
    static void push(Player player, float value)
    {
        // Holds the axis for two frames, releases it, then waits fifteen frames. Two calls in a
        // row therefore give two separate pushes rather than one long hold.
        player.SetAxis("Move_Horizontal", value);
        step(2);
        player.SetAxis("Move_Horizontal", 0);
        step(15);
    }

    [Fact]
    public void optionsSaveVolumesAndControllerAssignment()
    {
        // A joystick is connected before the menu loads, so the controller page has a gamepad
        // beside the keyboard.
        ReInput.ConnectJoystick();
        Application.LoadLevel(Scenes.MainMenu);
        step(60);
        click("Options");
        step(60);
        OptionsMenu options = Object.FindObjectOfType<OptionsMenu>();
        Assert.NotNull(options);

        // Setting Value stands in for a drag. The asserts check the effect without stepping a
        // frame: SFX through the audio manager, music through the "music_volume" pref (1 if the
        // key is missing).
        options._scrollbarSFX.Value = 0.3f;   // the sliders dragged
        options._scrollbarMusic.Value = 0.6f;
        Assert.Equal(0.3f, tk2dUIAudioManager.Instance.MasterSFXVolume);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("music_volume", 1f));

        // Controller page: the keyboard goes over to player 2, the gamepad stays with player 1.
        click("ControllersButton");
        step(30);
        // Two pushes to the right on the system player. The assert then expects the keyboard icon
        // to sit in the player 2 column.
        push(ReInput.players.SystemPlayer, 1);
        push(ReInput.players.SystemPlayer, 1);
        Assert.Equal(options._player2Column.localPosition.x, options._controllerKeyboard.transform.localPosition.x);
        click("Back");
        step(30);
        // Each default differs from the expected value, so a key that was never written fails:
        // keyboard expects 1 with default 0, gamepad expects 0 with default -5.
        Assert.Equal(1, PlayerPrefs.GetInt("saved_player_index_keyboard", 0));
        Assert.Equal(0, PlayerPrefs.GetInt("saved_player_index_gamepad_0", -5));
        click("Back");
        step(30);
        // Unity's == treats a destroyed object as null, so this passes once the popup object is
        // destroyed.
        Assert.True(options == null, "the options popup closed");

        // A new run of the game starts with the saved choices.
        Engine.Reset();
        ReInput.Reset();
        resetSingletons();
        ReInput.ConnectJoystick();
        Assert.Equal(0.3f, tk2dUIAudioManager.Instance.MasterSFXVolume);
        Assert.Equal(0.6f, tk2dUIAudioManager.Instance.MasterMusicVolume);
        Assert.Equal(1, InputManager.getInstance().getAssignedPlayerForKeyboardAndMouse());
        Assert.True(ReInput.players.GetPlayer(1).controllers.maps.AreMapsEnabled(ControllerType.Keyboard));
        Assert.False(ReInput.players.GetPlayer(0).controllers.maps.AreMapsEnabled(ControllerType.Keyboard));
        Assert.True(InputManager.getInstance().hasJoystick(0));
        noErrors();
    }

    static GameObject node(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the scene root.
        if (parent != null) go.transform.parent = parent.transform;
        return go;
    }

    static tk2dUIItem button(GameObject parent, string name, GameObject target, string method)
    {
        // Each button is wired to call the named method on target when clicked, which is what
        // click triggers.
        tk2dUIItem item = node(parent, name).AddComponent<tk2dUIItem>();
        item.sendMessageTarget = target;
        item.SendMessageOnClickMethodName = method;
        return item;
    }

    // The debug level-select screen as its scene holds it: a scrolling list of level buttons (each
    // label is the scene name), a drop-down of that level's spawn points, start and store buttons.
    static LevelSelectionController buildLevelSelection()
    {
        GameObject cam = node(null, "Camera");
        // The MainCamera tag lets Camera.main find this camera. The store test expects the store
        // to be parented to it.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<tk2dCamera>();
        GameObject root = node(null, "LevelSelection");
        LevelSelectionController select = root.AddComponent<LevelSelectionController>();
        select._scrollableArea = node(root, "Scroll").AddComponent<tk2dUIScrollableArea>();
        GameObject content = node(select._scrollableArea.gameObject, "Content");
        select._scrollableArea.contentContainer = content;
        // Each button is named after its scene and has its label at Body/Label, so click(level)
        // finds it by scene name. The button order matches _exits: the first level has "start",
        // the second has "entrance" and "cave".
        foreach (string level in new[] { Scenes.FirstLevel, Scenes.SecondLevel })
            node(node(button(content, level, root, "onButtonPressed").gameObject, "Body"), "Label").AddComponent<tk2dTextMesh>().text = level;
        select._exits = new[]
        {
            new LevelSelectionController.ExitInfo { names = new[] { "start" } },
            new LevelSelectionController.ExitInfo { names = new[] { "entrance", "cave" } },
        };
        select._levelText = node(root, "LevelText").AddComponent<tk2dTextMesh>();
        select._dropDown = node(root, "SpawnPoints").AddComponent<tk2dUIDropDownMenu>();
        select._dropDown.selectedTextMesh = node(select._dropDown.gameObject, "Selected").AddComponent<tk2dTextMesh>();
        // Loaded from Resources, so the prefab must exist at that path.
        select._storeMenu = Resources.Load<GameObject>("store/store_menu");
        button(root, "StartLevel", root, "onStartLevelButtonPressed");
        button(root, "Store1", root, "onOpenStore1ButtonPressed");
        button(root, "Store2", root, "onOpenStore2ButtonPressed");
        return select;
    }

    [Fact]
    public void levelSelectOpensTheStoreAndLoadsTheLevelAtTheChosenSpawn()
    {
        // Adds a "cave" spawn at (6, 2, 0) beside the "entrance" spawn that buildLevel makes,
        // which gives the drop-down two entries for the second level.
        Engine.RegisterScene(Scenes.SecondLevel, () =>
        {
            Scenes.buildLevel("entrance");
            PlayerSpawn cave = new GameObject("PlayerSpawn_cave").AddComponent<PlayerSpawn>();
            cave._spawnId = "cave";
            cave.transform.position = new Vector3(6, 2, 0);
        });
        LevelSelectionController select = buildLevelSelection();
        step(2);
        // After two frames the label shows the first listed level.
        Assert.Equal(Scenes.FirstLevel, select._levelText.text);

        click("Store2");
        step(30);
        StoreMenu store = Object.FindObjectOfType<StoreMenu>();
        Assert.True(store != null, string.Join("\n", mLog));
        // The Store2 button opens the store for player index 1.
        Assert.Equal(1, store._playerIndex);
        Assert.Same(Camera.main.transform, store.transform.parent);
        // Removed so it does not sit over the clicks that follow.
        Object.Destroy(store.gameObject);

        click(Scenes.SecondLevel);
        Assert.Equal(Scenes.SecondLevel, select._levelText.text);
        Assert.Equal(new List<string> { "entrance", "cave" }, select._dropDown.ItemList);
        // Index 1 is "cave" in ItemList order.
        select._dropDown.Index = 1;   // "cave" picked in the drop-down
        click("StartLevel");
        // The spawn id is already set on the click, before any frame runs. The level itself loads
        // in the frames stepped next.
        Assert.Equal("cave", SpawnManager.getInstance().getSpawnPointId());
        step(3);
        Assert.Equal(Scenes.SecondLevel, Application.loadedLevelName);
        PlayerController p = PlayerManager.getInstance().getMainPlayer();
        Assert.True(p != null, string.Join("\n", mLog));
        // Exact equality: the player must stand at the cave spawn's position.
        Assert.Equal(new Vector3(6, 2, 0), p.transform.position);
        noErrors();
    }

    [Fact]
    public void playerRunsJumpsDoubleJumpsRollsAndSlidesByInput()
    {
        // Roll is unlocked for the roll step near the end.
        PlayerController p = startLevel(PlayerManager.AbilityType.Roll);
        Rigidbody2D body = p.GetComponent<Rigidbody2D>();
        run(p, 3);
        Assert.Equal("stopped_aiming", played);

        input().SetAxis("Move_Horizontal", 1);
        run(p, 3);
        // Three frames at full right input must give exactly MinRunSpeed.
        Assert.Equal(p.MinRunSpeed, body.velocity.x);
        Assert.StartsWith("running", played);

        input().SetButton("Jump", true);
        run(p, 3);
        Assert.Equal(p.JumpVelocity, body.velocity.y);
        Assert.Equal("jumping", played);

        input().SetButton("Jump", false);
        // One airborne frame with Jump released, so the next press counts as a new press for the
        // double jump.
        run(p, 1, false);
        input().SetButton("Jump", true);
        run(p, 3, false);
        Assert.Equal(p.DoubleJumpVelocity, body.velocity.y);
        Assert.Equal("doublejump", played);

        input().SetButton("Jump", false);
        run(p, 10, false);
        // vy is taken before the third press. The assert needs the vertical speed afterwards to be
        // lower, which shows no new jump impulse was added.
        float vy = body.velocity.y;
        input().SetButton("Jump", true);
        run(p, 3, false);
        Assert.True(body.velocity.y < vy, "a third jump in the air is refused");
        input().SetButton("Jump", false);

        input().SetAxis("Move_Horizontal", 0);
        // Velocity is cleared and three grounded frames pass, so the roll starts from a
        // standstill.
        body.velocity = Vector2.zero;
        run(p, 3);
        input().SetButton("Roll", true);
        // totalForce is read before the roll frames. The rise afterwards must be at least
        // RollForce.
        float force = body.totalForce.x;
        run(p, 3);
        Assert.Equal("rolling", played);
        Assert.True(body.totalForce.x - force >= p.RollForce, "roll pushes the player forward");
        // 24 frames reach rolling_stop, then 12 more leave the player at rest in stopped_aiming.
        run(p, 24);
        Assert.Equal("rolling_stop", played);
        run(p, 12);
        Assert.Equal(0, body.velocity.x);
        Assert.Equal("stopped_aiming", played);
        noErrors();
    }

    [Fact]
    public void weaponsSpawnBulletsWithTheirSpeedAndDamageSwitchAndOverheat()
    {
        PlayerController p = startLevel();
        // The aim point is five units to the right of the player's center, so the shot's x
        // velocity must be positive.
        aimAt(p.getCenterPos() + new Vector3(5, 0, 0));
        run(p, 3);

        input().SetButton("Fire", true);
        run(p, 2);
        input().SetButton("Fire", false);
        Weapon blaster = p.getUsedWeapon();
        Assert.Equal("blaster", blaster.name);
        // Assert.Single needs exactly one bullet, so the scene must hold none before this shot.
        Bullet shot = Assert.Single(bullets());
        Assert.Equal(blaster._minBulletDamage, shot.Damage);
        // Speed is compared to 3 decimal places.
        Assert.Equal(blaster._minBulletSpeed, shot.getRigidbody().velocity.magnitude, 3);
        Assert.True(shot.getRigidbody().velocity.x > 0, "aimed right");
        Assert.Same(p.gameObject, shot.Owner);
        Assert.Contains(shot, BulletManager.getInstance().getBulletList());

        input().SetButton("Change", true);
        run(p, 2);
        input().SetButton("Change", false);
        Weapon shotgun = p.getUsedWeapon();
        Assert.Equal("shotgun", shotgun.name);
        var before = bullets();
        input().SetButton("Fire", true);
        run(p, 2);
        input().SetButton("Fire", false);
        // Except against the earlier snapshot keeps only the bullets from this shot.
        var spread = bullets().Except(before).ToList();
        Assert.Equal(shotgun._minBulletCountPerShot, spread.Count);
        // The upper bound is _maxBulletDamage - 1, so damage is expected to stay below the
        // maximum.
        Assert.All(spread, b => Assert.InRange(b.Damage, shotgun._minBulletDamage, shotgun._maxBulletDamage - 1));
        // A 0.001 tolerance on both ends allows for rounding in the speed.
        Assert.All(spread, b => Assert.InRange(b.getRigidbody().velocity.magnitude, shotgun._minBulletSpeed - 0.001f, shotgun._maxBulletSpeed + 0.001f));
        // At least two distinct normalized y directions among the pellets.
        Assert.True(spread.Select(b => b.getRigidbody().velocity.normalized.y).Distinct().Count() > 1, "the shotgun fans its pellets");

        // Holding fire overheats the weapon: it stops firing, the HUD shows the overheat message,
        // and it fires again once it has cooled down to its minimum.
        input().SetButton("Change", true);
        run(p, 2);
        input().SetButton("Change", false);
        input().SetButton("Fire", true);
        int frames = 0;
        while (blaster.canFire() && frames++ < 600) run(p, 1);
        Assert.False(blaster.canFire());
        before = bullets();
        // Twenty more frames with Fire held must produce no new bullet.
        run(p, 20);
        Assert.Empty(bullets().Except(before));
        Assert.NotNull(Object.FindObjectOfType<OverheatMessage>());
        before = bullets();
        while (!blaster.canFire() && frames++ < 1200) run(p, 1);
        // Fire is still held, so the ten frames after cooling must spawn a bullet.
        run(p, 10);
        Assert.NotEmpty(bullets().Except(before));
        noErrors();
    }

    [Fact]
    public void laserDrawsItsBeamAndRemoteBombDetonatesOnTheNextPress()
    {
        ConfigManager config = ConfigManager.getInstance();
        // Laser and remote bomb are equipped before the level loads, so the spawned player starts
        // with the laser and one Change press selects the remote.
        ItemsManager.getInstance().equipWeapon(config.getWeaponDataById("weapon_laser"), 0, 0);
        ItemsManager.getInstance().equipWeapon(config.getWeaponDataById("weapon_remote"), 1, 0);
        PlayerController p = startLevel();
        aimAt(p.getCenterPos() + new Vector3(5, 0, 0));
        run(p, 3);

        WeaponLaser laser = Assert.IsType<WeaponLaser>(p.getUsedWeapon());
        float energy = laser.getEnergy();
        input().SetButton("Fire", true);
        run(p, 20);
        TexturedPolyLine beam = laser._beamLine;
        Assert.True(laser.getEnergy() < energy, "the beam spends energy");
        // The beam's texture scale y is positive while firing and must drop to 0 after release.
        Assert.True(beam._textureScale.y > 0 && beam._localPoints.Length >= 2);
        Vector2 first = beam._localPoints[0], last = beam._localPoints[beam._localPoints.Length - 1];
        // The first and last local points must lie more than 100 units apart along x.
        Assert.True(last.x - first.x > 100, "the beam runs on to the right");
        // The mesh holds two vertices per polyline point.
        Assert.Equal(beam._localPoints.Length * 2, beam.GetComponent<MeshFilter>().mesh.vertices.Length);
        input().SetButton("Fire", false);
        run(p, 30);
        Assert.Equal(0, beam._textureScale.y);

        input().SetButton("Change", true);
        run(p, 2);
        input().SetButton("Change", false);
        Assert.IsType<WeaponRemote>(p.getUsedWeapon());
        input().SetButton("Fire", true);
        run(p, 10);
        input().SetButton("Fire", false);
        // Single: the bomb is the only bullet, and it stays after the first press.
        Bullet bomb = Assert.Single(bullets());
        run(p, 30);
        Assert.False(bomb.isDestroyed());
        input().SetButton("Fire", true);
        run(p, 2);
        input().SetButton("Fire", false);
        // Passes if the bomb object is destroyed (null by Unity's ==) or flagged isDestroyed.
        Assert.True(bomb == null || bomb.isDestroyed(), "second press detonates the bomb");
        Assert.Empty(bullets());
        noErrors();
    }

    [Fact]
    public void powerModifierFiresThePowerWeaponAndChangedWeaponsLeaveNoOldPowerWeapon()
    {
        PlayerController p = startLevel();
        aimAt(p.getCenterPos() + new Vector3(5, 0, 0));
        // The modifier with _usePowerFire is attached before any frame runs, so weapon 0 is the
        // power variant by the time it is read.
        Modifier power = new GameObject("PowerSource").AddComponent<Modifier>();
        power._usePowerFire = true;
        p._hitCollider.attachModifier(power);
        run(p, 3);
        Weapon weapon = p.getWeapon(0);
        // Replace strips the "(Clone)" suffix that Instantiate adds to names.
        Assert.Equal("blaster_POWER", weapon.name.Replace("(Clone)", ""));
        input().SetButton("Fire", true);
        run(p, 2);
        input().SetButton("Fire", false);
        Bullet shot = Assert.Single(bullets());
        Assert.Equal(weapon._minBulletDamage, shot.Damage);
        Assert.Equal(weapon._minBulletSpeed, shot.getRigidbody().velocity.magnitude, 3);

        // The store hands new weapons: the power weapons are made again, the old ones go away.
        p.updateWeapons(ItemsManager.getInstance().getEquipedWeaponPrefabs(0));
        step(2);
        Assert.Equal(1, p.GetComponentsInChildren<Weapon>().Count(w => w.name.StartsWith("blaster_POWER")));
        Assert.Equal(0, p.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("blaster_POWER") && t.GetComponent<Weapon>() == null));
        noErrors();
    }

    // An enemy as the scream sees it: a damage receiver with a collider on an enemy layer.
    class EnemyProbe : DamageReceiver
    {
        /// <summary>
        /// Counts onScreamReached calls. Every other override does nothing, so the probe takes no
        /// damage, never dies and refuses modifiers.
        /// </summary>
        public int screams;
        public override void onScreamReached(PlayerController sender) { screams++; }
        public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) { }
        public override void onBulletHit(Bullet bullet, Collider2D collider) { }
        public override void onPlayerCallReached(PlayerController sender, bool shake) { }
        public override void onHealthGiven(int amount) { }
        public override void onHealthTaken(int amount) { }
        public override void kill(KillReason reason) { }
        public override bool canAttachModifier() { return false; }
        public override void onModifierAttached(Modifier modifier) { }
        public override void fixedUpdate() { }
        public override bool shouldDestroy() { return false; }
    }

    static EnemyProbe enemyAt(Vector3 pos)
    {
        GameObject go = new GameObject("enemy");
        // The layer name must exist in the project, because NameToLayer returns -1 for an unknown
        // name.
        go.layer = LayerMask.NameToLayer("Platform Enemies");
        go.transform.position = pos;
        go.AddComponent<BoxCollider2D>();
        return go.AddComponent<EnemyProbe>();
    }

    [Fact]
    public void screamReachesNearbyEnemiesOnceAndSpendsEnergy()
    {
        PlayerController p = startLevel(PlayerManager.AbilityType.Scream);
        // The near enemy is 3 units to the right and the far one 9 units to the left. The asserts
        // expect the scream to reach the first but not the second.
        EnemyProbe near = enemyAt(p.getCenterPos() + new Vector3(3, 0, 0));
        EnemyProbe far = enemyAt(p.getCenterPos() + new Vector3(-9, 0, 0));
        // A blaster bullet placed 2 units above the player and moved onto the Enemy Bullet layer,
        // to check that the scream removes enemy shots.
        GameObject enemyShot = (GameObject)Object.Instantiate(Resources.Load("player/bullets/bullet_blaster"), p.getCenterPos() + new Vector3(0, 2, 0), Quaternion.identity);
        enemyShot.layer = LayerMask.NameToLayer("Enemy Bullet");
        run(p, 3);
        Assert.Equal(p.ScreamTotalEnergy, p.getScreamEnergy());

        input().SetButton("Scream", true);
        run(p, 2);
        input().SetButton("Scream", false);
        Assert.Equal("screaming", played);
        // Passes only when at least the cost was spent: if the total were 100 and the cost 30,
        // energy must end under 71.
        Assert.True(p.getScreamEnergy() < p.ScreamTotalEnergy - p.ScreamEnergyCost + 1, "energy spent");
        Assert.NotNull(Object.FindObjectOfType<ScreamEffect>());
        run(p, 40);
        // Reached exactly once over the whole 40 frames.
        Assert.Equal(1, near.screams);
        Assert.Equal(0, far.screams);
        Assert.True(enemyShot == null || enemyShot.GetComponent<Bullet>().isDestroyed(), "the scream destroys enemy bullets");
        Assert.Equal("stopped_aiming", played);

        // Not enough energy left for a second scream yet.
        input().SetButton("Scream", true);
        // Pressed again right away, the scream does not start: the animation stays stopped_aiming
        // and canScream is false.
        run(p, 3);
        input().SetButton("Scream", false);
        Assert.Equal("stopped_aiming", played);
        Assert.False(p.canScream());
        noErrors();
    }

    // An enemy shot hitting the player's hit box, as the physics would report it.
    static void shoot(PlayerController p, int damage)
    {
        // A blaster bullet one unit right of the player's center, on the Enemy Bullet layer and
        // carrying the given damage, is told it hit the player's hit collider with a rightward
        // normal.
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("player/bullets/bullet_blaster"), p.getCenterPos() + new Vector3(1, 0, 0), Quaternion.identity);
        go.layer = LayerMask.NameToLayer("Enemy Bullet");
        go.GetComponent<Bullet>().Damage = damage;
        go.SendMessage("OnCollisionEnter2D", new Collision2D(p._hitCollider.GetComponent<Collider2D>(), new ContactPoint2D(p.getCenterPos(), Vector2.right)));
    }

    static PlayerHud hud(int index)
    {
        // mIndex is private, so it is read by reflection. Single fails unless exactly one HUD has
        // that index.
        var field = typeof(PlayerHud).GetField("mIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        return Object.FindObjectsOfType<PlayerHud>().Single(h => (int)field.GetValue(h) == index);
    }

    [Fact]
    public void hitsLowerLifeUntilDeathAndTheLevelRestartsAtTheCheckpointWithTheSavedLife()
    {
        // Set before startLevel, so the checkpoint and respawn area are built into every load of
        // the first level, including the reload after death.
        mSceneExtras = () =>
        {
            PlayerSpawn checkpoint = new GameObject("PlayerSpawn_checkpoint").AddComponent<PlayerSpawn>();
            checkpoint.transform.position = new Vector3(8, 0, 0);
            checkpoint._spawnId = "checkpoint";
            GameObject area = new GameObject("RespawnArea");
            // The trigger entry is sent by hand below.
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.AddComponent<RespawnArea>()._playerSpawn = checkpoint;
        };
        PlayerController p = startLevel();
        int life = p.getLife();
        Assert.Equal(SpawnManager.getInstance().getInitialPlayerLife(), life);

        shoot(p, 2);
        run(p, 2);
        Assert.Equal(life - 2, p.getLife());
        // The player stands still, so the first recorded hurt animation must be hurt_stopped.
        Assert.Equal("hurt_stopped", mPlayed.First(a => a.StartsWith("hurt")));
        run(p, 20);
        // The bar shows the remaining share of life: with a life of 10 it would read 8/10 = 0.8.
        Assert.Equal((float)(life - 2) / life, hud(0)._healthBar.getValue(), 3);
        shoot(p, 2);
        run(p, 2);
        // A second hit right after the first leaves life unchanged.
        Assert.Equal(life - 2, p.getLife()); // still invulnerable after the hit

        // The main player walks into the respawn area: the checkpoint and the player's life are kept.
        GameObject.Find("RespawnArea").SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
        Assert.Equal("checkpoint", SpawnManager.getInstance().getSpawnPointId());

        // Sixty frames pass so the next shot is not absorbed like the second one above.
        run(p, 60);
        shoot(p, 10);
        run(p, 5);
        Assert.True(p.isDead());
        Assert.Contains("dead_end", mPlayed);
        Assert.Equal(0f, hud(0)._healthBar.getValue());

        // Alone and dead: after the respawn time the level is loaded again, the player at the checkpoint.
        run(p, 200);
        PlayerController respawned = PlayerManager.getInstance().getMainPlayer();
        // A different object than p shows the level was loaded again.
        Assert.True(respawned != null && respawned != p, string.Join("\n", mLog));
        Assert.Equal(new Vector3(8, 0, 0), respawned.transform.position);
        // Life comes back as the value kept at the checkpoint, life - 2, not the initial life.
        Assert.Equal(life - 2, respawned.getLife());
        Assert.False(respawned.isDead());
        noErrors();
    }

    [Fact]
    public void secondPlayerJoinsFromTheHudPromptRevivesTheMainPlayerAndLeavesOffScreen()
    {
        PlayerController p = startLevel();
        // Index 1 is empty before anyone joins, and its HUD prompt is at unit scale.
        Assert.Null(PlayerManager.getInstance().getPlayerAtIndex(1));
        Vector3 prompt = hud(1)._startMessage.transform.localScale;
        Assert.Equal(Vector3.one, prompt);

        // Fire on Rewired player 1 joins the second player.
        input(1).SetButton("Fire", true);
        run(p, 2);
        input(1).SetButton("Fire", false);
        PlayerController second = PlayerManager.getInstance().getPlayerAtIndex(1);
        Assert.True(second != null, string.Join("\n", mLog));
        Assert.Equal(2, PlayerManager.getInstance().getPlayerList().Count);
        Assert.False(second.isMainPlayer());
        Assert.Equal(PlayerManager.PlayerCharacterType.Kate, second.getPlayerCharacterType());
        run(p, 60);
        // A scale of (0, 0, 1) shrinks the prompt to nothing in x and y.
        Assert.Equal(new Vector3(0, 0, 1), hud(1)._startMessage.transform.localScale); // the prompt gives way to its HUD

        // The main player dies: an ownership orb appears, the partner catches it and becomes the main
        // player (the game goes on), then stands by the body and revives it.
        p.kill(DamageReceiver.KillReason.Normal);
        PlayerOwnership orb = null;
        // Polls for up to 10 frames, since getCurrentInstance stays null until the orb appears
        // after the kill.
        for (int i = 0; i < 10 && orb == null; i++) { run(p, 1); orb = PlayerOwnership.getCurrentInstance(); }
        Assert.True(p.isDead() && orb != null);
        // The orb entry is sent by hand, since no physics runs.
        orb.SendMessage("OnTriggerEnter2D", second.GetComponent<Collider2D>());
        Assert.True(second.isMainPlayer() && !p.isMainPlayer());
        // Moved onto the body so it stands beside the dead player.
        second.transform.position = p.transform.position;
        // 200 frames are not enough, but 60 more revive the player: the revive completes within
        // 200 to 260 frames of standing there.
        run(second, 200);
        Assert.True(p.isDead(), "revive takes its time");
        run(second, 60);
        Assert.False(p.isDead());
        // The revived player is back at full life.
        Assert.Equal(p.getTotalLife(), p.getLife());
        Assert.Contains("revive", mPlayed);
        Assert.Equal(Scenes.FirstLevel, Application.loadedLevelName);
        // Both objects still exist (Unity's == would call a destroyed one null), so the level was
        // not reloaded.
        Assert.True(p != null && second != null, "no restart");

        // The first player wanders off screen: after MaxOutOfBoundsTime it leaves, its life kept for
        // its return, and its HUD shows the join prompt again.
        shoot(p, 3);
        // x = 500 puts the player far off screen, after a 3-damage hit whose result the returning
        // player is checked against.
        p.transform.position = new Vector3(500, 0, 0);
        // Converts MaxOutOfBoundsTime seconds to frames at 60 per second and adds 30 to spare: 3
        // seconds would give 210 frames.
        run(second, (int)(p.MaxOutOfBoundsTime * 60) + 30);
        // Null by Unity's ==: the player object was destroyed.
        Assert.True(p == null, "left the game");
        Assert.Null(PlayerManager.getInstance().getPlayerAtIndex(0));
        run(second, 60);
        Assert.Equal(Vector3.one, hud(0)._startMessage.transform.localScale);
        // Fire on Rewired player 0 joins again at index 0.
        input(0).SetButton("Fire", true);
        run(second, 2);
        input(0).SetButton("Fire", false);
        PlayerController back = PlayerManager.getInstance().getPlayerAtIndex(0);
        Assert.NotNull(back);
        Assert.Equal(3, back.getLife());
        noErrors();
    }
}
