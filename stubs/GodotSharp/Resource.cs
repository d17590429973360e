// Stand-in for the Godot engine: resources, packed scenes, textures and the res:// and user://
// paths.
using System.Reflection;
using System.Runtime.Loader;

namespace Godot;

public partial class Resource : RefCounted
{
    public string ResourcePath { get; set; } = "";

    /// <summary>Takes the path, so that loading it gives this resource.</summary>
    public void TakeOverPath(string path)
    {
        ResourcePath = path;
        ResourceLoader.Cache[path] = this;
    }
}

public partial class Texture : Resource { }

public partial class Texture2D : Texture
{
    public virtual Image GetImage() => null;
}

/// <summary>A blank picture: like the engine's, it has no image.</summary>
public partial class PlaceholderTexture2D : Texture2D { }

public partial class Image : Resource
{
    private readonly Color[,] _pixels = new Color[0, 0];

    public Color GetPixel(int x, int y) => _pixels[x, y];
}

/// <summary>Packs a node's class: each instance is a new node of that class.</summary>
public partial class PackedScene : Resource
{
    public enum GenEditState { Disabled = 0 }

    private Type _rootType;

    public Error Pack(Node path)
    {
        _rootType = path.GetType();
        return Error.Ok;
    }

    public Node Instantiate(GenEditState editState = GenEditState.Disabled)
    {
        var node = (Node)Activator.CreateInstance(_rootType);
        node.SceneFilePath = ResourcePath;
        return node;
    }

    public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Instantiate(editState);
}

public static class ProjectSettings
{
    /// <summary>Host only: the folder that res:// names, the project's root.</summary>
    public static string ResourceRoot { get; set; } = Directory.GetCurrentDirectory();

    /// <summary>Host only: the folder that user:// names.</summary>
    public static string UserRoot { get; set; } = Path.Combine(Path.GetTempPath(), "godot-user");

    public static string GlobalizePath(string path)
    {
        if (path.StartsWith("res://"))
            return Path.Combine(ResourceRoot, path[6..]);
        if (path.StartsWith("user://"))
            return Path.Combine(UserRoot, path[7..]);
        return path;
    }

    /// <summary>The script class whose generated [ScriptPath] is the given path.</summary>
    internal static Type FindScript(string path)
        => AssemblyLoadContext.GetLoadContext(typeof(GodotObject).Assembly).Assemblies
            .SelectMany(assembly => assembly.GetCustomAttribute<AssemblyHasScriptsAttribute>() == null ? [] : assembly.GetTypes())
            .FirstOrDefault(type => type.GetCustomAttribute<ScriptPathAttribute>()?.Path == path);
}

public partial class FileAccess : RefCounted
{
    public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));
}
