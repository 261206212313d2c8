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
    readonly List<string> mLog = new List<string>();
    PlayerController mPlayer;
    GameObject mPrefabs;   // inactive holder: templates under it never wake, as prefab assets

    void level()
    {
        Engine.Log = s => mLog.Add(s);
        mPrefabs = new GameObject("Prefabs");
        mPrefabs.SetActive(false);
        GameObject parallax = new GameObject("ParallaxCamera");
        parallax.AddComponent<Camera>();
        GameObject cam = new GameObject("GameCamera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().orthographic = true;
        cam.AddComponent<tk2dCamera>();
        cam.AddComponent<CameraFollow>()._parallaxCamera = parallax.AddComponent<tk2dCamera>();
        GameObject ui = new GameObject("UICamera");
        ui.layer = LayerMask.NameToLayer("UI Layer");
        ui.AddComponent<Camera>().cullingMask = 1 << ui.layer;
        ui.AddComponent<tk2dCamera>();
        new GameObject("spawn").AddComponent<PlayerSpawn>()._spawnId = "start";
        GameController c = new GameObject("GameController").AddComponent<GameController>();
        c._gameCamera = cam.GetComponent<Camera>();
        c._UICamera = ui.GetComponent<Camera>();
        step(2);
        mPlayer = PlayerManager.getInstance().getMainPlayer();
    }

    static GameObject child(GameObject parent, string name, Vector3 local = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go;
    }

    GameObject prefab(string name, params Type[] components)
    {
        GameObject go = child(mPrefabs, name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    // The boss's health bar prefab: a ProgressBar on a sliced sprite and a scalable texture.
    GameObject healthBar()
    {
        GameObject root = prefab("boss_health_bar");
        ProgressBar bar = child(root, "Bar").AddComponent<ProgressBar>();
        bar._sprite = child(bar.gameObject, "Sprite").AddComponent<tk2dSlicedSprite>();
        GameObject tex = child(bar.gameObject, "Texture");
        tex.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        tex.AddComponent<MeshFilter>();
        bar._scalableTexture = tex.AddComponent<ScalableTexture>();
        bar._speed = bar._sizeSpeed = 2;
        return root;
    }

    GameObject gibs()
    {
        GibsLauncher gibs = prefab("gibs").AddComponent<GibsLauncher>();
        gibs._gibs = new[] { prefab("gib", typeof(Rigidbody2D), typeof(Gib)) };
        gibs.GibsCount = 1;
        return gibs.gameObject;
    }

    GameObject bulletPrefab<T>(string name) where T : Bullet
    {
        GameObject go = prefab(name, typeof(Rigidbody2D), typeof(CircleCollider2D));
        T b = go.AddComponent<T>();
        b.LifeTime = 2;
        b._renderObject = child(go, "Render");
        b._renderObject.AddComponent<tk2dSprite>();
        b._explodeSound = new AudioClip[0];
        b._bounceSound = new AudioClip[0];
        b._detachableParticlesOnDestroy = new ParticleSystem[0];
        GameObject fx = (GameObject)Resources.Load("effects/particles");
        b._bulletHitInfo = new BulletHitInfo { GroundParticles = fx, HitParticles = fx, InvulnerableHitParticles = fx, BulletDestroyedParticles = fx };
        return go;
    }

    // An enemy object as the scene holds it: built inactive, wired, then activated.
    static T enemy<T>(string id, Vector3 pos, Action<T, GameObject> wire, GameObject parent = null) where T : Enemy
    {
        GameObject go = new GameObject(id);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = pos;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        T e = go.AddComponent<T>();
        e.EnemyId = id;
        e._modifierParticlesHeadPosition = new Transform[0];
        e._modifierParticlesFeetPosition = new Transform[0];
        e._renderObject = child(go, "Render");
        if (e is EnemySkeleton) e._renderObject.AddComponent<SkeletonAnimation>();
        else e._renderObject.AddComponent<MeshRenderer>();
        wire(e, go);
        go.SetActive(true);
        return e;
    }

    static void wake(GameObject target, string message)
    {
        ScriptTriggerObjects trigger = new GameObject("Trigger").AddComponent<ScriptTriggerObjects>();
        trigger._targetObjects = new[] { target };
        trigger._targetFunction = message;
        trigger.trigger();
    }

    static void sendEvent(SkeletonAnimation sa, string name, int track = 0)
    {
        sa.state.Event(sa.state, track, new Spine.Event(new Spine.EventData(name)));
    }

    static SkeletonAnimation skel(Component c) { return c.GetComponentInChildren<SkeletonAnimation>(); }

    static object get(object o, string field)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(o);
        }
        throw new ArgumentException(field);
    }

    static string state(object o, string field) { return get(o, field).ToString(); }

    static int coinTotal()
    {
        FieldInfo value = typeof(Coin).GetField("mValue", BindingFlags.NonPublic | BindingFlags.Instance);
        return UnityEngine.Object.FindObjectsOfType<Coin>().Sum(c => (int)value.GetValue(c));
    }

    void shoot(DamageReceiver target, int damage)
    {
        target.onBulletHit(mPlayer.gameObject, target.transform.position, damage, null);
    }

    // Steps until the condition holds (at most `frames`), so timers of the state machines run out.
    void stepUntil(Func<bool> done, int frames = 600)
    {
        for (int i = 0; i < frames && !done(); i++) step();
    }

    string log() { return string.Join("\n", mLog.Where(l => l.Contains("xception") || l.Contains("rror")).Take(20)); }

    bool free() { return !(bool)get(mPlayer, "mBlocked"); }

    void noExceptions() { Assert.True(!mLog.Any(l => l.Contains("xception")), log()); }

    [Fact]
    public void boss001AppearsLosesPimplesAndSpittersThenDiesWithCoins()
    {
        level();
        GameObject bullet = bulletPrefab<Boss1Bullet>("boss1_bullet");
        Boss001 boss = enemy<Boss001>("Boss001", new Vector3(0, 4, 0), (b, go) =>
        {
            b._healthBarPrefab = healthBar();
            b._appearParticles = b._legHitParticles = (GameObject)Resources.Load("effects/particles");
            b._frontParentBones = new[] { "front" };
            b._frontSprite = child(go, "Front");
            b._frontSprite.AddComponent<tk2dSprite>();
            b._legAttackSpots = Enumerable.Range(0, 6).Select(i => child(go, "Leg" + i, new Vector3(i - 3, -3, 0))).ToArray();
            b._bulletPrefab = bullet;
            b._wavesPhase2 = new WaveSpawner[0];
            b._wavesPhase3 = new WaveSpawner[0];
            b._pimple1 = pimple(b, go, "pimple1");
            b._pimple2 = pimple(b, go, "pimple2");
            b._spitters = new[] { 0, 1 }.Select(i => enemy<BossSpitter>("BossSpitter", Vector3.zero, (s, sgo) =>
            {
                s._boss = b;
                s._attachedBone = "spitter" + i;
                s._firePosition = child(sgo, "Fire").transform;
                s._bulletPrefab = bullet;
                s.BulletVelocity = 5;
                s._animationNames = new[] { "idle", "walking", "fire", "dead" };
            })).ToArray();   // root objects: their Start runs before the boss's, which hides them
            BossEye eye = child(go, "Eye").AddComponent<BossEye>();
            eye._boss = b;
            eye._attachedBone = "eye";
            eye._burstObject = child(eye.gameObject, "Burst");
            eye._burstObject.AddComponent<tk2dSprite>();
            b._bossEye = eye;
        });
        step(2);
        wake(boss.gameObject, "appear");
        step();
        Assert.False(free(), "players held while it appears");
        stepUntil(() => state(boss, "mBossPhase") == "Phase_1");
        Assert.True(free(), "released once the flash covers" + log());

        // Phase 1: leg attacks until its pimple bursts; phase 2 opens the second pimple.
        shoot(boss._pimple1, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_2");
        sendEvent(skel(boss), "pimple_appears");
        sendEvent(skel(boss), "fire");
        step(3);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Boss1Bullet>().Where(b => b.Owner == boss.gameObject));
        shoot(boss._pimple2, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_3");
        stepUntil(() => boss._spitters.All(s => !s.isEntering()));
        foreach (BossSpitter s in boss._spitters) shoot(s, 1000);
        stepUntil(() => state(boss, "mBossPhase") == "Phase_4");
        sendEvent(skel(boss), "eye_open");
        Assert.True(boss._bossEye.gameObject.activeSelf, state(boss, "mBossPhase") + log());
        shoot(boss._bossEye, 5000);
        Assert.True(boss.isDead(), "life " + boss.getLifeLeft() + log());
        Assert.Equal(200 + 2 * 20, coinTotal());
        stepUntil(() => state(boss, "mDyingState") == "OrbAnimation");
        Assert.True(free(), "players released after the death" + log());
        noExceptions();
    }

    // A finish trigger of the level: counts the times it is fired.
    class CountTrigger : ScriptTrigger
    {
        public int count;
        public override void trigger() { count++; }
    }

    static CountTrigger finishTrigger() { return new GameObject("FinishTrigger").AddComponent<CountTrigger>(); }

    static BulletWave wave(GameObject parent, string name)
    {
        BulletWave w = child(parent, name).AddComponent<BulletWave>();
        w._bulletCount = 1;
        w._wavesConfig = new[] { new BulletWaveLine.BulletWaveConfig { bulletConfig = 1, timeBetweenShots = 0.1f, minVelocity = 6, maxVelocity = 6 } };
        return w;
    }

    BossSwampKing.BulletWaveParameter waveParameter(GameObject parent, string name, GameObject bullet, bool arc = false)
    {
        return new BossSwampKing.BulletWaveParameter { bulletWave = wave(parent, name), bulletPrefab = bullet, bulletDamage = 1, fireInArc = arc };
    }

    [Fact]
    public void swampKingJumpsInRunsItsPhasesByLifeAndFiresTheFinishTrigger()
    {
        level();
        GameObject bullet = bulletPrefab<Bullet>("swamp_bullet");
        CountTrigger finish = finishTrigger();
        BossSwampKingPuke puke = child(new GameObject("Pukes"), "Puke", new Vector3(-6, 0, 0)).AddComponent<BossSwampKingPuke>();
        puke._leftLimit = -8;
        puke._rightLimit = 8;
        puke._delayAfterMove = 0.5f;
        puke._dyingTime = 0.5f;
        puke._dieParticles = puke._explosionsPrefab = (GameObject)Resources.Load("effects/particles");
        puke._gibLauncher = gibs();
        puke._invulnerableArea = child(puke.gameObject, "Body").AddComponent<InvulnerableArea>();
        puke._invulnerableArea.gameObject.AddComponent<BoxCollider2D>();
        puke._turretPuke = enemy<TurretPuke>("TurretPuke", puke.transform.position, (t, go) =>
        {
            GameObject area = child(go, "AttackArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            t._attackArea = area.AddComponent<PlayerDetect>();
            t._pukeObject = child(go, "Puke").AddComponent<ScrollableTexture>();
            t._pukeObject.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
            t._pukeObject.gameObject.AddComponent<MeshFilter>();
            t._tiledPuke = child(go, "Tiled").AddComponent<tk2dTiledSprite>();
        }, puke.gameObject);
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
            b._leftPlatformMinX = -8; b._leftPlatformMaxX = -5; b._throneX = 0; b._rightPlatformMinX = 5; b._rightPlatformMaxX = 8;
            b._bulletWaveArc = waveParameter(go, "Arc", bullet, true);
            b._bulletWaveFlush = waveParameter(go, "Flush", bullet);
            b._bulletWaveFlushIntense = waveParameter(go, "FlushIntense", bullet);
            b._bulletWaveDash = waveParameter(go, "Dash", bullet);
            b._phase1MinArcAttackCount = 2; b._phase1MaxArcAttackCount = 3;   // always 2
            b._phase3MinArcAttackCount = 7; b._phase3MaxArcAttackCount = 8;
            b._phase3WavesSpawners = new WaveSpawner[0];
            b._onFinishTrigger = finish;
        });
        step(2);
        wake(king.gameObject, "awake");
        stepUntil(() => state(king, "mPhaseState") == "Phase1");
        Assert.NotEqual(0f, king.transform.position.x);   // jumped onto a platform

        // Phase 1: arc shots at the player, moves between platforms, then a dash; the count of arc
        // attacks is refilled from phase 1's range (gaps.md D).
        stepUntil(() => UnityEngine.Object.FindObjectsOfType<Bullet>().Any(x => x.Owner == king.gameObject));
        stepUntil(() => state(king, "mAttackType") == "Dash");
        Assert.Equal(2, (int)get(king, "mAttackCountLeft"));

        // Life below 75 %: phase 2 walks to the throne and calls a puke, which starts moving.
        hit(king, 400);
        Assert.Equal("Phase2", state(king, "mPhaseState"));
        stepUntil(() => state(king, "mCallPukeAttackState") == "Calling");
        sendEvent(skel(king), "call");
        step();
        Assert.False(puke.isIdle());

        hit(king, 400);
        stepUntil(() => state(king, "mCallEnemiesAttackState") == "CallingEnemies");
        sendEvent(skel(king), "call");
        king.SendMessage("onCalledEnemiesKilled");   // the waves' trigger once its spiders die
        Assert.Equal("CallPuke", state(king, "mAttackType"));
        hit(king, 400);
        Assert.Equal("Phase4", state(king, "mPhaseState"));
        hit(king, 400);
        Assert.True(king.isDead());
        Assert.Equal(1, finish.count);
        Assert.Equal(250, coinTotal());
        stepUntil(() => puke == null, 120);
        Assert.True(puke == null, "the pukes die with their king");
        noExceptions();
    }

    // A hit while the boss acts (it takes no damage while idle between actions).
    void hit(Enemy boss, int damage)
    {
        stepUntil(() => boss.isVulnerable());
        shoot(boss, damage);
    }

    BossPimple pimple(Boss001 boss, GameObject parent, string bone)
    {
        GameObject go = child(parent, bone);
        go.AddComponent<BoneReplace>();
        BossPimple p = go.AddComponent<BossPimple>();
        p._boss = boss;
        p._boneName = bone;
        p.Life = 100;
        p._initialState = BossPimple.PimpleState.Closed;
        p._sprite = child(go, "Sprite").AddComponent<tk2dSprite>();
        p._gibLauncher = gibs();
        return p;
    }
}
