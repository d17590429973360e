// The console host: does the engine's part for the game and no more. It finds the project's root,
// creates the autoloads that project.godot lists, loads Main as the main scene, runs frames 60
// times a second and reads commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Godot;

namespace Play;

public static class Program
{
    public const double FrameTime = 1.0 / 60;
    private const string MainButton = "main_button";

    public static void Main(string[] args)
    {
        var tree = Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "one-button-slot-machine"));
        var clock = Stopwatch.StartNew();
        long frames = 0;
        bool interactive = !Console.IsInputRedirected;
        // From a terminal, frames keep pace with real time and go on while a line is awaited.
        Func<bool> frame = () =>
        {
            bool goesOn = tree.RunFrame(FrameTime);
            double ahead = ++frames * FrameTime - clock.Elapsed.TotalSeconds;
            if (interactive && ahead > 0)
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            return goesOn;
        };
        if (!interactive)
        {
            // From a pipe or a file, frames run as fast as they can: only holds and waits let time pass.
            for (string line; (line = Console.ReadLine()) != null;)
            {
                if (!Run(tree, line.Trim(), frame))
                    return;
            }
            return;
        }
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line) ? !Run(tree, line.Trim(), frame) : !frame())
                return;
        }
    }

    /// <summary>
    /// Runs one command: false when it, or the game, quits.
    /// </summary>
    public static bool Run(SceneTree tree, string command, Func<bool> frame)
    {
        string[] words = command.Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "quit":
                return false;
            case "look":
                foreach (var node in Walk(tree.Root).Where(node => node is Label or Button && ((CanvasItem)node).IsVisibleInTree()))
                    Console.WriteLine($"{node.Name}: {(node as Label)?.Text ?? ((Button)node).Text}");
                return true;
            case "click":
                var button = Walk(tree.Root).OfType<Button>().FirstOrDefault(b => b.Text == argument && b.IsVisibleInTree());
                button?.EmitSignal(BaseButton.SignalName.ButtonUp);
                return button == null ? Say($"No visible button '{argument}'") : frame();
            case "wait":
                return Frames(Seconds(argument), frame);
            case "":
                return true;
            default:
                if (!double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    return Say("Commands: a number (hold the button that many seconds), wait N, click TEXT, look, quit");
                Input.ActionPress(MainButton);
                if (!Frames(Math.Max(1, Seconds(words[0])), frame))
                    return false;
                Input.ActionRelease(MainButton);
                return frame();
        }
    }

    /// <summary>
    /// Starts the game as the engine does: the autoloads that project.godot lists, then Main as the
    /// current scene, packed under the path it hands to GameEndMenu.
    /// </summary>
    public static SceneTree Start(string userFolder)
    {
        ProjectSettings.ResourceRoot = FindRoot();
        ProjectSettings.UserRoot = userFolder;
        var tree = new SceneTree();
        bool autoloads = false;
        foreach (var line in File.ReadLines(Path.Combine(ProjectSettings.ResourceRoot, "project.godot")))
        {
            if (line.StartsWith('['))
                autoloads = line == "[autoload]";
            else if (autoloads && line.Contains('='))
            {
                string path = line[(line.IndexOf('=') + 1)..].Trim('"', '*');
                var type = typeof(Program).Assembly.GetTypes().First(t => t.GetCustomAttribute<ScriptPathAttribute>()?.Path == path);
                var node = (Node)Activator.CreateInstance(type);
                node.Name = line[..line.IndexOf('=')];
                tree.Root.AddChild(node);
            }
        }
        var main = new global::Main();
        var scene = new PackedScene();
        scene.Pack(main);
        scene.TakeOverPath(global::Main.ScenePath);
        main.SceneFilePath = global::Main.ScenePath;
        tree.Root.AddChild(main);
        tree.CurrentScene = main;
        return tree;
    }

    /// <summary>
    /// The nearest folder, from this program's up, that holds project.godot.
    /// </summary>
    public static string FindRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "project.godot")))
            folder = folder.Parent ?? throw new FileNotFoundException("project.godot not found above " + AppContext.BaseDirectory);
        return folder.FullName;
    }

    private static bool Frames(int count, Func<bool> frame)
    {
        for (int i = 0; i < count; i++)
        {
            if (!frame())
                return false;
        }
        return true;
    }

    private static int Seconds(string text)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) ? (int)Math.Round(seconds / FrameTime) : 0;

    private static bool Say(string text)
    {
        Console.WriteLine(text);
        return true;
    }

    private static System.Collections.Generic.IEnumerable<Node> Walk(Node node)
        => node.GetChildren().SelectMany(Walk).Prepend(node);
}
