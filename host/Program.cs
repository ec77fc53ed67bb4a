// The start: does Unity's part for the game's scripts. It builds the scene and its prefabs (Scene.cs, Prefabs.cs),
// runs the frame loop and feeds it the lines read from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

public static class GameHost
{
    /// <summary>
    /// TextChanged is static, so it is hooked once per process. Later boots do not print each text
    /// change twice.
    /// </summary>
    static bool _texts_hooked;

    /// <summary>Starts a game: P1 (GaleLogicOne) or P2 (GaleLogic). Returns the hero.</summary>
    public static GameObject Boot(bool p1)
    {
        // Invariant culture is set for this thread and for new ones, so "0.###" always prints a
        // '.' as the decimal point.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (!_texts_hooked)
        {
            TMP_Text.TextChanged += t => Console.WriteLine("[text] " + t.name + ": " + t.text);
            _texts_hooked = true;
        }
        // Engine state is reset before the scene is built, so a second Boot in one process starts
        // empty.
        Engine.Reset();
        GameObject hero = Scene.Build(p1);
        DebugTexter.Clear();    // a boot is a new run: no debug text left from the last one in this process
        // One frame runs before returning, so the first input line meets a scene that has already
        // been stepped.
        Engine.Frame();
        return hero;
    }

    /// <summary>Runs one line of the host's input language and returns what it prints.</summary>
    public static string Run(string line)
    {
        // Only spaces separate words, and empty entries are dropped. rest is everything after the
        // first word with its inner spacing kept, e.g. "show  Gale" gives "Gale".
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "hold":
                List<KeyCode> keys = new List<KeyCode>();
                for (int i = 1; i < words.Length; i++)
                {
                    // The parse is case-insensitive and also takes numeric values. One unknown key
                    // rejects the whole line before Engine.Hold runs. "hold" alone passes an empty
                    // list.
                    if (!Enum.TryParse(words[i], true, out KeyCode key)) return "unknown key " + words[i];
                    keys.Add(key);
                }
                Engine.Hold(keys);
                return "holding " + string.Join(" ", keys);
            case "frames":
                int n = 1;
                // The default is one frame. A zero or negative count runs none.
                if (words.Length > 1 && !int.TryParse(words[1], out n)) return "bad frame count " + words[1];
                for (int i = 0; i < n; i++) Engine.Frame();
                return "";
            case "console":
                // A throwing command becomes one output line, so the read loop keeps going.
                try { return ConsoleCommandsRepository.Instance.ExecuteCommand(rest); }
                catch (Exception e) { return "console error: " + e.Message; }
            case "show":
                GameObject go = Engine.FindAny(rest);
                if (go == null) return rest + ": not found";
                Vector3 p = go.transform.position;
                return rest + ": active=" + go.activeInHierarchy + " position=(" + p.x.ToString("0.###") + ", " + p.y.ToString("0.###") + ", " + p.z.ToString("0.###") + ")";
            default:
                return "unknown command " + words[0] + " (hold, frames, console, show)";
        }
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // Only a first argument of exactly "p1" boots P1; anything else boots P2. Input is read
        // until end of stream, and empty answers print nothing.
        GameHost.Boot(args.Length > 0 && args[0] == "p1");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string answer = GameHost.Run(line);
            if (answer.Length > 0) Console.WriteLine(answer);
        }
    }
}
