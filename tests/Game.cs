using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Godot;
using Play;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts games as play/ does, each in a fresh load context, since the game keeps process-wide
/// state that assumes one game a process.
/// </summary>
public static class Game
{
    private sealed class Context() : AssemblyLoadContext(isCollectible: true)
    {
        protected override Assembly Load(AssemblyName name) => name.Name is "Tests" or "Play" or "GodotSharp"
            ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    /// <summary>
    /// Runs the calling test again in a fresh context, unless it already runs in one: true if it did.
    /// </summary>
    public static bool Isolate(object test, [CallerMemberName] string method = null)
    {
        if (AssemblyLoadContext.GetLoadContext(typeof(Game).Assembly) != AssemblyLoadContext.Default)
            return false;
        var context = new Context();
        try
        {
            var type = context.LoadFromAssemblyPath(typeof(Game).Assembly.Location).GetType(test.GetType().FullName);
            type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
        return true;
    }

    public static SceneTree Tree { get; private set; }

    /// <summary>
    /// Starts a game with user:// in a new temporary folder, holding a saved spinner_data.tres with
    /// the given lines if any.
    /// </summary>
    public static SceneTree Start(string spinnerData = null)
    {
        string folder = Path.Combine(Path.GetTempPath(), "slot-tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        if (spinnerData != null)
            File.WriteAllText(Path.Combine(folder, "spinner_data.tres"), "[gd_resource type=\"Resource\" format=3]\n"
                + "[ext_resource type=\"Script\" path=\"res://src/SpinnerData.cs\" id=\"1\"]\n[resource]\nscript = ExtResource(\"1\")\n" + spinnerData);
        return Tree = Program.Start(folder);
    }

    /// <summary>
    /// Runs host commands: a number holds the main button that many seconds, "wait N" lets time pass.
    /// </summary>
    public static void Do(params string[] commands)
    {
        foreach (var command in commands)
            Program.Run(Tree, command, () => Tree.RunFrame(Program.FrameTime));
    }

    /// <summary>
    /// What the game prints to standard output while the commands run.
    /// </summary>
    public static string Output(params string[] commands)
    {
        var output = new StringWriter();
        var standard = Console.Out;
        Console.SetOut(output);
        try
        {
            Do(commands);
        }
        finally
        {
            Console.SetOut(standard);
        }
        return output.ToString();
    }

    public static T Node<T>(string path) where T : class => Tree.Root.GetNode<T>("Main/" + path);

    public static string Text(string path) => Node<Label>(path).Text;
}
