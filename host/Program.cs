// The start: plays Unity's part. Registers the scenes, loads the first one, steps frames at 1/60 s
// and feeds the input devices from a script (a file or stdin), one action a line:
//   <frame> press|release <Action>   <frame> axis <Action> <value>   <frame> key <KeyCode>
//   <frame> type <text>   <frame> click <label text or object name>   <frame> print   <frame> quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// One parsed script line: the frame it runs on, the verb lowercased, and the rest of the line
    /// as arg with its case and inner spaces kept.
    /// </summary>
    class Line { public int frame; public string verb, arg; }

    public static int Main(string[] args)
    {
        // Any argument that is not "--script FILE" becomes the start scene, so the last bare
        // argument wins. A trailing "--script" with no file after it is taken as the scene name.
        string scriptFile = null, scene = Scenes.MainMenu;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--script" && i + 1 < args.Length) scriptFile = args[++i];
            else scene = args[i];
        }
        // A script file takes precedence over stdin. Piped stdin is read as the script. An
        // interactive console gives an empty script.
        TextReader reader = scriptFile != null ? File.OpenText(scriptFile) : Console.IsInputRedirected ? Console.In : null;
        List<Line> script = reader == null ? new List<Line>() : parse(reader);
        // The run lasts one second (60 frames) past the last scripted frame, or ten seconds
        // without a script. For example, a last line at frame 300 runs to frame 360.
        int lastFrame = script.Count > 0 ? script.Max(l => l.frame) + 60 : 600;

        Scenes.register();
        Application.LoadLevel(scene);
        // A "key" action holds its key for exactly one frame. It is released at the start of the
        // next frame, before that frame's lines run.
        var keysUp = new List<KeyCode>();
        for (int frame = 1; frame <= lastFrame && !Engine.QuitRequested; frame++)
        {
            foreach (KeyCode k in keysUp) Input.SetKey(k, false);
            keysUp.Clear();
            // Lines sharing a frame run in script order. Lines for frame 0 or below never run,
            // since frames start at 1.
            foreach (Line line in script.Where(l => l.frame == frame))
            {
                // "quit" ends the process at once, so the later lines of that frame and that
                // frame's step never happen.
                if (line.verb == "quit") { Engine.Log("[host] " + frame + " quit"); Environment.Exit(0); }
                run(frame, line, keysUp);
            }
            // Bodies move by scaled time while the engine steps by a fixed 1/60 s. At timeScale 0,
            // moveBodies returns at once and nothing falls.
            moveBodies(Time.timeScale / 60f);
            Engine.Step(1f / 60f);
        }
        if (Engine.QuitRequested) Engine.Log("[host] the game quit");
        // The process ends as Unity's does, with the game's own threads (Twitch chat) in it.
        Environment.Exit(0);
        return 0;
    }

    // Unity's physics, as little as the run needs: bodies fall and move by their velocity and
    // forces; a body coming down on a Ground-layer collider stops on it and gets
    // OnCollisionStay2D; a body's collider entering or leaving a trigger sends OnTriggerEnter2D /
    // OnTriggerExit2D to both sides.
    static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> sInside = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

    static void moveBodies(float dt)
    {
        if (dt <= 0f) return;
        int groundLayer = LayerMask.NameToLayer("Ground");
        Collider2D[] colliders = UnityEngine.Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();
        Collider2D[] ground = colliders.Where(c => !c.isTrigger && c.gameObject.layer == groundLayer).ToArray();
        Collider2D[] triggers = colliders.Where(c => c.isTrigger).ToArray();
        var inside = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
        foreach (Rigidbody2D body in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
        {
            if (body.isKinematic) continue;
            // Semi-implicit Euler: gravity times gravityScale plus the accumulated force over mass
            // updates the velocity first, then the position moves by the new velocity. With
            // gravity -9.81 and scale 1, v.y drops about 0.16 per frame.
            Vector2 v = body.velocity + (Physics2D.gravity * body.gravityScale + body.totalForce / body.mass) * dt;
            // Drag is a linear damping factor clamped to 0..1, so drag 6 multiplies velocity by
            // 0.9 per frame and drag of 60 or more stops the body.
            v *= Mathf.Clamp01(1f - body.drag * dt);
            // Forces count for one step only and must be added again every frame.
            body.totalForce = Vector2.zero;
            body.position += v * dt;
            body.velocity = v;
            // Only the first enabled solid collider is used. A body without one still moves but
            // never lands or touches a trigger.
            Collider2D own = body.GetComponents<Collider2D>().FirstOrDefault(c => c.enabled && !c.isTrigger);
            if (own == null) continue;
            foreach (Collider2D g in ground)
            {
                // A body lands only while not rising, touching the ground, and with its bottom no
                // deeper than 0.25 below the ground's top. For a top at 0, a bottom at -0.1 is
                // lifted by 0.1, while one at -0.3 is left alone.
                if (v.y > 0f || !own.IsTouching(g) || own.bounds.min.y < g.bounds.max.y - 0.25f) continue;
                body.position += new Vector2(0f, g.bounds.max.y - own.bounds.min.y);
                v.y = 0f;
                body.velocity = v;
                // This is sent every frame the body rests, with the contact at the body's position
                // and an upward normal.
                body.gameObject.SendMessage("OnCollisionStay2D", new Collision2D(g, new ContactPoint2D(body.position, Vector2.up)), SendMessageOptions.DontRequireReceiver);
            }
            foreach (Collider2D t in triggers)
                if (t && t.GetComponentInParent<Rigidbody2D>() != body && own.IsTouching(t)) inside.Add(new KeyValuePair<Collider2D, Collider2D>(own, t));
        }
        // Comparing this step's pairs with the last step's gives the enters and exits. Because
        // moveBodies returns early at dt 0, no trigger events fire while paused.
        foreach (var pair in inside.Where(p => !sInside.Contains(p)).ToArray()) touch("OnTriggerEnter2D", pair);
        foreach (var pair in sInside.Where(p => !inside.Contains(p)).ToArray()) touch("OnTriggerExit2D", pair);
        sInside.Clear();
        sInside.UnionWith(inside);
    }

    /// <summary>
    /// The trigger side receives the body's collider and the body side receives the trigger. A
    /// destroyed side is skipped through Unity's object-to-bool test.
    /// </summary>
    static void touch(string message, KeyValuePair<Collider2D, Collider2D> pair)
    {
        if (pair.Value) pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
        if (pair.Key) pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Blank lines and lines starting with "#" are skipped. Lines without a verb or with a
    /// non-integer frame go to stderr and are dropped.
    /// </summary>
    static List<Line> parse(TextReader reader)
    {
        var lines = new List<Line>();
        string text;
        while ((text = reader.ReadLine()) != null)
        {
            text = text.Trim();
            if (text.Length == 0 || text.StartsWith("#")) continue;
            // Splitting into at most three parts keeps the argument whole, so "10 type hello
            // world" gives arg "hello world".
            string[] parts = text.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            int frame;
            if (parts.Length < 2 || !int.TryParse(parts[0], out frame)) { Console.Error.WriteLine("[host] bad line: " + text); continue; }
            lines.Add(new Line { frame = frame, verb = parts[1].ToLowerInvariant(), arg = parts.Length > 2 ? parts[2] : "" });
        }
        return lines;
    }

    /// <summary>
    /// Every action goes to Rewired player 0, and the line is logged after it runs. "click" is the
    /// exception: it logs first, so its log line comes before anything the click itself logs.
    /// </summary>
    static void run(int frame, Line line, List<KeyCode> keysUp)
    {
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        string say = "[host] " + frame + " " + line.verb + " " + line.arg;
        switch (line.verb)
        {
            case "press": player.SetButton(line.arg, true); break;
            case "release": player.SetButton(line.arg, false); break;
            case "axis":
                string[] a = line.arg.Split(' ');
                // The axis arg is the action name and the value separated by one space. The
                // invariant culture makes "0.5" parse the same on every locale.
                player.SetAxis(a[0], float.Parse(a[1], CultureInfo.InvariantCulture));
                break;
            case "key":
                // Key names match KeyCode members without regard to case.
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), line.arg, true);
                Input.SetKey(key, true);
                keysUp.Add(key);
                break;
            case "type": Input.TypeText(line.arg); break;
            case "click":
                tk2dUIItem item = findItem(line.arg);
                if (item == null) say += ": no active item";
                Engine.Log(say);
                if (item != null) item.SimulateClick();
                return;
            // "print" replaces the echo of the line with the status text.
            case "print": say = "[host] " + frame + " " + status(); break;
            default: say += ": unknown action"; break;
        }
        Engine.Log(say);
    }

    // The active, enabled item named so, or showing that text in a label of its own.
    static tk2dUIItem findItem(string text)
    {
        // An item whose object name matches wins over one whose label text matches. Both
        // comparisons ignore case, and labels are trimmed first.
        tk2dUIItem[] items = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Where(i => i.isActiveAndEnabled).ToArray();
        return items.FirstOrDefault(i => string.Equals(i.name, text, StringComparison.OrdinalIgnoreCase))
            ?? items.FirstOrDefault(i => i.GetComponentsInChildren<tk2dTextMesh>().Any(m => string.Equals(m.text.Trim(), text, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// The player part appears only when a PlayerManager exists and has a main player.
    /// </summary>
    static string status()
    {
        string s = "level " + LevelManager.getInstance().getCurrentLevelName() + " timeScale " + Time.timeScale;
        PlayerController p = PlayerManager.hasInstance() ? PlayerManager.getInstance().getMainPlayer() : null;
        if (p != null)
        {
            Vector2 v = p.GetComponent<Rigidbody2D>().velocity;
            string weapons = string.Join("/", Enumerable.Range(0, 2).Select(i => p.getWeapon(i) == null ? "-" : p.getWeapon(i).name + (i == p.getUsedWeaponSlot() ? "*" : "")));
            s += string.Format(CultureInfo.InvariantCulture, " player {0} pos ({1:0.00}, {2:0.00}) vel ({3:0.00}, {4:0.00}) life {5}/{6} weapons {7} bullets {8}",
                p.getPlayerCharacterType(), p.transform.position.x, p.transform.position.y, v.x, v.y, p.getLife(), p.getTotalLife(),
                weapons, BulletManager.getInstance().getBulletList().Count);
        }
        // Each active item is shown by its first non-empty child label, or by its object name when
        // it has none.
        string[] items = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Where(i => i.isActiveAndEnabled)
            .Select(i => i.GetComponentsInChildren<tk2dTextMesh>().Select(m => m.text).FirstOrDefault(t => t.Length > 0) ?? i.name).ToArray();
        return items.Length > 0 ? s + " items [" + string.Join(", ", items) + "]" : s;
    }
}
