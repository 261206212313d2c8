/*
 * Drives the start of the game through the controller and UI as a player would: a new game over an
 * existing save, the main menu's link, exit and resume buttons, the pause menu, and what a level
 * sets up when it starts. Small helpers press a Rewired action for one frame, click an active
 * tk2dUIItem by name, load a scene, and step until a condition holds. Each test then checks save
 * keys, the loaded scene, the main player and the managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Xunit;

/// <summary>
/// Jobs 1 (new game), 2 (resume, quit, Kickstarter link), 4 (pause menu) and 6 (level start), in
/// the scenes of host/Scenes.cs, driven through the input devices as a player would.
/// </summary>
public class StartTests : GameTest
{
    /// <summary>
    /// Rewired player 0, the player that every press and axis change in these tests goes to.
    /// </summary>
    static Player pad { get { return ReInput.players.GetPlayer(0); } }

    /// <summary>
    /// Holds the button for exactly one step and then releases it, so the game reads a single
    /// press; the release is seen on the next step.
    /// </summary>
    static void press(string action)
    {
        pad.SetButton(action, true);
        step();
        pad.SetButton(action, false);
    }

    /// <summary>
    /// Clicks the first active item with exactly this name, skipping inactive copies such as those
    /// on hidden panels; throws when none is found.
    /// </summary>
    static void click(string name)
    {
        foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
            if (item.name == name && item.isActiveAndEnabled) { item.SimulateClick(); return; }
        throw new InvalidOperationException("no active item " + name);
    }

    /// <summary>
    /// Gives up after 600 steps and asserts, with the whole log as the failure message.
    /// </summary>
    void stepUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++) step();
        Assert.True(done(), string.Join("\n", mLog));
    }

    static void load(string scene)
    {
        Application.LoadLevel(scene);
        // Three steps let the new scene's objects run their first frames before the test looks at
        // them.
        step(3);
    }

    static PlayerController mainPlayer { get { return PlayerManager.getInstance().getMainPlayer(); } }

    [Fact]
    public void newGameOverASaveAsksThenStartsKateInTheFirstLevel()
    {
        SaveManager save = SaveManager.getInstance();
        // A save that points at the second level with health tokens makes New Game ask for
        // confirmation first.
        save.setString("saved_last_levelname", Scenes.SecondLevel);
        save.setInt("saved_health_tokens_count", 3);
        save.save();
        load(Scenes.MainMenu);

        click("NewGame");
        step(40);                                   // the confirmation has scaled in
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<GenericDialog>());
        // While the dialog is open, nothing in the save has been reset yet.
        Assert.Equal(Scenes.SecondLevel, save.getString("saved_last_levelname", ""));
        press("MenuYes");                           // confirmed: the character picker fades in on Bob
        step(60);
        // One frame of right input moves the picker from Bob to the next character.
        pad.SetAxis("Move_Horizontal", 1f);
        step();
        pad.SetAxis("Move_Horizontal", 0f);
        press("MenuYes");                           // Kate
        stepUntil(() => Application.loadedLevelName == Scenes.FirstLevel);
        step(3);

        // Confirming a new game clears the saved level and tokens, and stores the chosen character
        // for player 0 and the other one for player 1.
        Assert.Equal("", save.getString("saved_last_levelname", ""));
        Assert.Equal(0, save.getInt("saved_health_tokens_count", 0));
        Assert.Equal((int)PlayerManager.PlayerCharacterType.Kate, save.getInt("override_player_character_0", -1));
        Assert.Equal((int)PlayerManager.PlayerCharacterType.Bob, save.getInt("override_player_character_1", -1));
        Assert.Equal(PlayerManager.PlayerCharacterType.Kate, mainPlayer.getPlayerCharacterType());
        Assert.Equal(GameObject.Find("start").transform.position, mainPlayer.transform.position);
    }

    [Fact]
    public void kickstarterOpensTheLinkExitAsksThenQuitsResumeLoadsTheSavedSpawn()
    {
        string opened = null;
        // Captures the URL instead of opening it.
        Engine.OpenURLHandler = url => opened = url;
        SaveManager save = SaveManager.getInstance();
        save.setString("saved_last_levelname", Scenes.SecondLevel);
        save.setString("saved_spawnid", "entrance");
        save.setInt("saved_player_life_0", 4);
        save.save();
        load(Scenes.MainMenu);

        click("Kickstarter");
        Assert.Equal(UnityEngine.Object.FindObjectOfType<MainMenuController>().KickstarterLink, opened);

        click("Exit");
        step(40);
        Assert.False(Engine.QuitRequested);         // it asks first
        press("MenuYes");
        Assert.True(Engine.QuitRequested);

        step(30);                                   // the dialog has left; the cursor starts on Resume
        press("MenuYes");
        stepUntil(() => Application.loadedLevelName == Scenes.SecondLevel);
        step(3);
        // Resume loads the saved level, spawns at the saved spawn id and restores the saved life
        // of 4.
        Assert.Equal("entrance", SpawnManager.getInstance().getSpawnPointId());
        Assert.Equal(GameObject.Find("entrance").transform.position, mainPlayer.transform.position);
        Assert.Equal(4, mainPlayer.getLife());
    }

    [Fact]
    public void menuPausesTimeAndSoundsThenResumesOrGoesBackToTheMainMenu()
    {
        load(Scenes.FirstLevel);
        // A looped sound playing before the pause shows whether the pause stops sounds and the
        // resume restarts them.
        AudioSource loop = AudioManager.createLoopedSource(Resources.Load<AudioClip>("sounds/loop"));
        loop.Play();

        press("Menu");
        step(40);
        // Game time is read once the menu is in, then must not change over the next 10 frames.
        float gameTime = GameController.getInstance().getGameTime();
        step(10);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<IngameMenu>());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameController.getInstance().isPaused());
        Assert.Equal(gameTime, GameController.getInstance().getGameTime());
        Assert.False(loop.isPlaying);

        press("PauseBack");
        step(30);
        Assert.Null(UnityEngine.Object.FindObjectOfType<IngameMenu>());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameController.getInstance().isPaused());
        Assert.True(loop.isPlaying);

        press("Menu");
        step(40);
        press("PauseExit");
        stepUntil(() => Application.loadedLevelName == Scenes.MainMenu);
        step(3);
        // Going back to the main menu removes the level's GameController.
        Assert.Null(GameController.getInstance());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenuController>());
    }

    // Counts the UpdateManager's calls, as any updatable object of the level gets them.
    class Probe : UpdatableObject
    {
        /// <summary>
        /// Public so the test can read how many calls arrived.
        /// </summary>
        public int fixedTicks, frameTicks;
        public override void fixedUpdate() { fixedTicks++; }
        public override void frameUpdate() { frameTicks++; }
        /// <summary>
        /// Returning false keeps the probe registered for the whole test.
        /// </summary>
        public override bool shouldDestroy() { return false; }
    }

    [Fact]
    public void levelStartSpawnsThePlayerBuildsTheHudsAndTicksTheManagers()
    {
        load(Scenes.FirstLevel);
        Probe probe = new GameObject("probe").AddComponent<Probe>();
        step(30);

        PlayerController player = mainPlayer;
        Assert.Equal(GameObject.Find("start").transform.position, player.transform.position);
        Assert.True(player.isMainPlayer());
        Transform uiCamera = GameController.getInstance()._UICamera.transform;
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<PlayerHud>().Length);
        // Every player HUD and the main HUD sit under the UI camera.
        Assert.All(UnityEngine.Object.FindObjectsOfType<PlayerHud>(), hud => Assert.Same(uiCamera, hud.transform.root));
        Assert.Same(uiCamera, UnityEngine.Object.FindObjectOfType<MainHud>().transform.root);
        Assert.Contains(player, UpdateManager.getInstance().getAllObjects<PlayerController>());
        // Counted over 30 steps after the probe is created; the frame count may miss the first
        // frames after registering. Fixed updates follow their own timestep, so their count is
        // lower and checked within a range.
        Assert.InRange(probe.frameTicks, 28, 30);
        Assert.InRange(probe.fixedTicks, 20, 26);
        // The game camera follows the main player's transform.
        Assert.Same(player.transform, GameController.getInstance()._gameCameraFollow._transform);
    }
}
