// Shared driver for the tests: boots a game through the host as a person starts it, runs the host's input lines,
// and keeps what the game printed (logs and texts shown on screen).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    /// <summary>
    /// Collects everything written to the process console. This shared state is why the assembly
    /// runs tests one at a time.
    /// </summary>
    static StringWriter _out;

    /// <summary>Boots P1 or P2 and runs it until the saved room is open.</summary>
    public static GameObject Boot(bool p1 = false)
    {
        _out = new StringWriter();
        // Redirected before the host boots, so boot output is captured too. A new writer per boot
        // means Printed starts empty each time.
        Console.SetOut(_out);
        GameObject hero = GameHost.Boot(p1);
        // 120 frames give the saved room time to open.
        Run("frames 120");
        return hero;
    }

    /// <summary>Runs each line (hold / frames / console / show) and returns the last answer.</summary>
    public static string Run(params string[] lines) { return lines.Select(GameHost.Run).ToArray().LastOrDefault(); }

    /// <summary>What the game printed since the boot (or since the last call of Printed(true)).</summary>
    public static string Printed(bool clear = false)
    {
        // Read before clearing, so the caller still gets the text that is being discarded.
        string s = _out.ToString();
        if (clear) _out.GetStringBuilder().Clear();
        return s;
    }

    /// <summary>Opens the pause grid, moves LeftArrow n times (into the tools pane) and DownArrow m times,
    /// equips the thing under the cursor (D opens its sub-commands, D picks "Equip"), closes the grid.</summary>
    public static void EquipTool(int lefts, int downs = 0)
    {
        // Each press is held one frame and then released, with frames after it so the grid can
        // react before the next press.
        Run("hold Return", "frames 1", "hold", "frames 30");
        for (int i = 0; i < lefts; i++) Run("hold LeftArrow", "frames 1", "hold", "frames 10");
        for (int i = 0; i < downs; i++) Run("hold DownArrow", "frames 1", "hold", "frames 10");
        // The first D opens the sub-commands, the second picks Equip, and Return closes the grid.
        Run("hold D", "frames 1", "hold", "frames 30", "hold D", "frames 1", "hold", "frames 30", "hold Return", "frames 1", "hold", "frames 30");
    }

    public static GameObject Find(string name) { return Engine.FindAny(name); }
}
