/*
 * Runs a local helper HTTP program once for this test class, points the game at it through the
 * GAME_SERVICES_URL environment variable, and holds tests for the game's chat cheat, newsletter
 * form, session log with analytics events, and network lobby. ServicesFixture finds the project
 * root, picks a free loopback port, launches the program with dotnet run, and gathers every line
 * it prints until one starts with "listening". Tests then use Send to query or post to the
 * program, and Count to check how often its printed lines mention a request. Dispose clears the
 * variable and closes the program's input so that it exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// Starts the services stand-in (stubs/services) on loopback once for these tests and points the game at it.
public sealed class ServicesFixture : IDisposable
{
    /// <summary>
    /// The child program, kept so Dispose can close its input and then wait for it or kill it.
    /// </summary>
    readonly Process mProcess;
    public readonly string Url;
    /// <summary>
    /// Every stdout and stderr line of the program, appended by the read callbacks on other
    /// threads; the callbacks and Count lock it while touching it.
    /// </summary>
    public readonly List<string> Lines = new List<string>();

    public ServicesFixture()
    {
        // Walks up from the test binary folder until a directory holds Assembly-CSharp.csproj;
        // TrimEnd('/') makes GetDirectoryName return the parent rather than the same folder when
        // the path ends in a slash.
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Assembly-CSharp.csproj"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        // Binding to port 0 lets the operating system choose a free loopback port; the listener is
        // stopped at once so the program can bind the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        Url = "http://127.0.0.1:" + port;
        // Set by the read callback below as soon as the program prints a line starting with
        // "listening".
        var ready = new ManualResetEventSlim();
        // --stdin: the program stops when its input closes, also when this process dies.
        mProcess = new Process { StartInfo = new ProcessStartInfo("dotnet", "run --project \"" + Path.Combine(root, "stubs", "services") +
            "\" -- --http-port " + port + " --irc-port 6667 --stdin") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
        // A null Data marks the end of a stream and is skipped; both stdout and stderr share this
        // handler, so a "listening" line on either one counts.
        DataReceivedEventHandler read = (s, e) => { if (e.Data == null) return; lock (Lines) Lines.Add(e.Data); if (e.Data.StartsWith("listening")) ready.Set(); };
        mProcess.OutputDataReceived += read; mProcess.ErrorDataReceived += read;
        mProcess.Start();
        // Asynchronous line reading has to begin after Start, because it needs the redirected
        // streams of a running process.
        mProcess.BeginOutputReadLine(); mProcess.BeginErrorReadLine();
        // Waits in 200 ms slices for up to three minutes, which leaves time for dotnet run to
        // build first; if the program exits or the time runs out, Dispose ends it and the
        // exception carries all the output captured so far.
        for (DateTime until = DateTime.Now.AddMinutes(3); !ready.Wait(200); )
            if (mProcess.HasExited || DateTime.Now > until) { Dispose(); throw new Exception("services did not start:\n" + string.Join("\n", Lines)); }
        // The game reads its services base address from this variable, so it is set only once the
        // program is listening.
        Environment.SetEnvironmentVariable("GAME_SERVICES_URL", Url);
    }

    /// <summary>
    /// GET when form is null, otherwise POST with form as a url-encoded body; returns the response
    /// body. A null Proxy keeps loopback requests from going through a system proxy, and WebClient
    /// throws a WebException on an error status.
    /// </summary>
    public string Send(string path, string form = null)
    {
        using (var c = new WebClient { Proxy = null })
        {
            if (form == null) return c.DownloadString(Url + path);
            c.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return c.UploadString(Url + path, form);
        }
    }

    /// <summary>
    /// Counts captured lines containing part; for example, Count("twitch token issued abc") is 1
    /// after the program printed that line once.
    /// </summary>
    public int Count(string part) { lock (Lines) return Lines.Count(l => l.Contains(part)); }

    /// <summary>
    /// Clearing the variable first stops later code from reaching a program that is about to exit.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_SERVICES_URL", null);
        // Closing standard input makes the program stop (see --stdin); it gets 10 seconds before
        // being killed, and an InvalidOperationException from a process that can no longer be
        // reached is swallowed so that disposal finishes.
        try { mProcess.StandardInput.Close(); if (!mProcess.WaitForExit(10000)) mProcess.Kill(); } catch (InvalidOperationException) { }
    }
}

/// <summary>
/// xUnit builds one ServicesFixture for all tests of this class and passes it to the constructor.
/// </summary>
public class ServicesTests : GameTest, IClassFixture<ServicesFixture>
{
    readonly ServicesFixture mServices;

    public ServicesTests(ServicesFixture services) { mServices = services; }

    /// <summary>
    /// Joins the log lines that mention "exception" or "[error]"; an empty string means none were
    /// logged.
    /// </summary>
    string errors() { return string.Join("\n", mLog.Where(l => l.Contains("exception") || l.Contains("[error]"))); }


    /// <summary>
    /// Steps at most frames frames, sleeping 10 ms after each so replies over the network can
    /// arrive; with the default 300 that is at least 3 seconds of waiting. It then asserts done,
    /// with the whole log as the failure message.
    /// </summary>
    void stepUntil(Func<bool> done, int frames = 300)
    {
        for (int i = 0; i < frames && !done(); i++) { step(); Thread.Sleep(10); }
        Assert.True(done(), string.Join("\n", mLog));
    }

    [Fact]
    public void twitchCheatGetsTokenThroughListenerJoinsChatAndChatMovesPlayer()
    {
        Scenes.buildLevel("start");
        step(3);
        PlayerController p = PlayerManager.getInstance().getMainPlayer();
        p.transform.position = Vector3.zero; // landed on the ground (no gravity here)
        // Typing the word "twitch" in game is the cheat that starts the chat connection.
        Input.TypeText("twitch");
        step(40);
        stepUntil(() => mLog.Contains("chat connected"));
        // Once connected, the player is driven by the chat's input manager instead of its own.
        Assert.IsType<TwitchInputManager>(p.getPlayerInputManager());

        // The chat is joined once the server relays a line to it.
        for (int i = 0; i < 100 && mServices.Send("/chat", "nick=viewer&text=r") != "delivered 1\n"; i++) Thread.Sleep(50);
        string token = SaveManager.getInstance().getString("twitch_access_token", "");
        // The token the game saved must match exactly one "twitch token issued" line, so it came
        // once through the program's issuing flow.
        Assert.True(token.Length > 0 && mServices.Count("twitch token issued " + token) == 1, string.Join("\n", mServices.Lines));
        Rigidbody2D body = p.GetComponent<Rigidbody2D>();
        Collider2D ground = GameObject.Find("Ground").GetComponent<Collider2D>();
        // Each frame feeds a ground contact so the player counts as grounded, until the chat
        // command "r" gives it a positive x velocity.
        stepUntil(() => { p.SendMessage("OnCollisionStay2D", new Collision2D(ground, new ContactPoint2D(p.transform.position, Vector2.up))); return body.velocity.x > 0; });
        Assert.True(mLog.Contains("r"), string.Join("\n", mLog));
        // The chat's run command moves the player at exactly its minimum run speed.
        Assert.Equal(p.MinRunSpeed, body.velocity.x);
        Assert.True(errors() == "", errors());
    }

    [Fact]
    public void newsletterSubscribesThenAnswersAlreadySubscribedAndRefusesAnInvalidAddress()
    {
        // A UI camera with both camera components is built first, for the text input and dialogs
        // that follow.
        GameObject ui = new GameObject("UICamera");
        ui.AddComponent<Camera>(); ui.AddComponent<tk2dCamera>();
        GameObject panel = new GameObject("Newsletter");
        // The panel stays inactive while it is wired, so its components wake with every field
        // already set.
        panel.SetActive(false);
        GameObject field = new GameObject("EmailInput");
        field.transform.parent = panel.transform;
        field.AddComponent<tk2dUIItem>();
        tk2dUITextInput input = field.AddComponent<tk2dUITextInput>();
        GameObject button = new GameObject("Subscribe");
        button.transform.parent = panel.transform;
        tk2dUIItem subscribe = button.AddComponent<tk2dUIItem>();
        SelectableMenuItem item = button.AddComponent<SelectableMenuItem>();
        SelectionController selection = panel.AddComponent<SelectionController>();
        selection._items = new[] { item }; selection._startMenuItem = item;
        MailChimpManager mailchimp = panel.AddComponent<MailChimpManager>();
        mailchimp._textInput = input; mailchimp._selectionController = selection;
        // A fresh list id per run makes the first address new to the program; the "us7" after the
        // dash in the key appears in the request host counted at the end.
        mailchimp._APIKey = "0123456789abcdef0123456789abcdef-us7"; mailchimp._listId = "list" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // Clicking Subscribe sends the message "subscribe" to the panel, where the newsletter
        // component receives it.
        subscribe.sendMessageTarget = panel; subscribe.SendMessageOnClickMethodName = "subscribe";
        panel.SetActive(true);
        step(2);

        // Focuses the field, erases up to 40 earlier characters with backspaces, types the address
        // and Enter, then clicks Subscribe. It returns the dialog's "title: text", and destroys
        // the dialog so the next call finds its own.
        Func<string, string> submit = email =>
        {
            field.GetComponent<tk2dUIItem>().SimulateClick();
            Input.TypeText(new string('\b', 40) + email + "\n");
            step();
            subscribe.SimulateClick();
            step(2);
            GenericDialog dialog = UnityEngine.Object.FindObjectOfType<GenericDialog>();
            string shown = dialog._title.text + ": " + dialog._text.text;
            UnityEngine.Object.Destroy(dialog.gameObject);
            step();
            return shown;
        };
        Assert.Equal("Success: Thanks! You are now subscribed.", submit("kate.player@example.com"));
        Assert.Equal("Warning: This email address is already subscribed.", submit("kate.player@example.com"));
        // This malformed address is refused inside the game: the count below expects only two
        // requests, so the third submit never reaches the program.
        Assert.Equal("Warning: Please enter a valid email address.", submit("kate.player@@example"));
        // Gives the program time to print its request lines before they are counted.
        Thread.Sleep(200);
        Assert.Equal(2, mServices.Count("us7.api.mailchimp.com/3.0/lists/" + mailchimp._listId + "/members/"));
        Assert.True(errors() == "", errors());
    }

    [Fact]
    public void sessionLogWritesGglogAndAnalyticsEventsReachCollectOnceTrackingIdIsSet()
    {
        string cwd = Directory.GetCurrentDirectory();
        // Runs in the save folder so a log written by relative path lands where it is read below;
        // the finally restores the old directory.
        Directory.SetCurrentDirectory(mSaveFolder);
        try
        {
            LogManager.getInstance().onNewGame();
            LogManager.getInstance().onGameLeft();
            step();
            Thread.Sleep(200);
            // Before a tracking id is set, a whole session sends nothing to analytics.
            Assert.Equal(0, mServices.Count("google-analytics.com"));
            string tid = Scenes.buildMainMenu().GoogleAnalyticsId; // its Start sets the tracking id
            step();
            LogManager.getInstance().onNewGame();
            LogManager.getInstance().onPlayerDied();
            LogManager.getInstance().onGameLeft();
            step();

            string log = File.ReadAllText(Path.Combine(mSaveFolder, "gglog.txt"));
            // One "New game" line for each of the two onNewGame calls.
            Assert.Equal(2, log.Split('\n').Count(l => l.EndsWith("New game")));
            Assert.Contains("Version: " + LogManager.AppVersion, log);
            Assert.Contains("Player Died", log);
            Assert.Contains("Game Left", log);

            // The program lists its recorded events one per line; only those carrying this
            // tracking id are kept, 9 in all, with the "System Started" event first.
            List<string> hits = mServices.Send("/events").Split('\n').Where(l => l.Contains("\"tid\":\"" + tid + "\"")).ToList();
            Assert.Equal(9, hits.Count);
            Assert.Contains("\"t\":\"event\"", hits[0]);
            Assert.Contains("\"ec\":\"System\",\"ea\":\"Started\"", hits[0]);
            Assert.Contains(hits, h => h.Contains("\"ec\":\"GameFlow\",\"ea\":\"Death\""));
            Assert.Contains(hits, h => h.Contains("\"el\":\"Money\",\"ev\":\"0\""));
            Assert.True(errors() == "", errors());
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void lobbyStartsServerListsHostAndAJoinSpawnsAPlayer()
    {
        GameObject prefab = new GameObject("NetworkPlayer");
        NetworkManager lobby = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        lobby._playerPrefab = prefab;
        step();

        // GUI.Click presses the on-screen button with that label; starting a server spawns exactly
        // one player from the prefab.
        GUI.Click("Start Server");
        step();
        Assert.True(Network.isServer);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "NetworkPlayer(Clone)");

        // The host stays listed when this peer leaves it, so the same process then joins it as a client.
        Network.Disconnect();
        GUI.Click("Refresh Hosts");
        step();
        // "Da Room!" is the listed host's name; joining it spawns a second player clone beside the
        // server's.
        GUI.Click("Da Room!");
        step();
        Assert.True(Network.isClient);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "NetworkPlayer(Clone)"));
        Assert.True(errors() == "", errors());
    }
}
