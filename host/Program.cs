// The start: does Unity's part for this game. It registers a builder for each level (the objects the level holds,
// from the files host/levels/<level>/*.json, in the order of their names), loads Rfo_chi_begin and runs frames,
// reading commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public class GameHost
{
    public const string FirstLevel = "Rfo_chi_begin";
    public string LevelsFolder { get; }

    public GameHost(string[] args)
    {
        string data = null, server = null;
        bool offline = false;
        // Flags may come in any order. A --server or --data given last with no value after it is
        // ignored, and an unknown word is skipped.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--offline") offline = true;
            else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
        }
        // Each folder is searched upward from the working directory, then from the program's own
        // folder; the nearest match wins.
        LevelsFolder = FindFolder("host/levels");
        Engine.Reset(data, FindFolder("Assets/Resources"));
        Engine.OnOpenURL = url => Console.Error.WriteLine("open url: " + url);
        // the mode asked, each run (the static outlives an earlier --offline run in the same process)
        if (offline || Engine.FindType("GameConfig") != null) SetStatic("GameConfig", "OnlineMode", !offline);
        if (server != null) PointAtServer(server.EndsWith("/") ? server : server + "/");
        foreach (string dir in Directory.GetDirectories(LevelsFolder))
        {
            // The ordinal sort keeps the spawn order by file name the same under every culture:
            // "10.json" comes before "2.json".
            string[] files = Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            // The file list is fixed here. Each load of the level reads the files' text again, so
            // edits show up but new files do not.
            Engine.RegisterLevel(Path.GetFileName(dir), () => { foreach (string f in files) Prefabs.Spawn(File.ReadAllText(f)); });
        }
        Engine.LoadLevelNow(FirstLevel);
    }

    static string FindFolder(string relative)
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, relative);
                if (Directory.Exists(p)) return p;
            }
        throw new DirectoryNotFoundException(relative);
    }

    // --server: this machine's server takes the place of the addresses written in GameConfig.
    static void PointAtServer(string url)
    {
        Type config = Engine.FindType("GameConfig");
        if (config == null) { Console.Error.WriteLine("GameConfig is not in the build yet: --server ignored"); return; }
        // GameServerID picks the slot in both address arrays. The arrays are changed in place, so
        // every reader of GameConfig sees the new addresses.
        int id = Convert.ToInt32(config.GetField("GameServerID").GetValue(null));
        ((string[])config.GetField("LoginLink").GetValue(null))[id] = url + "account/";
        ((string[])config.GetField("GameConnectionLink").GetValue(null))[id] = url + "gamelogic/";
    }

    static void SetStatic(string typeName, string field, object value)
    {
        Type t = Engine.FindType(typeName);
        if (t == null) { Console.Error.WriteLine(typeName + " is not in the build yet"); return; }
        t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    // One command of the host's language; returns what it answers.
    public string Execute(string line)
    {
        // There are at most two parts: the command word and the rest, unsplit. So "type hello
        // world" keeps "hello world" as the text.
        string[] w = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        string rest = w.Length > 1 ? w[1] : "";
        switch (w[0])
        {
            case "frames": Engine.Run(int.Parse(rest)); return "ok";
            case "click":
            {
                // Invariant culture makes "1.5" parse on every machine. Fewer than two numbers
                // throws IndexOutOfRangeException, which Main answers as a bad argument.
                float[] p = rest.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Input.QueueClick(p[0], p[1]);
                Settle();
                return "ok";
            }
            case "drag":
            {
                // drag x1 y1 x2 y2: the pointer goes down at the first point, moves to the second and is let go there
                float[] p = rest.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Input.Queue(new Input.Action { kind = Input.ActionKind.PointerDown, point = new Vector2(p[0], p[1]) });
                Input.Queue(new Input.Action { kind = Input.ActionKind.PointerMove, point = new Vector2(p[2], p[3]) });
                Input.Queue(new Input.Action { kind = Input.ActionKind.PointerUp, point = new Vector2(p[2], p[3]) });
                Settle();
                return "ok";
            }
            case "press": return Press(rest.Split(' '));
            case "type": Input.QueueText(rest); Settle(); return "ok";
            // Key names match case-insensitively; an unknown name throws ArgumentException.
            case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Settle(); return "ok";
            case "wait": Wait(); return "ok";
            case "screen": return Screen();
            case "level": return Application.loadedLevelName;
            case "attach": return Attach(rest);
            case "quit": return "bye";
            default: return "unknown command: " + w[0];
        }
    }

    // Runs frames until the queued input is taken and a few frames more, so the screen shows the answer to it.
    void Settle()
    {
        while (Input.QueuedActions > 0) Engine.Step();
        Engine.Run(3);
    }

    // Runs frames until no request is pending and the game waits for nothing (at most 30 s of game time).
    public void Wait()
    {
        Settle();
        // When the step cap is reached the loop ends even if the game is still busy, and Wait
        // still answers ok.
        for (int i = 0; i < 900 && (Engine.PendingRequests > 0 || Engine.IsLoadingLevel || Busy()); i++) Engine.Step();
        Engine.Run(3);
    }

    // The game's own notion of waiting: a server command running, or the wait-server popup up.
    static bool Busy()
    {
        Type t = Engine.FindType("GameConnectionEvent");
        object inst = t?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                      ?? t?.GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        MethodInfo m = t?.GetMethod("isExcutingCmd");
        // A missing type, instance or method counts as not busy, so Wait then depends only on
        // requests and level loading.
        return inst != null && m != null && (bool)m.Invoke(inst, null);
    }

    public string Screen()
    {
        var sb = new StringBuilder();
        sb.Append("level ").Append(Application.loadedLevelName).Append('\n');
        foreach (string l in GUI.ScreenLines()) sb.Append(l).Append('\n');
        return sb.ToString().TrimEnd('\n');
    }

    // press <group> <component>: a click on the centre of that GUIMain component (row 0 of a list group).
    string Press(string[] names)
    {
        if (names.Length < 2) return "usage: press <group> <component>";
        Type mainType = Engine.FindType("GUIMain");
        object main = mainType?.GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                      ?? mainType?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        if (main == null) return "no GUIMain in this level";
        object group = mainType.GetMethod("getGUIComponentGroup").Invoke(main, new object[] { names[0] });
        if (group == null) return "no group " + names[0];
        object comp = mainType.GetMethod("getGUIComponent").Invoke(main, new[] { group, names[1] });
        if (comp == null) return "no component " + names[1] + " in " + names[0];
        // The component's rect is relative to its group. A group at (100, 50) and a component at
        // (10, 20, 40, 30) give a click at (130, 85).
        var g = (Rect)group.GetType().GetField("_groupRect").GetValue(group);
        var r = (Rect)comp.GetType().GetField("_rect").GetValue(comp);
        Input.QueueClick(g.x + r.x + r.width / 2, g.y + r.y + r.height / 2);
        Settle();
        return "ok";
    }

    // attach <Component>: adds a project component to a new object in the current level, as dropping a script on an object does.
    string Attach(string typeName)
    {
        Type t = Engine.FindType(typeName);
        if (t == null || !typeof(Component).IsAssignableFrom(t)) return "no component " + typeName;
        // a component that works with objects of its own (Assets/Resources/attach/<Component>.prefab) comes with them
        GameObject withObjects = Resources.Load("attach/" + typeName, typeof(GameObject)) as GameObject;
        // The clone is renamed to the component name, since Instantiate would otherwise append
        // "(Clone)".
        if (withObjects != null) UnityEngine.Object.Instantiate(withObjects).name = typeName;
        else new GameObject(typeName).AddComponent(t);
        Engine.Run(3);
        return "ok";
    }

    public static int Main(string[] args)
    {
        var host = new GameHost(args);
        Engine.Run(3);
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string answer;
            try { answer = host.Execute(line); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                answer = "bad argument: " + e.Message;
            }
            Console.Out.WriteLine(answer);
            // Flushing after each answer lets a process reading through a pipe see it at once.
            Console.Out.Flush();
            // This is checked after the answer is written, so "bye" reaches the reader before the
            // loop ends.
            if (line.Trim() == "quit" || Engine.QuitRequested) break;
        }
        return 0;
    }
}
