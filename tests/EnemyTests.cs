/*
 * Tests enemies inside a running level. Each test calls level() to build the first scene, step
 * frames and read the main player. It then places enemies with enemy<T>, which adds a body, a box
 * collider and a render child while the object is inactive, runs a wiring callback, and then
 * activates the object. Helpers drive the game from outside: shoot() delivers a hit from a
 * player-owned blaster bullet, sendEvent() raises Spine events that start attacks, bulletsOf()
 * finds an enemy's shots and coinTotal() makes the player collect every coin. shoot and coinTotal
 * read the player that level() stores, so level() must run before them. noExceptions() scans the
 * log that the base class collects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies as a level holds them (jobs 22-25): registered with UpdateManager by their Start, a
/// player spawned by the level, frames stepped through GameController.
/// </summary>
public class EnemyTests : GameTest
{
    /// <summary>
    /// Main player read by level(); it is null until level() runs, and shoot, coinTotal and the
    /// damage checks all use it.
    /// </summary>
    PlayerController mPlayer;

    // The first level as its scene starts (host/Scenes.cs): GameController spawns the player and drives UpdateManager.
    void level()
    {
        Scenes.buildLevel();
        // Frames run before the player is read, since the spawn comes from GameController's
        // frames, not from buildLevel itself.
        step(2);
        mPlayer = PlayerManager.getInstance().getMainPlayer();
    }

    // An enemy object as the scene holds it: built inactive, wired, then activated (Awake).
    static T enemy<T>(string id, Vector3 pos, Action<T, GameObject> wire) where T : Enemy
    {
        GameObject go = new GameObject(id);
        // Kept inactive so the enemy's Awake runs only at SetActive(true), after every field below
        // and in the wiring callback is set. Adding T to an active object would run Awake with its
        // fields still empty.
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<Rigidbody2D>();
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1, 1);
        // A 1x1 box raised by half a unit spans from the object's position up one unit, so the
        // position is the feet. An enemy at (3, 0) has its body over y 0..1, standing on the floor
        // top at y 0.
        box.offset = new Vector2(0, 0.5f);
        T e = go.AddComponent<T>();
        e.EnemyId = id;
        // Empty arrays, not null, so the enemy gets no particle anchor positions.
        e._modifierParticlesHeadPosition = new Transform[0];
        e._modifierParticlesFeetPosition = new Transform[0];
        GameObject render = child(go, "Render");
        // Skeleton enemies get a SkeletonAnimation on the render child, and the others get a mesh
        // renderer and a tk2dSprite. sendEvent reads the SkeletonAnimation from _renderObject, so
        // only skeleton enemies can receive events.
        EnemySkeleton skel = e as EnemySkeleton;
        if (skel != null)
        {
            render.AddComponent<SkeletonAnimation>();
            // Every skeleton enemy gets the same nine names by default. A test can replace them in
            // its wiring callback, as the turret test does.
            skel._animationNames = new[] { "walk", "idle", "death", "attack", "attack_strong", "a5", "a6", "a7", "a8" };
        }
        else
        {
            render.AddComponent<MeshRenderer>();
            render.AddComponent<tk2dSprite>();
        }
        e._renderObject = render;
        // The callback runs after the defaults, so it can overwrite any of them or add child
        // objects, and all of this still happens before Awake.
        wire(e, go);
        go.SetActive(true);
        return e;
    }

    // The level's tile map: a "Collisions" layer with a floor under the spawn (rows 0-1, world y -2..0).
    static tk2dTileMap tileMap(params (int x, int y)[] walls)
    {
        GameObject go = new GameObject("TileMap");
        // The origin at (-10, -2) with one-unit tiles puts tile column x at world x-10 and tile
        // row y at world y-2. So column 13 is world x 3, rows 0-1 cover world y -2..0 and the
        // floor top is y 0.
        go.transform.position = new Vector3(-10, -2, 0);
        tk2dTileMap map = go.AddComponent<tk2dTileMap>();
        map.width = 24;
        map.height = 12;
        // Only layer 0 is used, and it is named Collisions. SetTile takes (x, y, layer, tile),
        // where tile 0 is solid and -1 clears a cell, as the hole in the rules test does.
        map.data.tileMapLayers[0].name = "Collisions";
        // Two solid rows across all 24 columns form the floor.
        for (int x = 0; x < map.width; x++) { map.SetTile(x, 0, 0, 0); map.SetTile(x, 1, 0, 0); }
        // Wall cells are set on the same layer with the same tile index, on top of the floor.
        foreach (var w in walls) map.SetTile(w.x, w.y, 0, 0);
        return map;
    }

    /// <summary>
    /// Builds a Pathway whose points follow the order of the arguments, each given as a world
    /// position.
    /// </summary>
    static Pathway pathway(params Vector2[] points)
    {
        Pathway way = new GameObject("Pathway").AddComponent<Pathway>();
        way._points = points.Select(p => new PathPoint { pos = p }).ToList();
        return way;
    }

    /// <summary>
    /// Creates a named child under parent at a local offset, which defaults to the parent's origin.
    /// </summary>
    static GameObject child(GameObject parent, string name, Vector3 local = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>
    /// A trigger box centred on the parent with PlayerDetect on it. The size is in world units, so
    /// (12, 4) reaches 6 units to either side.
    /// </summary>
    static PlayerDetect area(GameObject parent, string name, Vector2 size)
    {
        GameObject go = child(parent, name);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = size;
        return go.AddComponent<PlayerDetect>();
    }

    /// <summary>
    /// Reads the SkeletonAnimation from the render child, which only enemies built as skeletons
    /// carry.
    /// </summary>
    static void sendEvent(Enemy e, string name) { sendEvent(e._renderObject.GetComponent<SkeletonAnimation>(), name); }

    static void sendEvent(SkeletonAnimation sa, string name)
    {
        Spine.AnimationState state = sa.state;
        // Raises the named event on track 0 straight on the animation state, as if the running
        // animation had reached that event key. Listeners such as an enemy's "fire" handler react
        // at once, without waiting for any animation.
        state.Event(state, 0, new Spine.Event(new Spine.EventData(name)));
    }

    // A bullet of the player's blaster striking the enemy's body.
    void shoot(Enemy e, int damage)
    {
        // The blaster bullet is spawned on the enemy and owned by the player, so the hit counts as
        // the player's.
        GameObject obj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("player/bullets/bullet_blaster"), e.transform.position, Quaternion.identity);
        Bullet bullet = obj.GetComponent<Bullet>();
        bullet.Owner = mPlayer.gameObject;
        bullet.Damage = damage;
        // One frame runs first so the new bullet completes its start-up before the hit is
        // delivered.
        step();
        Collider2D body = e.getMainCollider();
        // The collision goes straight to the bullet with the enemy's main collider and an upward
        // contact at the enemy's position, so damage does not wait on physics. A test can check
        // life right after calling shoot.
        obj.SendMessage("OnCollisionEnter2D", new Collision2D(body, new ContactPoint2D(e.transform.position, Vector2.up)));
    }

    // The player runs over every dropped coin: the coins it gains.
    int coinTotal()
    {
        // The result is the change in the player's coins, so earlier coins do not count.
        int before = mPlayer.getCoinAmount();
        // Each CoinTrigger in the scene gets the player's collider as if the player had touched
        // it.
        foreach (CoinTrigger coin in UnityEngine.Object.FindObjectsOfType<CoinTrigger>())
            coin.SendMessage("OnTriggerEnter2D", mPlayer.GetComponent<Collider2D>());
        return mPlayer.getCoinAmount() - before;
    }

    static List<Bullet> bulletsOf(GameObject owner)
    {
        // Filtering on Owner keeps the shots of one enemy apart from the player's bullets and
        // other enemies' shots.
        return UnityEngine.Object.FindObjectsOfType<Bullet>().Where(b => b.Owner == owner).ToList();
    }

    void noExceptions()
    {
        // The first logged exception line is used as the assertion message, so a failure shows it.
        string first = mLog.FirstOrDefault(l => l.StartsWith("[exception]"));
        Assert.True(first == null, first);
    }

    /// <summary>
    /// Joins the first 30 log lines, for failure messages.
    /// </summary>
    string log() { return string.Join("\n", mLog.Take(30)); }

    [Fact]
    public void groundSpitterDetectsShootsBitesAndDiesWithItsCoins()
    {
        level();
        // Placed at x 3, on the floor top. Its detect area (12x4) and attack area (7x2) are
        // centred there, and line of sight is ignored so no tile can block the shot.
        SpitterPlatformEnemy spitter = enemy<SpitterPlatformEnemy>("SpitterPlatformEnemy", new Vector3(3, 0, 0), (e, go) =>
        {
            e._playerDetect = area(go, "PlayerDetect", new Vector2(12, 4));
            e._attackArea = area(go, "AttackArea", new Vector2(7, 2));
            e._firePosition = child(go, "FirePosition", new Vector3(0, 0.5f, 0)).transform;
            e._bulletPrefab = (GameObject)Resources.Load("player/bullets/bullet_blaster");
            e._ignoreLineOfSight = true;
            e.ShotsAmount = 1;
            e.BulletVelocity = 6;
            e.XVelocity = 1;
            e.MoveForce = 10;
        });
        int life = mPlayer.getLife();
        step(5);
        // After five frames it has seen the player and stands still to fire.
        Assert.False(spitter.isMoving(), "stopped to fire at the player");
        // The Spine "fire" event spawns the spit, which is found on the next frame.
        sendEvent(spitter, "fire");
        step();

        Bullet spit = bulletsOf(spitter.gameObject).Single();
        // With BulletVelocity 6, an x component below -5.5 means the spit flies nearly straight
        // left, where the player stands.
        Assert.True(spit.getRigidbody().velocity.x < -5.5f, "spit toward the player " + spit.getRigidbody().velocity + "\n" + log());
        Assert.Equal(life - 1, mPlayer.getLife());   // melee damage of the enemies sheet

        // A 40-damage hit is enough to kill it. The next frame then drops its coins, and the sheet
        // sets 6 for this enemy.
        shoot(spitter, 40);
        step();
        Assert.True(spitter.isDead());
        Assert.Equal(6, coinTotal());
        noExceptions();
    }

    [Fact]
    public void flyerAttacksThePlayerFindsAPathAroundAWallAndDies()
    {
        // A wall of tiles at world x 3, y 0..4, between the fly and its patrol point.
        tk2dTileMap map = tileMap(Enumerable.Range(2, 4).Select(y => (13, y)).ToArray());
        // The fly starts at (6.5, 2.5), which is tile (16, 4), and its patrol point (0.5, 2.5) is
        // tile (10, 4). The wall at column 13, rows 2-5, stands between them.
        level();
        Pathway patrol = pathway(new Vector2(0.5f, 2.5f));
        FlyAngle fly = enemy<FlyAngle>("FlyAngle", new Vector3(6.5f, 2.5f, 0), (e, go) =>
        {
            e._playerDetect = area(go, "PlayerDetect", new Vector2(16, 8));
            e._attackArea = area(go, "AttackArea", new Vector2(1.5f, 1.5f));
            e._patrolPath = patrol;
            e.IgnoreLineOfSight = true;
            e.MoveForce = 20;
            // Equal minimum and maximum fix the speed at 4, and equal detect times below fix the
            // detection time at 1.
            e.MinMoveMaxVelocity = e.MaxMoveMaxVelocity = 4;
            e.MinDistForNode = 0.2f;
            e.MinPlayerDetectTime = e.MaxPlayerDetectTime = 1;
        });
        step(3);
        // mPath is private and declared on Fly, so it is read by reflection. Its last point is
        // where the fly is heading.
        FieldInfo pathField = typeof(Fly).GetField("mPath", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(Vector2.Distance(((List<Vector3>)pathField.GetValue(fly)).Last(), mPlayer.getCenterPos()) < 1, "heads for the player");
        // A negative x force means it is pushing left, toward the player.
        Assert.True(fly.getRigidbody().totalForce.x < 0, "pushes toward the player " + fly.getRigidbody().totalForce);

        int life = mPlayer.getLife();
        // Half a unit from the player's centre is inside its 1.5x1.5 attack area, so two frames
        // bring one point of damage.
        fly.transform.position = mPlayer.getCenterPos() + new Vector3(0.5f, 0, 0);   // where its flight takes it
        step(2);
        Assert.Equal(life - 1, mPlayer.getLife());

        // Bumping into ground sends it back to patrol along a path found on the tile grid.
        fly.transform.position = new Vector3(6.5f, 2.5f, 0);
        // The collision only needs the other collider to be on the Ground layer. It does not need
        // to touch the fly.
        GameObject rock = new GameObject("rock");
        rock.layer = LayerMask.NameToLayer("Ground");
        fly.SendMessage("OnCollisionEnter2D", new Collision2D(rock.AddComponent<BoxCollider2D>()));
        // The path search finishes over frames, so three frames run before mPath is read. Its end
        // is exactly the patrol point.
        step(3);
        List<Vector3> path = (List<Vector3>)pathField.GetValue(fly);
        Assert.True(path.Count > 0, log());
        Assert.Equal(new Vector3(0.5f, 2.5f, 0), path.Last());

        shoot(fly, 20);
        // Death is checked right after the hit and before any frame, since shoot delivers damage
        // at once.
        Assert.True(fly.isDead(), "life " + fly.getLifeLeft() + log());
        step(3);
        // Unity's == on a destroyed object is true, so this holds only once the dead flyer has
        // been destroyed.
        Assert.True(fly == null, "dead flyer removed");
        Assert.Equal(4, coinTotal());
        noExceptions();
    }

    [Fact]
    public void turretShotByThePlayerFiresBackWallBreaksSpikesKill()
    {
        level();
        EnemyTurretOpen turret = enemy<EnemyTurretOpen>("EnemyTurretOpen", new Vector3(5, 3, 0), (e, go) =>
        {
            e._animationNames = new[] { "idle", "alert", "shoot", "die", "hide", "open", "idle2" };
            e._playerDetect = area(go, "PlayerDetect", new Vector2(12, 8));
            e._firePosition = child(go, "FirePosition", new Vector3(0, 0.5f, 0)).transform;
            e._bulletPrefab = (GameObject)Resources.Load("player/bullets/bullet_blaster");
            e.ShotsAmount = 1;
            e.BulletVelocity = 6;
            e.StopTimeAfterFire = 1;
        });
        step(2);
        // A player hit of 10 does not kill it. After two frames, the "fire" event makes it shoot
        // back.
        shoot(turret, 10);
        step(2);
        sendEvent(turret, "fire");
        step(2);
        Vector2 v = bulletsOf(turret.gameObject).Single().getRigidbody().velocity;
        Vector2 toPlayer = ((Vector2)(mPlayer.getCenterPos() - turret.transform.position)).normalized;
        // The shot must point within about 18 degrees of the line to the player (dot above 0.95)
        // and keep BulletVelocity 6 as its speed.
        Assert.True(Vector2.Dot(v.normalized, toPlayer) > 0.95f && Mathf.Abs(v.magnitude - 6) < 0.01f, "fired back " + v + "\n" + log());
        shoot(turret, 50);
        step();
        Assert.True(turret.isDead());
        Assert.Equal(8, coinTotal());

        // A breakable wall: its pieces blow apart and shrink, its blocking colliders go, then it is removed.
        GameObject blocker = new GameObject("WallCollider");
        Wall wall = enemy<Wall>("Wall", new Vector3(-4, 0, 0), (e, go) =>
        {
            e._wallComponents = new[] { child(go, "Piece") };
            // The piece is kinematic until the wall dies, when it is blown apart.
            e._wallComponents[0].AddComponent<Rigidbody2D>().isKinematic = true;
            e._wallComponents[0].AddComponent<MeshRenderer>();
            e._physicalObjects = new[] { blocker };
            e._blowupParticlesPrefab = (GameObject)Resources.Load("effects/particles");
        });
        step();
        shoot(wall, 20);
        // Two hits of 20 and 30 bring it down.
        shoot(wall, 30);
        step();
        Assert.True(wall.isDead() && blocker == null);
        // 150 frames let the pieces shrink, after which the wall object itself is gone.
        step(150);
        Assert.True(wall == null, "wall removed once its pieces are gone");

        // Spikes kill what touches them.
        Spikes spikes = new GameObject("Spikes").AddComponent<Spikes>();
        // One frame lets the spikes start before they are touched.
        spikes.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        step();
        spikes.SendMessage("OnTriggerEnter2D", mPlayer.GetComponent<Collider2D>());
        step();
        Assert.True(mPlayer.isDead());
        noExceptions();
    }

    /// <summary>
    /// A bullet wave of one bullet with one line config, whose speed is fixed at 5.
    /// </summary>
    static BulletWave wave(GameObject parent)
    {
        GameObject go = child(parent, "BulletWave");
        BulletWave w = go.AddComponent<BulletWave>();
        w._bulletCount = 1;
        w._wavesConfig = new[] { new BulletWaveLine.BulletWaveConfig { bulletConfig = 1, minVelocity = 5, maxVelocity = 5 } };
        return w;
    }

    [Fact]
    public void guardianAppearsFiresAndTakesItsClonesAlongWhenItDiesThiefCompletesItsNode()
    {
        level();
        GameObject bullet = (GameObject)Resources.Load("player/bullets/bullet_blaster");
        // The clone prefab of the scene (kept inactive, as a prefab would not run).
        GameObject clonePrefab = new GameObject("GuardianClone");
        clonePrefab.SetActive(false);
        clonePrefab.AddComponent<BoxCollider2D>();
        GuardianClone cloneTemplate = clonePrefab.AddComponent<GuardianClone>();
        cloneTemplate.EnemyId = "GuardianClone";
        cloneTemplate._modifierParticlesHeadPosition = cloneTemplate._modifierParticlesFeetPosition = new Transform[0];
        cloneTemplate._renderObject = child(clonePrefab, "Render");
        cloneTemplate._renderObject.AddComponent<SkeletonAnimation>();
        cloneTemplate._pathFollower = clonePrefab.AddComponent<PathFollower>();
        cloneTemplate._pathFollower._startEnabled = false;

        // Three spots, with the guardian starting on the first at (4, 3). The same pathway serves
        // as the spots of all three attacks and as the third attack's movement path.
        Pathway spots = pathway(new Vector2(4, 3), new Vector2(-4, 3), new Vector2(0, 5));
        Guardian guardian = enemy<Guardian>("Guardian", new Vector3(4, 3, 0), (e, go) =>
        {
            e._fadeOutSpeedAfterAppearing = 10;
            e._pathFollower = go.AddComponent<PathFollower>();
            e._pathFollower._startEnabled = false;
            e._attack1Parameters = new Guardian.Attack1Parameters { path = spots, bulletPrefab = bullet, bulletWave = new[] { wave(go) },
                bulletDamage = 3, minFadeInSpeed = 10, maxFadeInSpeed = 10, fadeInAlpha = 1, minDelayAfterFadeIn = 5, maxDelayAfterFadeIn = 5,
                minAttackCount = 1, maxAttackCount = 2 };
            e._attack2Parameters = new Guardian.Attack2Parameters { path = spots, bulletPrefab = bullet, bulletWave = new BulletWave[0] };
            e._attack3Parameters = new Guardian.Attack3Parameters { path = spots, movementPath = spots, bulletPrefab = bullet,
                bulletWave = new[] { wave(go) }, guardianClonePrefab = clonePrefab };
        });
        step(2);
        // mGuardianClones is private, so it is read by reflection. Copies, not the template, must
        // fill it.
        GuardianClone[] clones = (GuardianClone[])typeof(Guardian).GetField("mGuardianClones", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(guardian);
        Assert.True(clones.Length == 2 && clones.All(c => c != null && c != cloneTemplate));   // one per other spot of the third attack

        guardian.appear();
        // With a fade-in speed of 10 and a delay of 5, thirty frames are enough for one shot of
        // the first attack.
        step(30);
        Bullet shot = bulletsOf(guardian.gameObject).Single();
        Vector2 toPlayer = ((Vector2)(mPlayer.getCenterPos() - shot.transform.position)).normalized;
        // Aimed within about 8 degrees of the player's centre.
        Assert.True(Vector2.Dot(shot.getRigidbody().velocity.normalized, toPlayer) > 0.99f, "fires at the player\n" + log());
        // Damage comes from bulletDamage in the attack parameters, not from the bullet prefab.
        Assert.Equal(3, shot.Damage);

        shoot(guardian, 300);
        step(3);
        // Unity's == treats destroyed objects as null, so this checks that the guardian and both
        // clones were destroyed.
        Assert.True(guardian == null && clones.All(c => c == null), "guardian and its clones gone");
        Assert.Equal(50, coinTotal());

        // The thief of the temple: the level's Animator calls its steps, the Spine events cut the pedestal and grab the triad.
        GameObject stage = new GameObject("ThiefAnimation");
        // Inactive while its fields are filled, as with enemy<T>.
        stage.SetActive(false);
        ThiefAnimation thief = stage.AddComponent<ThiefAnimation>();
        thief._animator = stage.AddComponent<Animator>();
        thief._thiefAnimation = child(stage, "Thief").AddComponent<SkeletonAnimation>();
        thief._pedestalParticles = child(stage, "Particles").AddComponent<ParticleSystem>();
        thief._pedestalHidden = child(stage, "PedestalHidden");
        thief._pedestalShowing = child(stage, "PedestalShowing");
        thief._triad = child(stage, "Triad");
        thief._unlockedPosition = child(stage, "Unlocked", new Vector3(0, 2, 0)).transform;
        thief._grabbedPosition = child(stage, "Grabbed", new Vector3(1, 1, 0)).transform;
        GameObject demo = child(stage, "Demo");
        demo.AddComponent<MeshRenderer>();
        thief._demoSprite = demo.AddComponent<DemoSprite>();
        GameObject nodeObject = child(stage, "Node");
        thief._permanentNode = nodeObject.AddComponent<PermanentNode>();
        // The id becomes part of the save key that is checked below.
        thief._permanentNode._objectId = "temple_triad";
        thief._permanentNode._onNode = child(nodeObject, "On");
        thief._permanentNode._offNode = child(nodeObject, "Off");
        stage.SetActive(true);
        step();
        Assert.False(mPlayer.gameObject.activeSelf);   // players held off stage
        // SendMessage calls the step methods by name, as the level's Animator would.
        stage.SendMessage("showThief");
        stage.SendMessage("attackThief");
        // The "attack" event cuts the pedestal: the triad and the showing pedestal appear, and the
        // hidden pedestal is turned off.
        sendEvent(thief._thiefAnimation, "attack");
        Assert.True(thief._triad.activeSelf && thief._pedestalShowing.activeSelf && !thief._pedestalHidden.activeSelf);
        sendEvent(thief._thiefAnimation, "grab");
        stage.SendMessage("finishAnimation");
        // The key is "permanentnode_disabled_", then the object id, then "_" and the current level
        // name. It reads 1 once the node is disabled, and defaults to 0 when it is absent.
        Assert.Equal(1, SaveManager.getInstance().getInt("permanentnode_disabled_temple_triad_" + LevelManager.getInstance().getCurrentLevelName(), 0));

        // The thief knocking at the temple door: alarmed, it fades out and is removed.
        GameObject knocker = new GameObject("ThiefTempleConnect");
        knocker.SetActive(false);
        ThiefTempleConnect connect = knocker.AddComponent<ThiefTempleConnect>();
        connect._skeletonAnimation = child(knocker, "Skeleton").AddComponent<SkeletonAnimation>();
        connect._knockingAnimation = "knock";
        connect._alarmedAnimation = "alarmed";
        connect._alarmedDuration = 0.5f;
        connect._fadeOutTime = 0.5f;
        knocker.SetActive(true);
        step();
        sendEvent(connect._skeletonAnimation, "attack");
        // The alarmed animation lasts 0.5 and the fade out another 0.5.
        connect.alarm();
        // After 45 frames it is partway through the fade, so the alpha is strictly between 0 and
        // 1. Thirty more frames take it past the end, and the object is removed.
        step(45);
        float alpha = connect._skeletonAnimation.GetComponent<Renderer>().material.GetFloat("alpha");
        Assert.True(alpha > 0 && alpha < 1, "fading " + alpha);
        step(30);
        Assert.True(connect == null, "thief gone after fading");
        noExceptions();
    }

    /// <summary>
    /// Exposes the protected getTileExtraCost for tests, always passing 2 as its last argument.
    /// </summary>
    class WallCost : Pathfinding
    {
        public int at(tk2dTileMap map, int x, int y) { return getTileExtraCost(map, x, y, 2); }
    }

    [Fact]
    public void rulesTheEnemiesRestOn()
    {
        // Floor rows 0-1 with a hole at tile 7 (world x -3..-2), a wall at x 13 rows 2-5, a ceiling tile at (18,6).
        tk2dTileMap map = tileMap(Enumerable.Range(2, 4).Select(y => (13, y)).Concat(new[] { (18, 6) }).ToArray());
        // Clears both floor rows at column 7 to make a hole.
        map.SetTile(7, 0, 0, -1);
        map.SetTile(7, 1, 0, -1);
        level();
        // The level's own ground is removed so only the tile map collides.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("Ground"));   // here the tile map is the ground

        // Pathfinding: a path around the wall over free tiles; a wall two tiles away costs less than one next to it, on either side.
        List<Pathfinding.PathfindItem> path = null;
        Pathfinding finder = new Pathfinding();
        finder.onPathReached += p => path = p;
        // Start and goal are world positions that fall in tiles (16, 4) and (10, 4). The result
        // arrives through onPathReached after frames have run.
        finder.getPath(map, new Vector2(6.5f, 2.5f), new Vector2(0.5f, 2.5f));
        step(3);
        Assert.True(path != null && path.First().x == 16 && path.Last().x == 10 && path.Last().y == 4);
        // Every tile on the path is empty, and it crosses column 13 at row 6 or higher, which is
        // above the wall's rows 2-5.
        Assert.True(path.All(t => map.GetTile(t.x, t.y, 0) < 0) && path.Any(t => t.x == 13 && t.y >= 6), "over the wall");
        // Each step moves exactly one tile, straight or diagonal, so the path has no jumps and no
        // repeated tiles.
        Assert.True(path.Zip(path.Skip(1), (a, b) => Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y))).All(d => d == 1));
        WallCost cost = new WallCost();
        // Tile (3, 3) is two rows above the floor, (18, 4) is two below the ceiling tile at (18,
        // 6), (3, 2) touches the floor and (18, 5) touches the ceiling. Equal distances must cost
        // the same on either side, and the nearer wall must cost more.
        Assert.True(cost.at(map, 3, 3) == cost.at(map, 18, 4) && cost.at(map, 3, 3) < cost.at(map, 3, 2) && cost.at(map, 3, 2) == cost.at(map, 18, 5),
            "floor 2 below " + cost.at(map, 3, 3) + ", ceiling 2 above " + cost.at(map, 18, 4) + ", floor below " + cost.at(map, 3, 2) + ", ceiling above " + cost.at(map, 18, 5));

        // A chaser that walks off ledges keeps doing so after a shot has stopped it (its normal flag restored),
        // and a modifier attached to it doubles the damage it takes until the modifier is removed.
        PlatformWalkerChaser chaser = enemy<PlatformWalkerChaser>("PlatformWalkerChaser", new Vector3(-3.5f, 0, 0), (e, go) =>
        {
            // It stands at x -3.5, just left of the hole at world x -3..-2.
            e._playerDetect = area(go, "PlayerDetect", new Vector2(8, 3));
            e._playerChaseDetect = area(go, "PlayerChaseDetect", new Vector2(10, 3));
            e.IgnoreGroundCheck = true;
            e.ChaseIgnoreGroundCheck = false;
            e.XVelocity = 2;
            e.MoveForce = 10;
            e._canAttachModifier = true;
        });
        Modifier slime = new GameObject("slime").AddComponent<Modifier>();
        slime._damageTakenMultiplier = 2;
        step(3);
        // With the doubling modifier attached, a hit of 10 takes 20 life. The assert below leaves
        // 10, so it starts with 30.
        chaser.attachModifier(slime);
        shoot(chaser, 10);
        Assert.Equal(10, chaser.getLifeLeft());
        step(10);
        // A positive x scale means it still faces right, toward the hole.
        Assert.True(chaser._renderObject.transform.localScale.x > 0, "still heading over the ledge");

        // Removal takes effect over the next frames, not at once.
        chaser.GetComponent<Modifier>().markForRemoval();
        step(3);
        Assert.Null(chaser.GetComponent<Modifier>());
        // Without the modifier, 5 damage takes exactly 5 life: from 10 down to 5.
        shoot(chaser, 5);
        Assert.Equal(5, chaser.getLifeLeft());

        // A gib keeps flying while it moves, and stops, shrinks and goes once it rests for TimeForSleepDetection.
        GameObject piece = new GameObject("gib");
        piece.AddComponent<Rigidbody2D>().velocity = new Vector2(3, 0);
        Gib gib = piece.AddComponent<Gib>();
        gib.TimeForSleepDetection = 0.25f;
        gib.RemainTimeAfterStop = 0.1f;
        gib.ScaleOutTime = 0.1f;
        for (int i = 0; i < 60; i++)
        {
            // The gib is moved by hand each frame so it is seen as moving, whatever its body does.
            piece.transform.position += new Vector3(0.05f, 0, 0);
            step();
        }
        Assert.True(gib != null && piece.transform.localScale.x == 1, "flying gib kept");
        // Sleep detection (0.25), remain time (0.1) and scale out (0.1) add up to 0.45 seconds,
        // which forty frames of rest must cover.
        step(40);
        Assert.True(gib == null, "resting gib removed");
        noExceptions();
    }

    // What a scene gives each enemy it places (the fields its own class declares): trigger areas, points, a route,
    // its bullet, its parts and effects as child objects, empty lists.
    static void wireAsScene(Enemy e, GameObject go)
    {
        GameObject bullet = (GameObject)Resources.Load("player/bullets/bullet_blaster");
        // Only the public instance fields of the enemy's own classes are filled.
        foreach (FieldInfo f in e.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType, owner = f.DeclaringType;
            // Base class fields are skipped, since enemy<T> already sets them.
            if (owner == typeof(Enemy) || owner == typeof(EnemySkeleton) || owner == typeof(EnemySprite)) continue;
            // Fields already set by the class or by the callback are kept, unless they are empty
            // arrays. Empty arrays are then left unchanged, because the last branch fills only
            // null ones.
            if (f.GetValue(e) != null && !(t.IsArray && ((Array)f.GetValue(e)).Length == 0)) continue;
            // Branches are tried in order, and a field of any other type, such as a number, is
            // left as is. A Transform becomes a child half a unit up, and a Pathway runs right
            // along y 3 starting at the enemy's x.
            if (t == typeof(PlayerDetect)) f.SetValue(e, area(go, f.Name, new Vector2(10, 6)));
            else if (t == typeof(Transform)) f.SetValue(e, child(go, f.Name, new Vector3(0, 0.5f, 0)).transform);
            else if (t == typeof(Pathway)) f.SetValue(e, pathway(new Vector2(e.transform.position.x, 3), new Vector2(e.transform.position.x + 1, 3)));
            else if (t == typeof(GameObject) && f.Name.ToLower().Contains("explosion")) f.SetValue(e, prefab<Explosion>(go));
            else if (t == typeof(GameObject) && f.Name == "_flyPrefab") f.SetValue(e, prefab<FlyDart>(go));
            else if (t == typeof(GameObject)) f.SetValue(e, f.Name.ToLower().Contains("bullet") ? bullet : child(go, f.Name));
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) f.SetValue(e, child(go, f.Name).AddComponent(t));
            else if (t.IsArray && f.GetValue(e) == null) f.SetValue(e, Array.CreateInstance(t.GetElementType(), 0));
        }
    }

    // A prefab the enemy instantiates: a bomb's explosion (its blast rests on ray casts), a spawner's fly. Kept
    // inactive, as a prefab does not run.
    static GameObject prefab<T>(GameObject parent) where T : Component
    {
        // The prefab is a child of the enemy and inactive, so it does not run until it is copied.
        GameObject go = child(parent, typeof(T).Name);
        go.SetActive(false);
        go.AddComponent<T>();
        return go;
    }

    // Each enemy class of jobs 22-25 that a scene places with plain parts (the beam, puke, vine and spear need meshes
    // and bodies of their own): it runs in the level, a player bullet takes life unless it is
    // bullet-proof (then spikes kill it), and its death drops the coins of the enemies sheet.
    [Theory]
    [InlineData(typeof(PlatformEnemy))]
    [InlineData(typeof(PlatformEnemyChaser))]
    [InlineData(typeof(PlatformEnemyStatic))]
    [InlineData(typeof(PlatformWalker))]
    [InlineData(typeof(FrogJumperAggressive))]
    [InlineData(typeof(FrogJumperCoward))]
    [InlineData(typeof(Lizard))]
    [InlineData(typeof(SpikeEnemy), false, true)]
    [InlineData(typeof(StaticJumperEnemy))]
    [InlineData(typeof(WalkerRoll))]
    [InlineData(typeof(SpitterPlatformArc))]
    [InlineData(typeof(SpitterPlatformBulletWave))]
    [InlineData(typeof(FlyDart))]
    [InlineData(typeof(FlySpawner), false, true)]
    [InlineData(typeof(FlySpawnerHeart))]
    [InlineData(typeof(SwarmSpitter), false, true)]
    [InlineData(typeof(FloaterFollowerMelee))]
    [InlineData(typeof(FloaterFollowerSpitter))]
    [InlineData(typeof(SpitterFloaterEnemy))]
    [InlineData(typeof(SpitterFloaterArc), true)]
    [InlineData(typeof(SpitterFloaterEnemyMultiple))]
    [InlineData(typeof(JellyGhost), false, true)]
    [InlineData(typeof(Swarm))]
    [InlineData(typeof(Bug))]
    [InlineData(typeof(EnemyTurretClosed), false, true)]
    [InlineData(typeof(EnemyTurretContinuous), false, true)]
    [InlineData(typeof(EnemyTurretBulletWave))]
    [InlineData(typeof(TurretContinuous), true, true)]
    [InlineData(typeof(VineTumorStatic))]
    [InlineData(typeof(VineTumor), true)]
    [InlineData(typeof(FlyBomb))]
    [InlineData(typeof(FloaterFollowerBomb))]
    [InlineData(typeof(SpitterFloaterBomb))]
    public void everyEnemyOfTheLevelsLivesIsHitAndDiesWithItsCoins(Type type, bool circle = false, bool bulletProof = false)
    {
        // Only the floor, with no walls.
        tileMap();
        level();
        // The enemy type is only known at run time, so enemy<T> is called through reflection.
        MethodInfo make = typeof(EnemyTests).GetMethod("enemy", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type);
        Action<Enemy, GameObject> wire = (e, go) =>
        {
            if (circle)
            {
                // DestroyImmediate removes the box at once, so the circle collider is the only
                // collider on the object.
                UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider2D>());
                go.AddComponent<CircleCollider2D>().radius = 0.5f;
            }
            wireAsScene(e, go);
        };
        // The Enemy-typed lambda is rebound as Action<type, GameObject>, which works because each
        // type derives from Enemy. Position (2, 1) is one unit above the floor top.
        Enemy enemy = (Enemy)make.Invoke(null, new object[] { type.Name, new Vector3(2, 1, 0), Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(type, typeof(GameObject)), wire.Target, wire.Method) });
        // Twenty frames let it run. Any exception in them fails the test before any hit.
        step(20);
        noExceptions();
        int life = enemy.getLifeLeft();
        shoot(enemy, 1);
        // A bullet-proof enemy keeps its life, and every other enemy loses the 1 point of damage.
        Assert.Equal(bulletProof ? life : life - 1, enemy.getLifeLeft());
        if (bulletProof)
        {
            Spikes spikes = new GameObject("Spikes").AddComponent<Spikes>();
            // Spikes receive the enemy's main collider directly, so they need no collider of their
            // own.
            spikes.SendMessage("OnTriggerEnter2D", enemy.getMainCollider());
        }
        else shoot(enemy, life);
        step();
        // Either check passes: the enemy may already be destroyed or still be marked dead.
        Assert.True(enemy == null || enemy.isDead(), "dead");
        // The coins picked up must equal the coinValue the enemies sheet gives this type, looked
        // up by its class name.
        Assert.Equal(EnemiesManager.getInstance().getInfoFor(type.Name).coinValue, coinTotal());
        noExceptions();
    }
}
