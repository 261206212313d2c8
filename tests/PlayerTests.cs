using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;
using Xunit;

public class PlayerTests : GameTest
{
    readonly List<string> mLog = new List<string>();
    GameObject mGround;
    readonly List<string> mPlayed = new List<string>(); // animations started on the player's track 0

    public PlayerTests() { Engine.Log = s => mLog.Add(s); }

    // A level with the main player spawned and standing (its enter animation done).
    PlayerController startLevel(params PlayerManager.AbilityType[] abilities)
    {
        foreach (var a in abilities) PlayerManager.getInstance().unlockAbility(a);
        Scenes.buildLevel("start");
        if (Object.FindObjectOfType<SimpleAnimationController>() == null) addSimpleAnimations();
        mGround = GameObject.Find("Ground");
        step(3);
        PlayerController p = PlayerManager.getInstance().getMainPlayer();
        p.transform.position = Vector3.zero; // landed on the ground (no gravity here)
        p._skeletonAnimation.state.Start += (state, track) => { if (track == 0) mPlayed.Add(anim(p)); };
        return p;
    }

    // The level's pool of one-shot effect animations (scream, jump puffs, muzzle), as the scene holds it.
    static void addSimpleAnimations()
    {
        GameObject fx = new GameObject("fx");
        fx.SetActive(false);
        fx.AddComponent<MeshRenderer>();
        fx.AddComponent<SkeletonAnimation>();
        new GameObject("SimpleAnimationController").AddComponent<SimpleAnimationController>()._animationPrefabs = new[] { fx, fx, fx };
    }

    // Steps frames with the ground under the player (what Unity's contacts would send each physics step).
    void run(PlayerController p, int frames, bool grounded = true)
    {
        for (int i = 0; i < frames; i++)
        {
            if (grounded)
                p.SendMessage("OnCollisionStay2D", new Collision2D(mGround.GetComponent<Collider2D>(), new ContactPoint2D(p.transform.position, Vector2.up)));
            step();
        }
    }

    string played { get { return mPlayed.LastOrDefault(); } }

    static string anim(PlayerController p, int track = 0)
    {
        var entry = p._skeletonAnimation.state.GetCurrent(track);
        if (entry == null) return null;
        var data = p._skeletonAnimation.state.Data.SkeletonData;
        return PlayerManager.getInstance().getPlayerDetails(p.getPlayerCharacterType()).animationNames.FirstOrDefault(n => data.FindAnimation(n) == entry.Animation);
    }

    static Player input(int index = 0) { return ReInput.players.GetPlayer(index); }

    string errors() { return string.Join("\n", mLog.Where(l => l.Contains("exception"))); }

    [Fact]
    public void playerRunsJumpsDoubleJumpsRollsAndSlidesByInput()
    {
        PlayerController p = startLevel(PlayerManager.AbilityType.Roll);
        Rigidbody2D body = p.GetComponent<Rigidbody2D>();
        Assert.True(p != null, string.Join("\n", mLog));
        run(p, 3);
        Assert.Equal("stopped_aiming", played);

        input().SetAxis("Move_Horizontal", 1);
        run(p, 3);
        Assert.Equal(p.MinRunSpeed, body.velocity.x);
        Assert.StartsWith("running", played);

        input().SetButton("Jump", true);
        run(p, 3);
        Assert.Equal(p.JumpVelocity, body.velocity.y);
        Assert.Equal("jumping", played);

        input().SetButton("Jump", false);
        run(p, 1, false);
        input().SetButton("Jump", true);
        run(p, 3, false);
        Assert.Equal(p.DoubleJumpVelocity, body.velocity.y);
        Assert.Equal("doublejump", played);

        input().SetButton("Jump", false);
        run(p, 10, false);
        float vy = body.velocity.y;
        input().SetButton("Jump", true);
        run(p, 3, false);
        Assert.True(body.velocity.y < vy, "a third jump in the air is refused");
        input().SetButton("Jump", false);

        input().SetAxis("Move_Horizontal", 0);
        body.velocity = Vector2.zero;
        run(p, 3);
        input().SetButton("Roll", true);
        float force = body.totalForce.x;
        run(p, 3);
        Assert.Equal("rolling", played);
        Assert.True(body.totalForce.x - force >= p.RollForce, "roll pushes the player forward");
        run(p, 24);
        Assert.Equal("rolling_stop", played);
        run(p, 12);
        Assert.Equal(0, body.velocity.x);
        Assert.Equal("stopped_aiming", played);
        Assert.True(errors() == "", errors());
    }

    // Aims the mouse at a world point (the keyboard/mouse player aims with it).
    static void aimAt(Vector3 world)
    {
        Input.SetMousePosition(GameController.getInstance()._gameCamera.WorldToScreenPoint(world));
    }

    static List<Bullet> bullets() { return Object.FindObjectsOfType<Bullet>().ToList(); }

    [Fact]
    public void weaponsSpawnBulletsWithTheirSpeedAndDamageSwitchAndOverheat()
    {
        PlayerController p = startLevel();
        aimAt(p.getCenterPos() + new Vector3(5, 0, 0));
        run(p, 3);

        input().SetButton("Fire", true);
        run(p, 2);
        input().SetButton("Fire", false);
        Weapon blaster = p.getUsedWeapon();
        Assert.Equal("blaster", blaster.name);
        Bullet shot = Assert.Single(bullets());
        Assert.Equal(blaster._minBulletDamage, shot.Damage);
        Assert.Equal(blaster._minBulletSpeed, shot.getRigidbody().velocity.magnitude, 3);
        Assert.True(shot.getRigidbody().velocity.x > 0 && shot.Owner == p.gameObject);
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
        var spread = bullets().Except(before).ToList();
        Assert.Equal(shotgun._minBulletCountPerShot, spread.Count);
        Assert.All(spread, b => Assert.InRange(b.Damage, shotgun._minBulletDamage, shotgun._maxBulletDamage - 1));
        Assert.All(spread, b => Assert.InRange(b.getRigidbody().velocity.magnitude, shotgun._minBulletSpeed - 0.001f, shotgun._maxBulletSpeed + 0.001f));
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
        run(p, 20);
        Assert.Empty(bullets().Except(before));
        Assert.NotNull(Object.FindObjectOfType<OverheatMessage>());
        while (!blaster.canFire() && frames++ < 1200) run(p, 1);
        Assert.True(blaster.getEnergy() >= blaster._minimumCooldown);
        before = bullets();
        run(p, 2);
        Assert.NotEmpty(bullets().Except(before));
        Assert.True(errors() == "", errors());
    }
}
