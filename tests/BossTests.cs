/*
 * Runs each boss fight and cutscene end to end inside one scene built by Scenes.buildLevel.
 * Helpers assemble components the way a level holds them: built inactive, fields wired, then
 * activated. Each piece is woken with a ScriptTriggerObjects message, and frames are advanced with
 * step or stepUntil. The test sends by hand what art and physics would supply, such as Spine
 * events, animator messages and trigger contacts. Private fields are read and written by name
 * through reflection (get, set, state), so renaming a private field or enum member of a boss
 * breaks its string here without a compile error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Bosses and cutscenes (jobs 26-33): each built as its level holds it, woken by the message its
/// scene trigger sends, stepped through its phases by damage, animation completions and events.
/// </summary>
public class BossTests : GameTest
{
    /// <summary>
    /// The main player, looked up by level. shoot passes its object as the owner of every simulated
    /// hit, and free reads its private mBlocked flag.
    /// </summary>
    PlayerController mPlayer;
    GameObject mPrefabs;   // inactive holder: templates under it never wake, as prefab assets

    // The level as its scene starts (host/Scenes.cs): cameras, GameController, spawn points; the
    // player spawned by SpawnManager.
    void level()
    {
        // A fresh holder is made each time level runs, so prefab, gibs, bulletPrefab and
        // enemy(..., mPrefabs) all need level to have run first; with mPrefabs null, child throws
        // on parent.transform.
        mPrefabs = new GameObject("Prefabs");
        // The holder is deactivated before any template goes under it. Its children are then
        // inactive in the hierarchy, so their Awake and Start never run on the templates
        // themselves.
        mPrefabs.SetActive(false);
        Scenes.buildLevel();
        // The player is read only after these frames, because SpawnManager spawns it while the
        // level starts.
        step(2);
        mPlayer = PlayerManager.getInstance().getMainPlayer();
    }

    /// <summary>
    /// Makes a named object under parent at a local position, which defaults to the parent's
    /// origin. A null parent throws on parent.transform.
    /// </summary>
    static GameObject child(GameObject parent, string name, Vector3 local = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go;
    }

    GameObject prefab(string name, params Type[] components)
    {
        // Templates go under the inactive holder; components are added in the order given, and
        // none of them wakes while it sits there.
        GameObject go = child(mPrefabs, name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    // The boss's health bar prefab: a ProgressBar on a sliced sprite and a scalable texture.
    GameObject healthBar()
    {
        GameObject root = prefab("boss_health_bar");
        // The bar sits on its own child, and the sprite and the textured quad sit under the bar,
        // so scaling or moving the bar carries both.
        ProgressBar bar = child(root, "Bar").AddComponent<ProgressBar>();
        bar._sprite = child(bar.gameObject, "Sprite").AddComponent<tk2dSlicedSprite>();
        GameObject tex = child(bar.gameObject, "Texture");
        // The quad gets the TexturedMesh material from Resources, and its MeshFilter is added next
        // so the ScalableTexture has a mesh holder to work on.
        tex.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        tex.AddComponent<MeshFilter>();
        bar._scalableTexture = tex.AddComponent<ScalableTexture>();
        // A chained assignment: _sizeSpeed is set to 2, and that value is assigned to _speed as
        // well.
        bar._speed = bar._sizeSpeed = 2;
        return root;
    }

    GameObject gibs()
    {
        // The launcher is a template too, and its single gib template (body plus Gib) sits beside
        // it in the holder, with a count of one.
        GibsLauncher gibs = prefab("gibs").AddComponent<GibsLauncher>();
        gibs._gibs = new[] { prefab("gib", typeof(Rigidbody2D), typeof(Gib)) };
        gibs.GibsCount = 1;
        return gibs.gameObject;
    }

    GameObject bulletPrefab<T>(string name) where T : Bullet
    {
        // Bullet templates carry a body and a circle collider. The bullet type is chosen by T, so
        // bosses that check their own bullet type get the matching component.
        GameObject go = prefab(name, typeof(Rigidbody2D), typeof(CircleCollider2D));
        T b = go.AddComponent<T>();
        b.LifeTime = 2;
        b._renderObject = child(go, "Render");
        b._renderObject.AddComponent<tk2dSprite>();
        // Empty arrays rather than nulls, so any loop over sounds or detachable particles simply
        // finds nothing.
        b._explodeSound = new AudioClip[0];
        b._bounceSound = new AudioClip[0];
        b._detachableParticlesOnDestroy = new ParticleSystem[0];
        // One particles asset serves all four hit effects. If it cannot be loaded, the cast gives
        // null and every effect field is null.
        GameObject fx = (GameObject)Resources.Load("effects/particles");
        b._bulletHitInfo = new BulletHitInfo { GroundParticles = fx, HitParticles = fx, InvulnerableHitParticles = fx, BulletDestroyedParticles = fx };
        return go;
    }

    // An enemy object as the scene holds it: built inactive, wired, then activated.
    static T enemy<T>(string id, Vector3 pos, Action<T, GameObject> wire, GameObject parent = null, bool round = false) where T : Enemy
    {
        GameObject go = new GameObject(id);
        // Deactivated before any component is added, so the enemy's Awake waits until wire has
        // filled its fields at the activation below.
        go.SetActive(false);
        // With a parent that is itself inactive (a template holder or an enemy being wired), the
        // object stays inactive in the hierarchy even after SetActive(true), until that parent is
        // activated.
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = pos;
        go.AddComponent<Rigidbody2D>();
        // Round enemies get a default circle collider; all others get a 2 x 2 box.
        if (round) go.AddComponent<CircleCollider2D>();
        else go.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        T e = go.AddComponent<T>();
        e.EnemyId = id;
        e._modifierParticlesHeadPosition = new Transform[0];
        e._modifierParticlesFeetPosition = new Transform[0];
        e._renderObject = child(go, "Render");
        // Skeleton enemies get a SkeletonAnimation on their render child, which skel later finds;
        // the others only get a MeshRenderer.
        if (e is EnemySkeleton) e._renderObject.AddComponent<SkeletonAnimation>();
        else e._renderObject.AddComponent<MeshRenderer>();
        // Runs while the object is inactive, so everything wired here is in place before Awake and
        // Start.
        wire(e, go);
        go.SetActive(true);
        return e;
    }

    static void wake(GameObject target, string message)
    {
        // A throwaway trigger object delivers the message the way a scene trigger would; it stays
        // in the scene after firing.
        ScriptTriggerObjects trigger = new GameObject("Trigger").AddComponent<ScriptTriggerObjects>();
        trigger._targetObjects = new[] { target };
        trigger._targetFunction = message;
        trigger.trigger();
    }

    static void sendEvent(SkeletonAnimation sa, string name, int track = 0)
    {
        // Raises the event on the given track of the skeleton's AnimationState as if its animation
        // had reached it. Only the name is set: legStep and the caves test add the Int and String
        // payloads.
        sa.state.Event(sa.state, track, new Spine.Event(new Spine.EventData(name)));
    }

    /// <summary>
    /// GetComponentInChildren also searches the component's own object, so for an enemy it finds
    /// the SkeletonAnimation that enemy put on the render child, or any nearer one.
    /// </summary>
    static SkeletonAnimation skel(Component c) { return c.GetComponentInChildren<SkeletonAnimation>(); }

    static object get(object o, string field)
    {
        // Walks from the runtime type to its bases. DeclaredOnly is used at each level because
        // GetField does not return a base class's private fields; the most derived match wins.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(o);
        }
        // An unknown name fails loudly with the field name, rather than returning null.
        throw new ArgumentException(field);
    }

    /// <summary>
    /// For enum fields ToString gives the member name, which is what the tests compare with, for
    /// example "Phase_1" or "Attacking". A null field value throws here.
    /// </summary>
    static string state(object o, string field) { return get(o, field).ToString(); }

    static int coinTotal()
    {
        // Reads each coin's private mValue by reflection.
        FieldInfo value = typeof(Coin).GetField("mValue", BindingFlags.NonPublic | BindingFlags.Instance);
        // FindObjectsOfType returns only active objects, so the total covers coins present at that
        // moment: coins still to be spawned are not yet counted, and coins already removed no
        // longer are.
        return UnityEngine.Object.FindObjectsOfType<Coin>().Sum(c => (int)value.GetValue(c));
    }

    void shoot(DamageReceiver target, int damage)
    {
        // Calls the damage entry point directly, with no physics: the owner is the player, the hit
        // point is the target's own position, and the last argument is null.
        target.onBulletHit(mPlayer.gameObject, target.transform.position, damage, null);
    }

    // Steps until the condition holds (at most `frames`), so timers of the state machines run out.
    void stepUntil(Func<bool> done, int frames = 600)
    {
        // The condition is tested before each step, so nothing is stepped when it already holds.
        // When the frames run out it returns quietly, and the assertion that follows reports the
        // failure.
        for (int i = 0; i < frames && !done(); i++) step();
    }

    /// <summary>
    /// Matching "xception" and "rror" catches both capitalisations of Exception and Error. The
    /// first 20 matching lines become assertion messages.
    /// </summary>
    string log() { return string.Join("\n", mLog.Where(l => l.Contains("xception") || l.Contains("rror")).Take(20)); }

    /// <summary>
    /// Unboxes the player's private flag; free is true while nothing is holding the players.
    /// </summary>
    bool free() { return !(bool)get(mPlayer, "mBlocked"); }

    /// <summary>
    /// Any logged line with an exception fails the test, and the message lists the error lines.
    /// </summary>
    void noExceptions() { Assert.True(!mLog.Any(l => l.Contains("xception")), log()); }

    [Fact]
    public void boss001AppearsLosesPimplesAndSpittersThenDiesWithCoins()
    {
        level();
        // Boss and spitters share one bullet template, so their bullets are all Boss1Bullet and
        // are told apart by Owner.
        GameObject bullet = bulletPrefab<Boss1Bullet>("boss1_bullet");
        Boss001 boss = enemy<Boss001>("Boss001", new Vector3(0, 4, 0), (b, go) =>
        {
            b._healthBarPrefab = healthBar();
            // Chained: the leg-hit and appear particles are the same asset.
            b._appearParticles = b._legHitParticles = (GameObject)Resources.Load("effects/particles");
            b._frontParentBones = new[] { "front" };
            b._frontSprite = child(go, "Front");
            b._frontSprite.AddComponent<tk2dSprite>();
            // Six leg spots at local x = i - 3, that is -3, -2, -1, 0, 1, 2, all at y -3.
            b._legAttackSpots = Enumerable.Range(0, 6).Select(i => child(go, "Leg" + i, new Vector3(i - 3, -3, 0))).ToArray();
            b._bulletPrefab = bullet;
            // Empty spawner arrays, so phases 2 and 3 call in no waves.
            b._wavesPhase2 = new WaveSpawner[0];
            b._wavesPhase3 = new WaveSpawner[0];
            b._pimple1 = pimple(b, go, "pimple1");
            b._pimple2 = pimple(b, go, "pimple2");
            // Spitter i is attached to bone "spitter0" or "spitter1". The enemy call runs inside
            // the boss's wire, but the spitters get no parent.
            b._spitters = new[] { 0, 1 }.Select(i => enemy<BossSpitter>("BossSpitter", Vector3.zero, (s, sgo) =>
            {
                s._boss = b;
                s._attachedBone = "spitter" + i;
                s._firePosition = child(sgo, "Fire").transform;
                s._bulletPrefab = bullet;
                s.BulletVelocity = 5;
                s._animationNames = new[] { "idle", "walking", "fire", "dead" };
            })).ToArray();   // root objects: their Start runs before the boss's, which hides them
            // The eye is a child of the boss, so it is wired and activated together with it.
            BossEye eye = child(go, "Eye").AddComponent<BossEye>();
            eye._boss = b;
            eye._attachedBone = "eye";
            eye._burstObject = child(eye.gameObject, "Burst");
            eye._burstObject.AddComponent<tk2dSprite>();
            b._bossEye = eye;
        });
        // Two frames let the boss, spitters and eye run Awake and Start before the wake message.
        step(2);
        wake(boss.gameObject, "appear");
        // One frame after "appear" the players must already be held.
        step();
        Assert.False(free(), "players held while it appears");
        stepUntil(() => state(boss, "mBossPhase") == "Phase_1");
        Assert.True(free(), "released once the flash covers" + log());

        // Phase 1: leg attacks until its pimple bursts; phase 2 opens the second pimple.
        shoot(boss._pimple1, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_2");
        // No animation plays, so the events the boss waits for in phase 2 are raised by hand, in
        // this order.
        sendEvent(skel(boss), "pimple_appears");
        sendEvent(skel(boss), "fire");
        // Exactly one boss-owned bullet must exist three frames after the fire event.
        step(3);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Boss1Bullet>(), b => b.Owner == boss.gameObject);
        shoot(boss._pimple2, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_3");
        // Phase 3: the spitters climb out and take turns firing at the player; killing both enrages it.
        stepUntil(() => boss._spitters.Any(s => s.isFiring()));
        // The test finds whichever spitter took its turn first, and sends the fire event only to
        // that spitter's skeleton.
        BossSpitter firing = boss._spitters.First(s => s.isFiring());
        sendEvent(skel(firing), "fire");
        // Checked with no step in between, so the bullet must be spawned inside the event handler.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Boss1Bullet>(), b => b.Owner == firing.gameObject);
        // 1000 damage to each spitter, then the boss's phase is awaited.
        foreach (BossSpitter s in boss._spitters) shoot(s, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_4");
        // The eye must be active right after its event, again with no step.
        sendEvent(skel(boss), "eye_open");
        Assert.True(boss._bossEye.gameObject.activeSelf, state(boss, "mBossPhase") + log());
        shoot(boss._bossEye, 5000);
        // A single 5000 hit on the eye must kill the boss.
        Assert.True(boss.isDead(), "life " + boss.getLifeLeft() + log());
        // Coins are summed at once after the death, so they must already exist in that same call.
        Assert.Equal(200 + 2 * 20, coinTotal());
        // The players must be free again once the dying state has reached the orb animation.
        stepUntil(() => state(boss, "mDyingState") == "OrbAnimation");
        Assert.True(free(), "players released after the death" + log());
        noExceptions();
    }

    // A finish trigger of the level: counts the times it is fired.
    class CountTrigger : ScriptTrigger
    {
        /// <summary>
        /// Counts calls; the tests expect exactly one.
        /// </summary>
        public int count;
        /// <summary>
        /// Overrides trigger, so a finish trigger does nothing but count.
        /// </summary>
        public override void trigger() { count++; }
    }

    /// <summary>
    /// A root object of its own, not a template, so it is active and can be fired at once.
    /// </summary>
    static CountTrigger finishTrigger() { return new GameObject("FinishTrigger").AddComponent<CountTrigger>(); }

    static BulletWave wave(GameObject parent, string name)
    {
        // One bullet per shot and one line config, fired every 0.1 seconds. Min and max velocity
        // are both 6, so the speed is fixed.
        BulletWave w = child(parent, name).AddComponent<BulletWave>();
        w._bulletCount = 1;
        w._wavesConfig = new[] { new BulletWaveLine.BulletWaveConfig { bulletConfig = 1, timeBetweenShots = 0.1f, minVelocity = 6, maxVelocity = 6 } };
        return w;
    }

    BossSwampKing.BulletWaveParameter waveParameter(GameObject parent, string name, GameObject bullet, bool arc = false)
    {
        // Each parameter gets its own wave child named after it, the given bullet template and
        // damage 1. Only the arc wave sets fireInArc.
        return new BossSwampKing.BulletWaveParameter { bulletWave = wave(parent, name), bulletPrefab = bullet, bulletDamage = 1, fireInArc = arc };
    }

    [Fact]
    public void swampKingJumpsInRunsItsPhasesByLifeAndFiresTheFinishTrigger()
    {
        level();
        GameObject bullet = bulletPrefab<Bullet>("swamp_bullet");
        CountTrigger finish = finishTrigger();
        // The puke sits under a root "Pukes" object at x -6 and may move between -8 and 8.
        BossSwampKingPuke puke = child(new GameObject("Pukes"), "Puke", new Vector3(-6, 0, 0)).AddComponent<BossSwampKingPuke>();
        puke._leftLimit = -8;
        puke._rightLimit = 8;
        puke._delayAfterMove = 0.5f;
        puke._dyingTime = 0.5f;
        puke._dieParticles = puke._explosionsPrefab = (GameObject)Resources.Load("effects/particles");
        puke._gibLauncher = gibs();
        // The puke's body carries an InvulnerableArea with a box collider.
        puke._invulnerableArea = child(puke.gameObject, "Body").AddComponent<InvulnerableArea>();
        puke._invulnerableArea.gameObject.AddComponent<BoxCollider2D>();
        // The turret is made as a child of the puke, at the puke's position, so it moves with it
        // and is activated at once, because the puke is active.
        puke._turretPuke = enemy<TurretPuke>("TurretPuke", puke.transform.position, (t, go) =>
        {
            GameObject area = child(go, "AttackArea");
            // A trigger box with PlayerDetect is the area the turret watches for the player.
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            t._attackArea = area.AddComponent<PlayerDetect>();
            t._pukeObject = child(go, "Puke").AddComponent<ScrollableTexture>();
            // The puke stream is a scrolling texture with the TexturedMesh material, plus a tiled
            // sprite.
            t._pukeObject.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
            t._pukeObject.gameObject.AddComponent<MeshFilter>();
            t._tiledPuke = child(go, "Tiled").AddComponent<tk2dTiledSprite>();
        }, puke.gameObject);
        // The spiders it calls in phase 3: a wave spawner whose end tells the king.
        Wave spiderWave = prefab("spider_wave").AddComponent<Wave>();
        // The spider and its wave are both templates in the holder. One spider in all, and the
        // live-count field is -1.
        spiderWave._enemyPrefabs = new[] { enemy<DummyEnemy>("DummyEnemy", Vector3.zero, (e, go) => { }, mPrefabs).gameObject };
        spiderWave._totalCount = 1;
        spiderWave._maxLiveEnemiesCount = -1;
        GameObject spidersObj = new GameObject("Spiders");
        // The spawner is inactive while its waves and spawn area are set, then activated, the same
        // order enemy uses.
        spidersObj.SetActive(false);
        WaveSpawner spiders = spidersObj.AddComponent<WaveSpawner>();
        spiders._waves = new WaveSpawnerWave[] { spiderWave };
        // Spawned spiders appear in a default box at local (5, 1).
        spiders._spawnArea = child(spidersObj, "SpawnArea", new Vector3(5, 1, 0)).AddComponent<BoxCollider2D>();
        spidersObj.SetActive(true);
        // Every min equals its max, so each random pick has one fixed value. The same values are
        // used for all four phases.
        BossSwampKing.PhaseParameters phase = new BossSwampKing.PhaseParameters
        {
            minJumpVelocity = 8, maxJumpVelocity = 14, minMoveSpeed = 8, maxMoveSpeed = 8, minFlushMoveSpeed = 8, maxFlushMoveSpeed = 8,
            minCallPukeMoveSpeed = 8, maxCallPukeMoveSpeed = 8, minCallEnemiesMoveSpeed = 8, maxCallEnemiesMoveSpeed = 8,
            minDashSpeed = 10, maxDashSpeed = 10, minPukeMoveSpeed = 4, maxPukeMoveSpeed = 4,
            minTimeAfterAttack = 0.2f, maxTimeAfterAttack = 0.2f, minTimeAfterJump = 0.2f, maxTimeAfterJump = 0.2f,
            minTimeAfterMove = 0.2f, maxTimeAfterMove = 0.2f, minTimeAfterDash = 0.2f, maxTimeAfterDash = 0.2f,
        };
        BossSwampKing king = enemy<BossSwampKing>("BossSwampKing", new Vector3(0, 0, 0), (b, go) =>
        {
            b._healthBarPrefab = healthBar();
            b._phase1Parameters = b._phase2Parameters = b._phase3Parameters = b._phase4Parameters = phase;
            b._swampKingPukes = new[] { puke };
            b._gravityScale = 1;
            // Platform x ranges: left -8 to -5, throne at 0, right 5 to 8.
            b._leftPlatformMinX = -8; b._leftPlatformMaxX = -5; b._throneX = 0; b._rightPlatformMinX = 5; b._rightPlatformMaxX = 8;
            // Arc, flush, intense flush and dash each get a wave of their own on the king, all
            // firing the same bullet template.
            b._bulletWaveArc = waveParameter(go, "Arc", bullet, true);
            b._bulletWaveFlush = waveParameter(go, "Flush", bullet);
            b._bulletWaveFlushIntense = waveParameter(go, "FlushIntense", bullet);
            b._bulletWaveDash = waveParameter(go, "Dash", bullet);
            b._phase1MinArcAttackCount = 2; b._phase1MaxArcAttackCount = 3;   // always 2
            b._phase3MinArcAttackCount = 7; b._phase3MaxArcAttackCount = 8;
            // The spiders' spawner is the only one the king calls in phase 3.
            b._phase3WavesSpawners = new[] { spiders };
            b._onFinishTrigger = finish;
        });
        step(2);
        wake(king.gameObject, "awake");
        // The king starts at x 0, so a nonzero x once phase 1 starts means it has jumped off the
        // throne.
        stepUntil(() => state(king, "mPhaseState") == "Phase1");
        Assert.NotEqual(0f, king.transform.position.x);   // jumped onto a platform

        // Phase 1: arc shots at the player, moves between platforms, then a dash; the count of arc
        // attacks is refilled from phase 1's range (gaps.md D).
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<Bullet>().Any(x => x.Owner == king.gameObject));
        stepUntil(() => state(king, "mAttackType") == "Dash");
        // Read at the moment the dash starts.
        Assert.Equal(2, (int)get(king, "mAttackCountLeft"));

        // Life below 75 %: phase 2 walks to the throne and calls a puke, which starts moving.
        hit(king, 400);
        Assert.Equal("Phase2", state(king, "mPhaseState"));
        stepUntil(() => state(king, "mCallPukeAttackState") == "Calling");
        // Sent once the calling state is reached, then one frame must be enough to start the puke
        // moving.
        sendEvent(skel(king), "call");
        step();
        Assert.False(puke.isIdle());

        // Below 50 %: phase 3 calls the spiders and goes on once they are dead.
        hit(king, 400);
        Assert.Equal("Phase3", state(king, "mPhaseState"));
        // The spawner's finish is wired to the king here, as a sender that is not fired, so the
        // king hears when the called spiders are dead.
        spiders._onFinishTrigger = sender(king.gameObject, "onCalledEnemiesKilled");
        stepUntil(() => state(king, "mCallEnemiesAttackState") == "CallingEnemies");
        sendEvent(skel(king), "call");
        // Waits until a spawned spider is active; the inactive template in the holder is not
        // returned by FindObjectsOfType.
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<DummyEnemy>().Any(d => d.gameObject.activeInHierarchy));
        // Single fails if more than one spider is active, which matches the wave's total of one.
        DummyEnemy spider = UnityEngine.Object.FindObjectsOfType<DummyEnemy>().Single(d => d.gameObject.activeInHierarchy);
        Assert.Equal("CallEnemies", state(king, "mAttackType"));
        // A direct kill, no damage, so the spawner's end is reached by the death alone.
        spider.kill(DamageReceiver.KillReason.Normal);
        stepUntil(() => state(king, "mAttackType") != "CallEnemies");
        // After the call-enemies attack, the next attack must be CallPuke.
        Assert.Equal("CallPuke", state(king, "mAttackType"));
        hit(king, 400);
        Assert.Equal("Phase4", state(king, "mPhaseState"));
        // The fourth hit of 400 must kill the king and fire the finish trigger exactly once.
        hit(king, 400);
        Assert.True(king.isDead());
        Assert.Equal(1, finish.count);
        Assert.Equal(250, coinTotal());
        // Unity's == null is true for destroyed objects, so this waits up to 120 frames for the
        // puke to be destroyed.
        stepUntil(() => puke == null, 120);
        Assert.True(puke == null, "the pukes die with their king");
        noExceptions();
    }

    /// <summary>
    /// Mirrors get: it finds the first declared field along the base chain and writes it, or throws
    /// with the name. A struct field is replaced as a whole.
    /// </summary>
    static void set(object o, string field, object value)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(o, value); return; }
        }
        throw new ArgumentException(field);
    }

    // The boss name card of the UI (BossText prefab).
    GameObject bossTextPrefab()
    {
        // The name card is a template. Its slot lists name each player pairing and each boss card,
        // which the BossText component chooses between.
        BossText text = prefab("boss_text").AddComponent<BossText>();
        text._animation = child(text.gameObject, "Skeleton").AddComponent<SkeletonAnimation>();
        text._playerSlots = new[] { "kate", "kate_bob", "bob", "bob_kate" };
        text._bossSlots = new[] { "mother_roll", "swamp_king", "temple", "guardian", "feromonas", "venom" };
        return text.gameObject;
    }

    [Theory]
    [InlineData(typeof(BossMotherRoll))]
    [InlineData(typeof(BossMotherRollBulletWave))]
    public void motherRollWakesEnragesDiesAndItsDnaGivesTheRoll(Type variant)
    {
        level();
        GameObject particles = (GameObject)Resources.Load("effects/particles");
        CountTrigger finish = finishTrigger();
        // The bubble template is round, lives in the holder, and carries a fetus child with a body
        // of its own.
        BossMotherRollBubble bubble = enemy<BossMotherRollBubble>("BossMotherRollBubble", Vector3.zero, (b, go) =>
        {
            b._fetus = child(go, "Fetus");
            b._fetus.AddComponent<Rigidbody2D>();
        }, mPrefabs, true);
        // Spawner template with its own skeleton and spawn particles.
        BossMotherRollSpawner spawner = prefab("spawner").AddComponent<BossMotherRollSpawner>();
        spawner._skeletonAnimation = child(spawner.gameObject, "Skeleton").AddComponent<SkeletonAnimation>();
        spawner._spawnParticles = particles;
        BossMotherRollDna dna = new GameObject("DNA").AddComponent<BossMotherRollDna>();
        // The DNA needs a trigger collider, since the test later hands it the player's collider in
        // OnTriggerEnter2D.
        dna.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        dna._dialogueId = "test_1";
        GameObject destination = new GameObject("DnaDestination");
        // The DNA's destination is (0, 1, 0), reached over DNAObjectFlyTime.
        destination.transform.position = new Vector3(0, 1, 0);

        GameObject bossObj = new GameObject(variant.Name);
        // Inactive while every field below is set, and activated only once the parameters are
        // written back.
        bossObj.SetActive(false);
        bossObj.transform.position = new Vector3(0, 6, 0);
        bossObj.AddComponent<Rigidbody2D>();
        bossObj.AddComponent<BoxCollider2D>();
        BossMotherRollBase boss = (BossMotherRollBase)bossObj.AddComponent(variant);
        boss.EnemyId = variant.Name;
        boss._modifierParticlesHeadPosition = boss._modifierParticlesFeetPosition = new Transform[0];
        boss._renderObject = child(bossObj, "Render");
        boss._renderObject.AddComponent<SkeletonAnimation>();
        // The angry eye sits under the render object and has its own render child with a sprite.
        BossMotherRollEye eye = child(boss._renderObject, "Eye").AddComponent<BossMotherRollEye>();
        eye._boss = boss;
        eye._renderObject = child(eye.gameObject, "Sprite");
        eye._renderObject.AddComponent<MeshRenderer>();
        eye._renderObject.AddComponent<tk2dSprite>();
        // Fields are assigned by name through set, which finds them whether the base or the
        // variant declares them and whatever their access. Each key is distinct, so their order
        // does not matter.
        foreach (var f in new Dictionary<string, object>
        {
            { "_healthBarPrefab", healthBar() }, { "_bubblePrefab", bubble.gameObject }, { "_bubbleBoneNames", new[] { "bubble_L", "bubble_R" } },
            { "_spawnObjectPrefab", particles }, { "_spawnBoneNames", new[] { "spawn_L", "spawn_R" } }, { "_spawnerPrefab", spawner.gameObject },
            { "_angryEyeObject", eye.gameObject }, { "_eyeBoneName", "eye" }, { "_bulletPrefab", bulletPrefab<Bullet>("eye_bullet") },
            { "_bossTextPrefab", bossTextPrefab() }, { "_shootParticles", particles }, { "_eyeDeathParticles", particles },
            { "_dnaObject", dna.gameObject }, { "_dnaObjectDestination", destination }, { "DNAObjectFlyTime", 0.5f },
            { "_hitSound", new[] { Resources.Load<AudioClip>("sounds/hit") } }, { "BubblesHealthPercentage", 0.5f },
            { "_bossFinishedTrigger", finish }, { "_objectsToDisableAfterDeath", new GameObject[0] },
            { "_nextObjectiveId", "objective_ship" }, { "_nextObjectiveMap", "section_ship" }, { "_afterBossMusicList", "after_boss" },
        }) set(boss, f.Key, f.Value);
        // Unity fills serialized parameter classes; the wave variant's are classes, not structs.
        Func<string, object> parameters = name => get(boss, name) ?? Activator.CreateInstance(variant.GetField(name).FieldType);
        // For a struct, get returns a boxed copy. The timers are written into that box, and it
        // must be stored back with set below, or the boss keeps its old values.
        object normal = parameters("NormalParameters"), enraged = parameters("EnragedParameters");
        foreach (object p in new[] { normal, enraged })
            foreach (string timer in new[] { "minTimeBetweenSpawnSide", "maxTimeBetweenSpawnSide", "minTimeBetweenShots", "maxTimeBetweenShots" })
                if (p.GetType().GetField(timer) != null) p.GetType().GetField(timer).SetValue(p, 100f);
        // The chain timers are expected on the normal parameters only, and they must exist there,
        // or GetField returns null and the call throws.
        foreach (string timer in new[] { "minTimeBetweenChains", "maxTimeBetweenChains" }) normal.GetType().GetField(timer).SetValue(normal, 100f);
        if (variant == typeof(BossMotherRollBulletWave))
            foreach (string name in new[] { "bulletWaveEnraged", "bulletWaveFullyEnraged" })
                enraged.GetType().GetField(name).SetValue(enraged, new[] { new BossMotherRollBulletWave.BulletWaveParameter { bulletWaves = new[] { wave(bossObj, name) }, bulletPrefab = (GameObject)get(boss, "_bulletPrefab") } });
        set(boss, "NormalParameters", normal);
        set(boss, "EnragedParameters", enraged);
        bossObj.SetActive(true);
        // Two frames for Awake and Start before the wake message.
        step(2);

        wake(bossObj, "wakeup");
        step();
        // Held one frame after "wakeup", and released once the state reaches Normal after the name
        // card.
        Assert.False(free(), "players held during the intro");
        stepUntil(() => state(boss, "mBossState") == "Normal");
        Assert.True(free(), "released after the name card" + log());

        // The two bubbles burst: the boss enrages and opens its eye.
        BossMotherRollBubble[] bubbles = UnityEngine.Object.FindObjectsOfType<BossMotherRollBubble>();
        // Exactly two bubbles must exist, one for each bubble bone; the template is inactive, so
        // it is not found.
        Assert.Equal(2, bubbles.Length);
        // 100 damage each. The state is read without a step, so the second burst must start the
        // enraging in the same call.
        foreach (BossMotherRollBubble b in bubbles) shoot(b, 100);
        Assert.Equal("Enraging", state(boss, "mBossState"));
        stepUntil(() => state(boss, "mBossState") == "Enraged");
        // The eye object is checked with activeSelf only, once the boss is fully enraged.
        Assert.True(eye.gameObject.activeSelf);

        // Coins dropped by the bubbles are taken as a baseline, so the checks below count only the
        // boss's coins.
        int bubbleCoins = coinTotal();
        shoot(eye, 5000);
        Assert.True(boss.isDead());
        // The eye shot kills the boss, and the players are held at once for the death sequence.
        Assert.False(free(), "players held for the death");
        step(30);
        // Sent after 30 frames, so the death sequence can reach the point where it waits for the
        // explosion event.
        sendEvent(skel(boss), "eye_explode");
        stepUntil(() => finish.count > 0);
        Assert.True(free(), "released once the DNA arrives");
        // Waits until the coins dropped since the baseline reach 250, and the next line requires
        // exactly 250.
        stepUntil(() => coinTotal() - bubbleCoins >= 250);
        Assert.Equal(250, coinTotal() - bubbleCoins);   // the boss's value as a coin shower

        // The main player touches the DNA: roll unlocked, then the dialogue, save and map.
        dna.SendMessage("OnTriggerEnter2D", mPlayer.GetComponent<Collider2D>());
        Assert.True(PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Roll));
        // The player's ability animation event; only after it is the DNA destroyed.
        sendEvent(skel(mPlayer), "receive_power");   // the player's ability animation
        stepUntil(() => dna == null);
        Assert.True(dna == null, "DNA taken once the player's animation ends" + log());
        // The save, the objective, the map cell and the dialogue come from the _nextObjective
        // fields and _dialogueId set above.
        Assert.Equal(1, SaveManager.getInstance().getInt("boss_mother_roll_defeated", 0));
        Assert.Equal("objective_ship", SaveManager.getInstance().getString("saved_current_objective", ""));
        Assert.Contains(MapManager.CellType.Objective, MapManager.getInstance().getSectionCellTypes("section_ship"));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DialogueBox>());
        noExceptions();
    }

    static Pathway pathway(params Vector2[] points)
    {
        GameObject go = new GameObject("Pathway");
        // Inactive while its points are set, so the Pathway's Awake sees them.
        go.SetActive(false);
        Pathway way = go.AddComponent<Pathway>();
        // Each point becomes a PathPoint with only its position set.
        way._points = points.Select(p => new PathPoint { pos = p }).ToList();
        go.SetActive(true);
        return way;
    }

    static ScriptTriggerObjects sender(GameObject target, string message)
    {
        // Like wake, but it does not fire. It is named after its message, and it is handed to a
        // component as the trigger that component fires.
        ScriptTriggerObjects trigger = new GameObject("Trigger_" + message).AddComponent<ScriptTriggerObjects>();
        trigger._targetObjects = new[] { target };
        trigger._targetFunction = message;
        return trigger;
    }

    static T asset<T>(string field, object value) where T : UnityEngine.Object
    {
        // Creates the object through its constructor, whether public or not, and then writes one
        // field by name. It is used to give the animator a controller with a single clip of length
        // 1.
        T o = (T)Activator.CreateInstance(typeof(T), true);
        set(o, field, value);
        return o;
    }

    [Fact]
    public void templeBossWakesSweepsThroughItsPhasesAndItsDnaEndsTheLevel()
    {
        level();
        GameObject bullet = bulletPrefab<Bullet>("temple_bullet");
        GameObject particles = (GameObject)Resources.Load("effects/particles");
        CountTrigger finish = finishTrigger();
        BossTemple boss = null;
        // The eye is inactive until the boss holds it, and is activated after the level's triggers
        // are wired.
        GameObject eyeObj = new GameObject("Eye");
        eyeObj.SetActive(false);
        BossTempleEye eye = eyeObj.AddComponent<BossTempleEye>();
        eye._eyeOpen = child(eyeObj, "Open");
        eye._eyeClosed = child(eyeObj, "Closed");
        // The eye's path limits run upward from (6, 0) to (6, 6).
        eye._pathLimits = pathway(new Vector2(6, 0), new Vector2(6, 6));
        eye._callParticles = child(eyeObj, "Call").AddComponent<ParticleSystem>();
        BossTempleSpikeWall wall = new GameObject("SpikeWall").AddComponent<BossTempleSpikeWall>();
        wall.transform.position = new Vector3(-6, 2, 0);
        // The wall's path runs out to x -3 and back to its start at -6. The final path is the same
        // one.
        wall._paths = new[] { pathway(new Vector2(-6, 2), new Vector2(-3, 2), new Vector2(-6, 2)) };
        wall._finalPath = wall._paths[0];
        wall._delayBeforeRipShake = wall._beforeRipShakeTime = wall._ripShakeTime = 0.1f;
        wall._ripDistance = 1; wall._ripSpeed = 10; wall._acceleration = 20;
        wall._follower = new GameObject("Follower");
        wall._explosionParticlesPrefab = particles;
        WaveSpawner floaters = new GameObject("Floaters").AddComponent<WaveSpawner>();
        // No waves, so calling the floaters spawns nothing.
        floaters._waves = new WaveSpawnerWave[0];
        floaters._spawnArea = floaters.gameObject.AddComponent<BoxCollider2D>();
        BossTempleDna dna = new GameObject("DNA").AddComponent<BossTempleDna>();
        dna.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        dna._dialogueId = "test_1";
        // Phase 3 parameters for a given share of life, used once below, with every min equal to
        // its max except counts and slide distances.
        Func<float, BossTemple.ParametersPhase3> phase = life => new BossTemple.ParametersPhase3
        {
            lifePercentage = life, minEyeMoveSpeed = 12, maxEyeMoveSpeed = 12, minTimeBeforeAttack = 0.1f, maxTimeBeforeAttack = 0.1f,
            minTimeAfterAttack = 0.1f, maxTimeAfterAttack = 0.1f, minSlideDistance = 1, maxSlideDistance = 2,
            minSineAttackCount = 2, maxSineAttackCount = 3, minFocusAttackCount = 1, maxFocusAttackCount = 2,
            minAttacksCount = 1, maxAttacksCount = 2, minSpikeWallSpeed = 5, maxSpikeWallSpeed = 5,
        };
        boss = enemy<BossTemple>("BossTemple", new Vector3(8, 3, 0), (b, go) =>
        {
            b._animationNames = new[] { "idle" };
            b._onFinishTrigger = finish;
            b._bossEye = eye;
            b._spikeWall = wall;
            b._floatersWaveSpawner = floaters;
            b._dnaObject = dna;
            b._walkableArea = new GameObject("WalkableArea");
            b._healthBarPrefab = healthBar();
            b._groundEatingAnimation = go.AddComponent<Animator>();
            // A controller with one clip of length 1, so the ground-eating animator has something
            // to play.
            b._groundEatingAnimation.runtimeAnimatorController = asset<RuntimeAnimatorController>("m_AnimationClips", new[] { asset<AnimationClip>("m_Length", 1f) });
            b._eyeEventsSpeed = 12;
            // Random, focus and sine attacks each get one wave of their own on the boss.
            Func<string, BossTemple.BulletWaveParameter> waves = name => new BossTemple.BulletWaveParameter { bulletWaves = new[] { wave(go, name) }, bulletPrefab = bullet, bulletDamage = 1 };
            b._bulletWaveRandom = waves("Random");
            b._bulletWaveFocus = waves("Focus");
            b._bulletWaveSine = waves("Sine");
            // The phase thresholds fall from 0.8 to 0.6, 0.4, 0.2 and 0 across the five phases.
            b._parametersPhase1 = new BossTemple.ParametersPhase1 { lifePercentage = 0.8f, minEyeMoveSpeed = 12, maxEyeMoveSpeed = 12, minSlideDistance = 1, maxSlideDistance = 2, minTimeBeforeAttack = 0.1f, maxTimeBeforeAttack = 0.1f, minTimeAfterAttack = 0.1f, maxTimeAfterAttack = 0.1f };
            b._parametersPhase2 = new BossTemple.ParametersPhase2 { lifePercentage = 0.6f, minEyeMoveSpeed = 12, maxEyeMoveSpeed = 12, minTimeBeforeAttack = 0.1f, maxTimeBeforeAttack = 0.1f, minTimeAfterAttack = 0.1f, maxTimeAfterAttack = 0.1f };
            b._parametersPhase3 = phase(0.4f);
            b._parametersPhase4 = new BossTemple.ParametersPhase4 { lifePercentage = 0.2f, minEyeMoveSpeed = 12, maxEyeMoveSpeed = 12, minSineAttackCount = 2, maxSineAttackCount = 3, minFocusAttackCount = 1, maxFocusAttackCount = 2, beforeSpawnCameraShakeTime = 0.2f };
            b._parametersPhase5 = new BossTemple.ParametersPhase5 { lifePercentage = 0, minEyeMoveSpeed = 12, maxEyeMoveSpeed = 12, minSineAttackCount = 2, maxSineAttackCount = 3, minFocusAttackCount = 1, maxFocusAttackCount = 2, minSpikeWallMoveTime = 1, maxSpikeWallMoveTime = 1, minSpikeWallSpeed = 5, maxSpikeWallSpeed = 5 };
        });
        // The level's triggers: once the eye opens it slides down, and its arrival starts the fight.
        boss._onBossEyeOpenTrigger = sender(boss.gameObject, "slideEyeDown");
        boss._onBossEyeMoveCompletedTrigger = sender(boss.gameObject, "startAttacking");
        // The eye is activated only now, after the boss and the triggers hold it.
        eyeObj.SetActive(true);
        step(2);
        wake(boss.gameObject, "awake");
        // Waits until the eye's trip down has started the fight, then until a boss-owned bullet
        // exists.
        stepUntil(() => state(boss, "mBossState") == "Attacking");
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<Bullet>().Any(x => x.Owner == boss.gameObject));
        Assert.True(UnityEngine.Object.FindObjectsOfType<Bullet>().Any(x => x.Owner == boss.gameObject), "phase 1 fires" + log());

        // Phase 2: the eye goes up and closes, the ground is eaten (the animator's event), focus attacks.
        hit(eye, 500);
        Assert.Equal("Phase_2", state(boss, "mBossAttackPhase"));
        stepUntil(() => boss._groundEatingAnimation.enabled);
        Assert.False(eye.isOpen());
        // The animator's event is delivered as a message, and the attack type must switch at once.
        boss.SendMessage("onGroundEaten");
        Assert.Equal("FocusPlayerAttack", state(boss, "mAttackType"));

        // Phase 3: the eye calls the spike wall, which rips out, runs its path and comes back; then
        // the eye sweeps from the end it is at to the other end and back (gaps.md D).
        hit(eye, 500);
        stepUntil(() => state(boss, "mAttackType") == "SineAttack");
        Assert.Equal("Phase_3", state(boss, "mBossAttackPhase"));
        // mDstPercentage is unboxed to float: first 1 at the start of the sine attack, then 0 once
        // it changes.
        Assert.Equal(1f, (float)get(eye, "mDstPercentage"));
        stepUntil(() => (float)get(eye, "mDstPercentage") != 1f);
        Assert.Equal("SineAttack", state(boss, "mAttackType"));
        Assert.Equal(0f, (float)get(eye, "mDstPercentage"));

        // 400 per hit moves the boss to Phase_4, then to Phase_5, and the third of these kills it.
        hit(eye, 400);
        Assert.Equal("Phase_4", state(boss, "mBossAttackPhase"));
        stepUntil(() => state(boss, "mAttackType") == "SineAttack");
        hit(eye, 400);
        Assert.Equal("Phase_5", state(boss, "mBossAttackPhase"));
        stepUntil(() => state(boss, "mAttackType") == "SineAttack");
        hit(eye, 400);
        Assert.True(boss.isDead());
        Assert.Equal(300, coinTotal());
        // After the death the DNA and the walkable area are both shown, and the animator's
        // regurgitate flag is set.
        Assert.True(dna.gameObject.activeSelf && boss._walkableArea.activeSelf);
        Assert.True(boss._groundEatingAnimation.GetBool("regurgitate"));

        dna.SendMessage("OnTriggerEnter2D", mPlayer.GetComponent<Collider2D>());
        // As with the mother roll: contact, ability, then the player's event, and the finish
        // trigger must fire exactly once.
        Assert.True(PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.CallKey));
        sendEvent(skel(mPlayer), "receive_power");
        stepUntil(() => finish.count > 0);
        Assert.Equal(1, finish.count);
        Assert.True(dna == null);
        noExceptions();
    }

    BossFeroVulnerability vulnerability(BossFero boss, string name, BossFero.BossSide side, int life)
    {
        // Made as a child of the boss.
        GameObject go = child(boss.gameObject, name);
        go.SetActive(false);   // hidden until the boss exposes it
        // A circle collider makes it a target, and Life sets how much damage destroys it.
        go.AddComponent<CircleCollider2D>();
        BossFeroVulnerability v = go.AddComponent<BossFeroVulnerability>();
        v._boss = boss;
        v._side = side;
        v.Life = life;
        return v;
    }

    [Fact]
    public void feroExposesItsWeakSpotsPhaseByPhaseAndDiesWithItsCoins()
    {
        level();
        GameObject bullet = bulletPrefab<Bullet>("fero_bullet");
        BossFero fero = enemy<BossFero>("BossFero", new Vector3(0, 4, 0), (b, go) =>
        {
            // The flipped skeleton is mirrored by a negative x scale.
            b._renderObjectFlip = child(go, "RenderFlip").AddComponent<SkeletonAnimation>();
            b._renderObjectFlip.transform.localScale = new Vector3(-1, 1, 1);
            b._healthBarPrefab = healthBar();
            // Two lights, one on each side, one monitor and the head button at 50 life each, and
            // the head at 100. shown() finds them in this order.
            b._vulnerabilityLights = new[] { vulnerability(b, "LightL", BossFero.BossSide.Left, 50), vulnerability(b, "LightR", BossFero.BossSide.Right, 50) };
            b._vulnerabilityMonitors = new[] { vulnerability(b, "MonitorR", BossFero.BossSide.Right, 50) };
            b._vulnerabilityHeadButton = vulnerability(b, "HeadButton", BossFero.BossSide.Right, 50);
            b._vulnerabilityHead = vulnerability(b, "Head", BossFero.BossSide.Right, 100);
            b._flippedBonesToHide = new[] { "head_base" };
            b._eventSounds = new AudioClip[0];
            b._hitSounds = new[] { Resources.Load<AudioClip>("sounds/hit") };
            // The name card trigger is a ScriptTriggerAfterTime object of its own.
            b._showBossTextTrigger = new GameObject("BossTextTrigger").AddComponent<ScriptTriggerAfterTime>();
            // Each attack config is on the right side, with a right and a left wave named after
            // it, plus the shared bullet template and damage 1.
            Func<string, BossFeroAttackConfig> attack = name => new BossFeroAttackConfig
            {
                side = BossFero.BossSide.Right, rightBulletWaves = new[] { wave(go, name + "R") }, leftBulletWaves = new[] { wave(go, name + "L") },
                bulletPrefab = bullet, bulletDamage = 1,
            };
            b._phaseLightsParameters = new BossFero.PhaseLightsParameters { attacks = new[] { attack("lights") }, doubleAttack = attack("lightsDouble") };
            b._phaseMonitorsParameters = new BossFero.PhaseMonitorsParameters { attacks = new[] { attack("monitors") }, doubleAttack = attack("monitorsDouble") };
            b._phaseHeadBaseParameters = new BossFero.PhaseHeadBaseParameters { attacks = new[] { attack("base") }, startAttack = attack("baseStart") };
            b._phaseHeadFinalParameters = new BossFero.PhaseParameters { attacks = new[] { attack("final") } };
        });
        step(2);
        wake(fero.gameObject, "wakeUp");
        Func<string> phase = () => state(fero, "mAttackPhase");
        // Exposed means active and not dead, so a destroyed weak spot no longer counts even if it
        // stays active.
        Func<BossFeroVulnerability[]> shown = () => fero.GetComponentsInChildren<BossFeroVulnerability>().Where(v => v.gameObject.activeSelf && !v.isDead()).ToArray();

        // Each light is exposed in turn, fires while shown, and its destruction enrages the boss.
        for (int i = 0; i < 2; i++)
        {
            stepUntil(() => shown().Length > 0);
            Assert.Equal("Lights", phase());
            Assert.True(fero._vulnerabilityLights.Contains(shown().Single()), "a light is exposed " + log());
            step(3);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Bullet>(), x => x.Owner == fero.gameObject);
            shoot(shown().Single(), 50);
        }
        // The monitor, then the head button, must be the only exposed spot of its phase, and 50
        // destroys each.
        stepUntil(() => phase() == "Monitors" && shown().Length > 0);
        Assert.Same(fero._vulnerabilityMonitors[0], shown().Single());
        shoot(shown().Single(), 50);
        stepUntil(() => phase() == "HeadBase" && shown().Length > 0);
        Assert.Same(fero._vulnerabilityHeadButton, shown().Single());
        shoot(shown().Single(), 50);
        // Read without a step: destroying the head button moves the phase to HeadFinal within the
        // call.
        Assert.Equal("HeadFinal", phase());
        stepUntil(() => shown().Length > 0);
        Assert.Same(fero._vulnerabilityHead, shown().Single());
        // 100 damage to the head, which is its full life, kills the boss.
        shoot(fero._vulnerabilityHead, 100);
        Assert.True(fero.isDead());
        // The save key includes the current level's name.
        Assert.Equal(1, SaveManager.getInstance().getInt("fero_first_time_" + LevelManager.getInstance().getCurrentLevelName(), 0));
        // Waits for the coin shower, then requires exactly 300.
        stepUntil(() => coinTotal() >= 300);
        Assert.Equal(300, coinTotal());
        noExceptions();
    }

    static ParticlesController particlesAt(GameObject parent, string name)
    {
        ParticlesController p = child(parent, name).AddComponent<ParticlesController>();
        // The ParticleSystem is on the controller's own object and is its only system.
        p._particleSystems = new[] { p.gameObject.AddComponent<ParticleSystem>() };
        return p;
    }

    [Fact]
    public void cutscenesShipLandsStoreMissileSmashesAndTheCameraFlashes()
    {
        // Set before level, and the matching PlayerSpawn is made before it too, so the player
        // spawns at "start_spawn".
        SpawnManager.getInstance().setSpawnPointId("start_spawn");   // a new game starts with the landing
        new GameObject("spawn").AddComponent<PlayerSpawn>()._spawnId = "start_spawn";
        level();
        GameObject shipObj = new GameObject("Ship");
        // The ship is inactive while its fields are set, and its Start runs on activation.
        shipObj.SetActive(false);
        ShipLanding ship = shipObj.AddComponent<ShipLanding>();
        ship._animator = shipObj.AddComponent<Animator>();
        ship._frontShipObject = child(shipObj, "Front");
        ship._engineParticlesUp = particlesAt(shipObj, "EngineUp");
        ship._engineParticlesDown = particlesAt(shipObj, "EngineDown");
        ship._grassParticles = particlesAt(shipObj, "Grass");
        ship._landParticles = particlesAt(shipObj, "Land");
        // Chained: all three frog lists share one empty array, so there are no frogs to launch or
        // kill.
        ship._jetFrogs = ship._afterFrogsLeft = ship._afterFrogsRight = new FrogJumper[0];
        ship._dialogueId = "test_1";
        ship._objectiveId = "objective_boss";
        ship._bossMapName = "section_boss";
        shipObj.SetActive(true);
        // Three frames after activation, the landing animator must be on, the players hidden, and
        // the ship's cell marked on the current level's map.
        step(3);
        Assert.True(ship._animator.enabled, "the landing animation plays" + log());
        Assert.False(mPlayer.gameObject.activeSelf, "players hidden in the ship");
        Assert.Contains(MapManager.CellType.Ship, MapManager.getInstance().getSectionCellTypes(LevelManager.getInstance().getCurrentLevelName()));
        // The animation's events, in order.
        foreach (string e in new[] { "TrustParticleBoom", "TrustParticleGround", "StartLandingParticles", "KillJetFrogs", "OnShipLanded", "TrustParticleOff", "KillAfterFrogs", "OnShipStopped" })
            shipObj.SendMessage(e);
        // After OnShipStopped the players must be shown and free, the dialogue open, and the
        // objective saved and marked.
        Assert.True(mPlayer.gameObject.activeSelf && free(), "players out and free");
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DialogueBox>());
        Assert.Equal("objective_boss", SaveManager.getInstance().getString("saved_current_objective", ""));
        Assert.Contains(MapManager.CellType.Objective, MapManager.getInstance().getSectionCellTypes("section_boss"));
        // The front of the ship must be hidden within 120 frames.
        stepUntil(() => !ship._frontShipObject.activeSelf, 120);
        Assert.False(ship._frontShipObject.activeSelf);

        // The store missile: bars, players held, animation, smash, then the dialogue and the
        // persistent store.
        GameObject missileObj = new GameObject("StoreMissile");
        missileObj.SetActive(false);
        StoreMissileLanding missile = missileObj.AddComponent<StoreMissileLanding>();
        missile._animator = missileObj.AddComponent<Animator>();
        missile._cameraTrigger = new GameObject("CameraTrigger").AddComponent<CameraAreaTrigger>();
        missile._cameraTrigger._area = new GameObject("Area");
        // The camera trigger's area is a 20 x 10 box.
        missile._cameraTrigger._area.AddComponent<BoxCollider2D>().size = new Vector2(20, 10);
        missile._smashParticles = child(missileObj, "Smash");
        missile._engineParticles = missileObj.AddComponent<ParticleSystem>();
        missile._renderObject = child(missileObj, "Render");
        missile._storePartsObject = child(missileObj, "Parts");
        missile._storeObject = child(missileObj, "Store");
        // The store starts hidden; smash must show it and hide the render object.
        missile._storeObject.SetActive(false);
        missile._leftSide = child(missileObj, "Left").AddComponent<Rigidbody2D>();
        missile._rightSide = child(missileObj, "Right").AddComponent<Rigidbody2D>();
        missile._thrust = child(missileObj, "Thrust").AddComponent<Rigidbody2D>();
        // An upward thrust force, checked after smash through the body's total force.
        missile._thrustForce = new Vector2(0, 100);
        missile.DialogueId = "test_2";
        // The persistent controller's id gives the save key "persistent_store_landed" checked at
        // the end.
        missile._perstistentController = new GameObject("Persistent").AddComponent<PersistentController>();
        missile._perstistentController._persistentId = "store_landed";
        missile._perstistentController._beforeObjects = missile._perstistentController._afterObjects = new GameObject[0];
        missileObj.SetActive(true);
        step();
        // No step after wake: the players must be held by the showCutscene call itself.
        wake(missileObj, "showCutscene");
        Assert.False(free(), "players held for the cutscene");
        // The animator is switched on once the bars are in.
        stepUntil(() => missile._animator.enabled);
        Assert.True(missile._animator.enabled, "animation after the bars" + log());
        missileObj.SendMessage("smash");
        Assert.True(missile._storeObject.activeSelf && !missile._renderObject.activeSelf);
        Assert.True(missile._thrust.totalForce.y > 0);
        missileObj.SendMessage("onAnimationFinished");
        // One frame after the finish message the players must be free.
        step();
        Assert.True(free(), "players released when the cutscene ends");
        // Several dialogue boxes may exist, since the landing opened one too; the box is picked by
        // its private dialogue id.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<DialogueBox>(), box => (string)get(box, "mDialogueId") == "test_2");
        Assert.Equal(1, SaveManager.getInstance().getInt("persistent_store_landed", 0));

        // A camera flash fades its object in, holds, fades out and hides.
        GameObject flashObj = new GameObject("CameraFlash");
        flashObj.AddComponent<MeshRenderer>();
        // The flash object is its own renderer's object.
        CameraFlash flash = flashObj.AddComponent<CameraFlash>();
        flash._flashObject = flashObj;
        step();
        flash.flash();
        // After 10 frames the renderer is enabled at full alpha. material gives the renderer's
        // instance material.
        step(10);
        Assert.True(flashObj.GetComponent<Renderer>().enabled);
        Assert.Equal(1f, flashObj.GetComponent<Renderer>().material.color.a);
        // After 30 more frames the renderer must be disabled.
        step(30);
        Assert.False(flashObj.GetComponent<Renderer>().enabled);
        noExceptions();
    }

    [Fact]
    public void preludeSetPieceRunsToTheBigBossAndEndLevelSavesAndExits()
    {
        string loaded = null;
        // Loading "prelude" does nothing, and loading "level_01" records its name, so the test
        // sees which scene the end of the level asks for.
        Engine.RegisterScene("prelude", () => { });
        Engine.RegisterScene("level_01", () => loaded = "level_01");
        Application.LoadLevel("prelude");
        // One frame for the prelude load before the level is built.
        step();
        level();
        // These 30 coins must be gone at the end.
        BankManager.getInstance().addCoins(30);
        GameObject particles = (GameObject)Resources.Load("effects/particles");
        GameObject controllerObj = new GameObject("PreludeController");
        controllerObj.SetActive(false);
        PreludeController prelude = controllerObj.AddComponent<PreludeController>();
        prelude._equipedWeapons = new[] { (GameObject)Resources.Load("player/weapons/blaster"), (GameObject)Resources.Load("player/weapons/shotgun") };
        prelude._backgroundMesh = texturedMesh(child(controllerObj, "Background"));
        prelude._railMesh = texturedMesh(child(controllerObj, "Rail"));
        prelude._titleObjectPrefab = prefab("title");
        controllerObj.SetActive(true);
        // Checked right after the controller's activation: it must grant Scream.
        Assert.True(PlayerManager.getInstance().hasAbility(PlayerManager.AbilityType.Scream));

        // The enemy platform rides in on its rail with two spitters; the big spitter fires its
        // waves, the platform pulls up to the player's, a killer pillar knocks it down.
        GameObject playerPlatform = new GameObject("PlayerPlatform");
        GameObject railObj = new GameObject("EnemyRail");
        railObj.transform.position = new Vector3(20, -1, 0);
        TexturedPolyLine railMesh = railObj.AddComponent<TexturedPolyLine>();
        // The rail's polyline runs from -5 to 5 around its object, at (20, -1).
        railMesh._localPoints = new[] { new Vector2(-5, 0), new Vector2(5, 0) };
        railObj.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        railObj.AddComponent<MeshFilter>();
        PreludeEnemyRail rail = railObj.AddComponent<PreludeEnemyRail>();
        // The rail aims for x 8 and leaves at x 30.
        rail._targetX = 8; rail._leaveX = 30; rail._speed = 40; rail._meshSpeed = 1;
        PreludeKillerPillar killer = new GameObject("KillerPillar").AddComponent<PreludeKillerPillar>();
        killer.transform.position = new Vector3(20, 3, 0);
        child(killer.gameObject, "Body");
        killer._moveSpeed = 40;
        // The killer pillar heads for a centre at x 4 and leaves at x -20.
        killer._centerTransform = new GameObject("Center").transform;
        killer._centerTransform.position = new Vector3(4, 0, 0);
        killer._leaveX = -20;
        killer._hitParticlesPrefab = particles;
        killer._hitParticlesPosition = killer.transform;
        PreludeSpitterArc arc = null;
        PreludeWaveSpitter spitter = null;
        // Arc and spitter are made inside the platform's wire with the platform as parent. The
        // platform is still inactive, so both stay inactive in the hierarchy until it is
        // activated.
        PreludeEnemyPlatform platform = enemy<PreludeEnemyPlatform>("PreludeEnemyPlatform", new Vector3(20, 0, 0), (e, go) =>
        {
            e._renderObject.AddComponent<tk2dSprite>();
            e._gibLauncher = gibs();
            e._moveSpeed = 40; e._targetX = 8; e._cameraTargetZoom = 1; e._fallTime = 0.3f; e._fallTargetX = 2;
            e._crashTime = 0.2f; e._crashGibsCount = 2; e._explosionGibsCount = 2; e._explosionDisplayTime = 0.3f;
            e._explosionParticlesPrefab = e._bulletHitParticlesPrefab = particles;
            e._sparklesParticles = new[] { child(go, "Sparkles").AddComponent<ParticleSystem>() };
            e._blocks = new[] { child(go, "Block", new Vector3(1, 0, 0)) };
            e._playerPlatform = playerPlatform;
            arc = enemy<PreludeSpitterArc>("PreludeSpitterArc", new Vector3(19, 1, 0), (a, ago) =>
            {
                // The arc's player detection is a circle collider on its own child, with
                // PlayerDetect added to the same object.
                a._playerDetect = child(ago, "PlayerDetect").AddComponent<CircleCollider2D>().gameObject.AddComponent<PlayerDetect>();
                a._firePosition = ago.transform;
                a._bulletPrefab = bulletPrefab<Bullet>("arc_bullet");
                a._animationNames = new[] { "walk", "idle", "death", "shooting", "attack", "arc_surprise" };
            }, go);
            spitter = enemy<PreludeWaveSpitter>("PreludeWaveSpitter", new Vector3(21, 1, 0), (w, wgo) =>
            {
                UnityEngine.Object.DestroyImmediate(wgo.GetComponent<Rigidbody2D>());   // it rides the platform
                w._bulletPrefab = bulletPrefab<Bullet>("wave_bullet");
                w._bulletWave = wave(wgo, "Wave");
                // The wave spitter aims at the main player, so level must have run.
                w._target = mPlayer.transform;
                w._timeBetweenAttacks = 0.2f;
                // After two attacks the spitter fires _triggerAfterAttacks.
                w._attacksCountBeforeFinish = 2;
            }, go);
            e._spitterArcEnemies = new[] { arc };
            e._spitterBoss = spitter;
        });

        // The big boss flies in along its path, shoots its waves and leaves; a pillar falls on
        // the rails, and its fall ends the level.
        PreludeBigBoss boss = enemy<PreludeBigBoss>("PreludeBigBoss", new Vector3(10, 6, 0), (b, go) =>
        {
            // The big boss flies from (10, 6) to (4, 4); the test later requires exactly (4, 4).
            b._path = pathway(new Vector2(10, 6), new Vector2(4, 4));
            b.MoveForce = 100; b.MaxVelocity = 10; b.MinDistanceToReach = 0.2f; b.MaxShotCount = 3;
            b._bulletPrefab = bulletPrefab<PreludeBigBossBullet>("big_boss_bullet");
            b.BulletYDistance = 0.5f; b.BossWidthForBullets = 2;
            b.StayTime = 1; b.LeaveTime = 0.5f;
            // One shot config for the big boss's waves.
            b._wavesConfig = new[] { new PreludeBigBoss.ShotsConfig { shotConfig = 7, timeBetweenShots = 0.1f, time = 0.3f } };
        });
        GameObject pillarObj = new GameObject("Pillar");
        // The pillar is inactive while it is wired; its top and bottom sit one unit above and
        // below it.
        pillarObj.SetActive(false);
        pillarObj.transform.position = new Vector3(3, 3, 0);
        pillarObj.AddComponent<Rigidbody2D>();
        pillarObj.AddComponent<BoxCollider2D>();
        PreludePillar pillar = pillarObj.AddComponent<PreludePillar>();
        pillar._destructionParticlesPrefab = particles;
        pillar._pillarComponents = new[] { child(pillarObj, "Top", new Vector3(0, 1, 0)), child(pillarObj, "Bottom", new Vector3(0, -1, 0)) };
        pillar._pillarRailComponent = child(pillarObj, "Rail");
        pillar._speed = 5;
        pillar.TimeAfterDestruction = 0.5f;
        pillarObj.SetActive(true);

        // The level's triggers chain the set piece.
        rail._onRailReachedTrigger = sender(platform.gameObject, "appear");
        platform._onPlatformReachedTrigger = sender(spitter.gameObject, "prepareToFire");
        spitter._triggerAfterAttacks = sender(platform.gameObject, "moveToPlayer");
        platform._onPlatformReachedPlayerTrigger = sender(killer.gameObject, "startMoving");
        killer._onReachedCenterTrigger = sender(platform.gameObject, "fall");
        platform._afterPlatformFinishedTrigger = sender(boss.gameObject, "wakeUp");
        boss._finishTrigger = sender(pillarObj, "startMoving");
        pillar._onFinishedTrigger = sender(controllerObj, "endLevel");
        // Two frames before the first message.
        step(2);

        wake(railObj, "appear");
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<Bullet>().Any(x => x.Owner == spitter.gameObject));
        // The platform must stop exactly at its _targetX of 8.
        Assert.Equal(8f, platform.transform.position.x);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Bullet>(), x => x.Owner == spitter.gameObject);
        int life = platform.getLifeLeft();
        shoot(platform, 100);
        // Shots before the crash do no damage.
        Assert.Equal(life, platform.getLifeLeft());   // unhurt until it has crashed
        stepUntil(() => platform.isVulnerable());
        Assert.True(platform.isVulnerable(), "crashed down " + state(platform, "mPlatformState") + log());
        shoot(platform, 100);
        // One 100 shot after the crash must kill the platform, and the arc spitter with it.
        Assert.True(platform.isDead() && arc.isDead());
        Assert.True(platform._blocks[0].activeSelf);
        stepUntil(() => state(boss, "mBossState") == "Attacking");
        // The big boss must sit exactly on its path's last point.
        Assert.Equal(new Vector3(4, 4, 0), boss.transform.position);
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<PreludeBigBossBullet>().Any());
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<PreludeBigBossBullet>());
        stepUntil(() => state(boss, "mBossState") == "Gone");
        // Once the boss is gone the pillar moves left at -_speed, -5.
        Assert.Equal(-5f, pillarObj.GetComponent<Rigidbody2D>().velocity.x);
        GameObject ground = new GameObject("Rails");
        ground.layer = LayerMask.NameToLayer("Ground");
        // The rails are any collider on the Ground layer, handed to the pillar's trigger message.
        pillarObj.SendMessage("OnTriggerEnter2D", ground.AddComponent<BoxCollider2D>());
        stepUntil(() => loaded != null);
        Assert.Equal("level_01", loaded);
        // The 30 coins added earlier must be gone after the level ends.
        Assert.Equal(0, BankManager.getInstance().getAvailableCoins());   // the prelude's coins are not kept
        Assert.Equal("level_01", SaveManager.getInstance().getString("saved_last_levelname", ""));
        noExceptions();
    }

    static TexturedMesh texturedMesh(GameObject go)
    {
        // Renderer with the TexturedMesh material and a filter, then the TexturedMesh, whose
        // _textureOffsetY the climbing tests read.
        go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        go.AddComponent<MeshFilter>();
        return go.AddComponent<TexturedMesh>();
    }

    [Fact]
    public void elevatorBossWakesClimbsScrollsTheSceneryAndSendsSpikes()
    {
        level();
        // The spike controller sits at y 12 and sends spike templates from the holder by one
        // config.
        BossElevatorSpikeController spikes = new GameObject("Spikes").AddComponent<BossElevatorSpikeController>();
        spikes.transform.position = new Vector3(0, 12, 0);
        spikes._spikePrefab = enemy<SpikeEnemy>("SpikeEnemy", Vector3.zero, (e, go) => { }, mPrefabs).gameObject;
        spikes._spikeconfigs = new[] { new BossElevatorSpikeController.SpikeConfig { spikeConfig = 5, time = 0.2f } };
        TexturedMesh wallMesh = texturedMesh(new GameObject("Wall"));
        Rigidbody2D mover = new GameObject("BodyMover").AddComponent<Rigidbody2D>();
        BossElevator boss = enemy<BossElevator>("BossElevator", new Vector3(0, -4, 0), (b, go) =>
        {
            b.ClimbAcceleration = 4; b.ClimbStartVelocity = 2; b.ClimbVelocity = 4;
            b._spikesController = spikes;
            b._bodyMover = mover;
            b._sceneMeshes = new[] { wallMesh };
            b._legParticlesPrefab = (GameObject)Resources.Load("effects/particles");
            b._legParticleEmittersCount = 2;
            b._legParticleEmittersPrefix = "leg_";
        });
        step(2);
        wake(boss.gameObject, "wakeUp");
        // Sent right after the wake, with no step: the leg event carries leg index 1 in Int.
        legStep(skel(boss), "boss_step_left", 1);   // a step raises dust at leg 1
        stepUntil(() => state(boss, "mBossState") == "Climbing");
        // The body mover must have risen above 0 once the boss is climbing.
        Assert.True(mover.position.y > 0, "the body climbs");
        // Waits up to 300 frames for two spikes.
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<SpikeEnemy>().Length >= 2, 300);
        Assert.NotEqual(0f, wallMesh._textureOffsetY);   // the shaft scrolls past
        SpikeEnemy[] sent = UnityEngine.Object.FindObjectsOfType<SpikeEnemy>();
        Assert.Equal(2, sent.Length);   // config 0b101: first and third lane
        // The exact x positions, sorted, and every spike falling at 10 units a second.
        Assert.Equal(new[] { 5.83f, 5.83f + 2 * 1.53f }, sent.Select(x => x.transform.position.x).OrderBy(x => x).ToArray());
        Assert.True(sent.All(x => x.getRigidbody().velocity.y == -10f));
        noExceptions();
    }

    static void legStep(SkeletonAnimation sa, string name, int leg)
    {
        // Like sendEvent, plus the leg index in the event's Int payload.
        sa.state.Event(sa.state, 0, new Spine.Event(new Spine.EventData(name)) { Int = leg });
    }

    [Fact]
    public void cavesBossWakesClimbsScrollsTheCaveAndIsHurtOnlyWithItsEyeOpen()
    {
        level();
        GameObject steam = prefab("steam");
        // The steam template's only particle system is on its own object.
        steam.AddComponent<ParticlesController>()._particleSystems = new[] { steam.AddComponent<ParticleSystem>() };
        TexturedMesh caveMesh = texturedMesh(new GameObject("Cave"));
        Rigidbody2D mover = new GameObject("BodyMover").AddComponent<Rigidbody2D>();
        BossCaves boss = enemy<BossCaves>("BossCaves", new Vector3(0, -4, 0), (b, go) =>
        {
            b.ClimbAcceleration = 4; b.ClimbStartVelocity = 2; b.ClimbVelocity = 4;
            b._steamParticlesPrefab = steam;
            b._holeBones = new[] { "hole_1", "hole_2" };
            // The spike controller lives on the boss and has no configs, so it sends no spikes.
            b._spikesController = go.AddComponent<BossElevatorSpikeController>();
            b._spikesController._spikeconfigs = new BossElevatorSpikeController.SpikeConfig[0];
            BossCavesMotion motion = go.AddComponent<BossCavesMotion>();
            motion._bodyMover = mover;
            motion._sceneMeshes = new[] { caveMesh };
            motion._legParticlesPrefab = (GameObject)Resources.Load("effects/particles");
            motion._legParticleEmittersCount = 2;
            motion._legParticleEmittersPrefix = "leg_";
            // Motion and eye share whatever SkeletonAnimation the render child holds, so events
            // raised through skel reach both.
            motion._skeletonAnimation = b._renderObject.GetComponent<SkeletonAnimation>();
            b._motion = motion;
            b._eye = go.AddComponent<BossCavesEye>();
            b._eye._skeletonAnimation = motion._skeletonAnimation;
        });
        step(2);
        // One steam copy per hole bone. Copies are named after the template, and the template is
        // inactive in the holder, so it is not counted.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ParticlesController>().Count(p => p.name.StartsWith("steam")));
        wake(boss.gameObject, "wakeUp");
        stepUntil(() => state(boss, "mBossState") == "StartClimbing");
        legStep(skel(boss), "boss_step_right", 2);
        // Ten frames while it speeds up, and the body must have risen.
        step(10);
        Assert.True(mover.position.y > 0, "the body climbs while it speeds up");
        stepUntil(() => state(boss, "mBossState") == "Attacking");
        float y = mover.position.y;
        step(10);
        // Once attacking, the body stays still and the cave texture scrolls instead.
        Assert.Equal(y, mover.position.y);   // then the cave scrolls past instead
        Assert.NotEqual(0f, caveMesh._textureOffsetY);

        // Shots only hurt while its eye is open (the eye animation's event).
        int life = boss.getLifeLeft();
        shoot(boss, 100);
        // With the eye closed, the hit must not lower its life.
        Assert.Equal(life, boss.getLifeLeft());
        SkeletonAnimation sa = skel(boss);
        // The eye event goes on track 1, with "eye_open" in its String payload.
        sa.state.Event(sa.state, 1, new Spine.Event(new Spine.EventData("eye")) { String = "eye_open" });
        shoot(boss, 100);
        // Once the eye is open, the full 100 is taken off its life.
        Assert.Equal(life - 100, boss.getLifeLeft());
        noExceptions();
    }

    // A hit while the boss acts (it takes no damage while idle between actions).
    void hit(DamageReceiver boss, int damage)
    {
        // Waits up to 600 frames. Even if the target never becomes vulnerable, the shot is still
        // fired, and the assertions after it report the failure.
        stepUntil(() => boss.isVulnerable());
        shoot(boss, damage);
    }

    BossPimple pimple(Boss001 boss, GameObject parent, string bone)
    {
        // The pimple's object is named after its bone and carries a BoneReplace beside the pimple.
        GameObject go = child(parent, bone);
        go.AddComponent<BoneReplace>();
        BossPimple p = go.AddComponent<BossPimple>();
        p._boss = boss;
        p._boneName = bone;
        // Life 100, which the 1000 damage shots in the first test go well past.
        p.Life = 100;
        // Each pimple starts closed, with a sprite child and a gib launcher of its own.
        p._initialState = BossPimple.PimpleState.Closed;
        p._sprite = child(go, "Sprite").AddComponent<tk2dSprite>();
        p._gibLauncher = gibs();
        return p;
    }
}
