// Stand-in for the in-game console's ConsoleCommandsRepository (third-party console), plus its input box's line runner.
using System;
using System.Collections.Generic;

public delegate string ConsoleCommandCallback(params string[] args);

public class ConsoleCommandsRepository
{
    static ConsoleCommandsRepository instance;
    readonly Dictionary<string, ConsoleCommandCallback> commands = new Dictionary<string, ConsoleCommandCallback>(StringComparer.OrdinalIgnoreCase);

    public static ConsoleCommandsRepository Instance
    {
        get { if (instance == null) instance = new ConsoleCommandsRepository(); return instance; }
    }

    public void RegisterCommand(string command, ConsoleCommandCallback callback) { commands[command] = callback; }

    // What the console's input box does with a typed line: first word = command, the rest = its arguments; returns the answer.
    public string ExecuteCommand(string line)
    {
        string[] parts = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        ConsoleCommandCallback callback;
        if (!commands.TryGetValue(parts[0], out callback)) return "Command " + parts[0] + " not found.";
        string[] args = new string[parts.Length - 1];
        Array.Copy(parts, 1, args, 0, args.Length);
        return callback(args);
    }
}
