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
    class Line { public int frame; public string verb, arg; }

    public static int Main(string[] args)
    {
        string scriptFile = null, scene = Scenes.MainMenu;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--script" && i + 1 < args.Length) scriptFile = args[++i];
            else scene = args[i];
        }
        TextReader reader = scriptFile != null ? File.OpenText(scriptFile) : Console.IsInputRedirected ? Console.In : null;
        List<Line> script = reader == null ? new List<Line>() : parse(reader);
        int lastFrame = script.Count > 0 ? script.Max(l => l.frame) + 60 : 600;

        Scenes.register();
        Application.LoadLevel(scene);
        var keysUp = new List<KeyCode>();
        for (int frame = 1; frame <= lastFrame && !Engine.QuitRequested; frame++)
        {
            foreach (KeyCode k in keysUp) Input.SetKey(k, false);
            keysUp.Clear();
            foreach (Line line in script.Where(l => l.frame == frame))
            {
                if (line.verb == "quit") { Engine.Log("[host] " + frame + " quit"); return 0; }
                run(frame, line, keysUp);
            }
            Engine.Step(1f / 60f);
        }
        if (Engine.QuitRequested) Engine.Log("[host] the game quit");
        return 0;
    }

    static List<Line> parse(TextReader reader)
    {
        var lines = new List<Line>();
        string text;
        while ((text = reader.ReadLine()) != null)
        {
            text = text.Trim();
            if (text.Length == 0 || text.StartsWith("#")) continue;
            string[] parts = text.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            int frame;
            if (parts.Length < 2 || !int.TryParse(parts[0], out frame)) { Console.Error.WriteLine("[host] bad line: " + text); continue; }
            lines.Add(new Line { frame = frame, verb = parts[1].ToLowerInvariant(), arg = parts.Length > 2 ? parts[2] : "" });
        }
        return lines;
    }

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
                player.SetAxis(a[0], float.Parse(a[1], CultureInfo.InvariantCulture));
                break;
            case "key":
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
            case "print": say = "[host] " + frame + " " + status(); break;
            default: say += ": unknown action"; break;
        }
        Engine.Log(say);
    }

    // The active, enabled item named so, or showing that text in a label of its own.
    static tk2dUIItem findItem(string text)
    {
        tk2dUIItem[] items = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Where(i => i.isActiveAndEnabled).ToArray();
        return items.FirstOrDefault(i => string.Equals(i.name, text, StringComparison.OrdinalIgnoreCase))
            ?? items.FirstOrDefault(i => i.GetComponentsInChildren<tk2dTextMesh>().Any(m => string.Equals(m.text.Trim(), text, StringComparison.OrdinalIgnoreCase)));
    }

    static string status()
    {
        string s = "scene " + Application.loadedLevelName + " timeScale " + Time.timeScale;
        if (!PlayerManager.hasInstance()) return s;
        PlayerController p = PlayerManager.getInstance().getMainPlayer();
        if (p == null) return s + " no player";
        Vector2 v = p.GetComponent<Rigidbody2D>().velocity;
        Weapon w = p.getUsedWeapon();
        return s + string.Format(CultureInfo.InvariantCulture, " player {0} pos ({1:0.00}, {2:0.00}) vel ({3:0.00}, {4:0.00}) life {5}/{6} weapon {7} bullets {8}",
            p.getPlayerCharacterType(), p.transform.position.x, p.transform.position.y, v.x, v.y, p.getLife(), p.getTotalLife(),
            w != null ? w.name : "-", BulletManager.getInstance().getBulletList().Count);
    }
}
