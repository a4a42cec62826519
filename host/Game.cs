// The start: runs the game like a phone would and passes a player's typed commands to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Holds state shared by every call: the output buffer and the quit flag. Start must run before
    /// Run, because Run drives scenes and prefabs that Start registers.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Printed for an unknown command, for "key" with anything but escape, and whenever a
        /// number fails to parse or a required argument is missing.
        /// </summary>
        const string Usage = "commands: tap [n] | click PATH | touch PATH | drag DX DY [frames [PATH]] | key escape | type PATH TEXT | wait SECONDS | show [PATH] | pause | resume | online on|off | quit";

        /// <summary>
        /// Collects command results and device reports alike. Each Run returns its contents and
        /// empties it, so reports that arrive between calls come out with the next command.
        /// </summary>
        static readonly StringBuilder output = new StringBuilder();

        /// True once the game asked the device to quit.
        public static bool Quitted { get; private set; }

        /// Registers the scenes and prefabs, loads scene 0 and lets the first frames run.
        public static void Start()
        {
            // Cleared so that calling Start again begins without the quit flag left over from the
            // last session.
            Quitted = false;
            // A phone may start with the network off.
            if (Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1") Device.Online = false;
            // Removing the handler first means a second Start does not attach it twice, which
            // would append every report twice.
            Device.Reported -= OnReported;
            Device.Reported += OnReported;
            // Both scene builders are registered before LoadScene(0) asks for one.
            Engine.RegisterScene(0, Scene0.Build);
            Engine.RegisterScene(1, Scene1.Build);
            // Prefabs are registered before scene 0 loads, so the scene's scripts can find them
            // when they start.
            Prefabs.Make();
            Engine.LoadScene(0);
            // Lets the first half second of game time pass before the first command.
            Engine.Run(0.5f);
        }

        /// <summary>
        /// Any report whose text starts with "quit", in any letter case, also ends the session.
        /// </summary>
        static void OnReported(string what)
        {
            output.AppendLine(what);
            if (what.StartsWith("quit", StringComparison.OrdinalIgnoreCase)) Quitted = true;
        }

        /// Runs one command line and returns what it printed (with what the device reported since the last call).
        public static string Run(string commandLine)
        {
            // Splitting with a null separator breaks on any whitespace and drops empty pieces. A
            // null or blank line gives no words.
            string[] w = (commandLine ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Everything after the first word, with the inner spacing kept. For example, "click
            // Canvas/Play Button" gives "Canvas/Play Button".
            string rest = w.Length > 1 ? commandLine.Trim().Substring(w[0].Length).Trim() : "";
            try
            {
                // An empty line does nothing but still returns whatever the device reported since
                // the last call.
                switch (w.Length == 0 ? "" : w[0])
                {
                    case "": break;
                    case "tap":
                        // A count that is not a number falls through to Usage. A negative count
                        // taps nothing, yet the time still passes and "tapped -2" is printed.
                        int n = w.Length > 1 ? int.Parse(w[1]) : 1;
                        for (int i = 0; i < n; i++)
                        {
                            // The tap lands at the horizontal middle and 60% of the screen height.
                            // On a 1080x1920 screen that is (540, 1152).
                            Engine.Tap(new Vector3(Screen.width / 2f, Screen.height * 0.6f, 0));
                            // Four frames follow each tap so that taps in a row do not land in the
                            // same frame.
                            for (int f = 0; f < 4; f++) Engine.Step();
                        }
                        // After the last tap, 1.5 seconds pass so animations and rewards can
                        // settle before the next command.
                        Engine.Run(1.5f);
                        output.AppendLine("tapped " + n);
                        break;
                    case "click":
                        // With no path, or no object at the path, b stays null and the reply is
                        // "no button at".
                        Button b = Find(rest) == null ? null : Find(rest).GetComponent<Button>();
                        // A tap on a button that also has a collider reaches the collider too (OnMouseDown/OnMouseUp).
                        if (b != null && b.GetComponent<Collider2D>() != null) Engine.MouseDown(b.gameObject);
                        // Engine.Click returning false means the button exists but refused the
                        // click, such as a button that is not interactable.
                        output.AppendLine(b == null ? "no button at " + rest : Engine.Click(b) ? "clicked " + rest : rest + " is not clickable now");
                        // One frame runs so the click's effects are visible to the next command.
                        Engine.Step();
                        break;
                    case "touch":
                        GameObject t = Find(rest);
                        output.AppendLine(t == null ? "nothing at " + rest : "touched " + rest);
                        if (t != null) { Engine.MouseDown(t); Engine.Step(); }
                        break;
                    case "drag":
                        // A PATH after the frames names the collider the finger presses (it gets OnMouseDown/OnMouseUp).
                        Engine.Drag(new Vector2(Num(w[1]), Num(w[2])), w.Length > 3 ? int.Parse(w[3]) : 10, w.Length > 4 ? Find(string.Join(" ", w, 4, w.Length - 4)) : null);
                        output.AppendLine("dragged");
                        break;
                    case "key":
                        // Only "escape" is understood. Any other key, or none, prints Usage.
                        if (rest != "escape") { output.AppendLine(Usage); break; }
                        Engine.KeyDown(KeyCode.Escape);
                        Engine.Step();
                        break;
                    case "type":
                        // The first word after "type" is the field path and the rest of the line
                        // is the text. For example, "type IdInputField hello world" sets "hello
                        // world". With no text, the field is cleared.
                        int cut = rest.IndexOf(' ');
                        GameObject field = Find(cut < 0 ? rest : rest.Substring(0, cut));
                        InputField input = field == null ? null : field.GetComponent<InputField>();
                        if (input == null) { output.AppendLine("no input field at " + rest); break; }
                        input.text = cut < 0 ? "" : rest.Substring(cut + 1);
                        output.AppendLine("typed");
                        break;
                    case "wait":
                        // Runs game time for the given seconds. With no argument it prints Usage.
                        Engine.Run(Num(w[1]));
                        break;
                    case "show":
                        Show(rest);
                        break;
                    // Each pause change is followed by one frame.
                    case "pause": Engine.Pause(true); Engine.Step(); break;
                    case "resume": Engine.Pause(false); Engine.Step(); break;
                    case "online":
                        // Only the exact word "on" turns the network on. A missing argument or any
                        // other word turns it off.
                        Device.Online = w.Length > 1 && w[1] == "on";
                        Engine.Step();
                        break;
                    case "quit":
                        // Quitting from the command line pauses the game and sets the flag
                        // directly, without a device report.
                        Engine.Pause(true);
                        Quitted = true;
                        break;
                    default: output.AppendLine(Usage); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                output.AppendLine(Usage);
            }
            // The buffer is read and then cleared, so each report is returned exactly once.
            string printed = output.ToString();
            output.Clear();
            return printed;
        }

        /// <summary>
        /// The invariant culture makes "." the decimal separator whatever the machine's locale is.
        /// </summary>
        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// An object by path: GameObject.Find, else any object whose path ends with it.
        static GameObject Find(string path)
        {
            if (path.Length == 0) return null;
            GameObject go = GameObject.Find(path);
            if (go != null) return go;
            // As a fallback, the path matches an object's full path, or its end at a slash
            // boundary. "Play" matches "Canvas/Menu/Play" but not "Canvas/Replay". The first match
            // in All order wins.
            foreach (Transform t in All())
                if (PathOf(t) == path || PathOf(t).EndsWith("/" + path)) return t.gameObject;
            return null;
        }

        /// Active texts and buttons under a path; with no path, every button that can be clicked now.
        static void Show(string path)
        {
            GameObject root = path.Length == 0 ? null : Find(path);
            // A path that matches nothing is reported once and nothing is listed.
            if (path.Length > 0 && root == null) { output.AppendLine("nothing at " + path); return; }
            foreach (Transform t in All())
            {
                // Objects that are inactive themselves or under an inactive parent are never
                // listed.
                if (!t.gameObject.activeInHierarchy) continue;
                // Keeps the root and everything whose path continues below the root's path.
                if (root != null && t != root.transform && !PathOf(t).StartsWith(PathOf(root.transform) + "/")) continue;
                Button b = t.GetComponent<Button>();
                Text x = t.GetComponent<Text>();
                // With no path, only enabled, interactable buttons are listed, and texts are
                // skipped. This gives the set that "click" can use now.
                if (root == null)
                {
                    if (b != null && b.enabled && b.interactable) output.AppendLine("[" + PathOf(t) + "]");
                    continue;
                }
                // Under a path, only enabled texts with content are printed, and every button is
                // listed, with "(not now)" marking one that is not interactable.
                if (x != null && x.enabled && !string.IsNullOrEmpty(x.text)) output.AppendLine(PathOf(t) + ": " + x.text);
                if (b != null) output.AppendLine("[" + PathOf(t) + "]" + (b.interactable ? "" : " (not now)"));
            }
        }

        static string PathOf(Transform t)
        {
            // Builds the slash-joined path from the scene root down, such as "Canvas/Menu/Play".
            // This is the form that Find and Show compare against.
            return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
        }

        /// Every scene object, depth first from the roots in order.
        static List<Transform> All()
        {
            // Only root transforms start a walk, so each object is added once, through its own
            // root.
            var list = new List<Transform>();
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
                if (((Transform)o).parent == null) Add((Transform)o, list);
            return list;
        }

        static void Add(Transform t, List<Transform> list)
        {
            // The parent is added before its children, in child-index order, which makes the list
            // depth-first preorder.
            list.Add(t);
            for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), list);
        }
    }
}
