// Stand-in for the Godot engine: nodes and the scene tree.
using System.Text.RegularExpressions;

namespace Godot;

/// <summary>
/// A node in the scene tree: children in order, and the engine's notifications in its order
/// (_EnterTree parent first, _Ready children first and once, _Process every frame, _ExitTree
/// children first).
/// </summary>
public partial class Node : GodotObject
{
    public enum InternalMode { Disabled = 0 }

    private readonly List<Node> _children = new();
    private Node _parent;
    private SceneTree _tree;
    private bool _ready;
    private static int _nameCounter;

    internal bool Freed { get; private set; }

    public StringName Name { get; set; } = "";
    public Node Owner { get; set; }
    public string SceneFilePath { get; set; } = "";

    public virtual void _EnterTree() { }
    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _ExitTree() { }
    public virtual void _Input(InputEvent @event) { }

    /// <summary>The engine's own work of a frame, before _Process.</summary>
    internal virtual void EngineProcess(double delta) { }

    /// <summary>
    /// forceReadableName and the internal mode are ignored. A node that already has a parent is not
    /// refused here, while Godot refuses it with an error.
    /// </summary>
    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        string name = node.Name;
        if (string.IsNullOrEmpty(name))
            name = $"@{node.GetType().Name}@{++_nameCounter}";
        string unique = name;
        for (int i = 2; _children.Any(child => child.Name == unique); i++)
            unique = name + i;
        node.Name = unique;
        node._parent = this;
        _children.Add(node);
        if (_tree != null)
        {
            node.PropagateEnterTree(_tree);
            node.PropagateReady();
        }
    }

    internal void RemoveChild(Node node)
    {
        _children.Remove(node);
        node._parent = null;
        if (_tree != null)
            node.PropagateExitTree();
    }

    internal void PropagateEnterTree(SceneTree tree)
    {
        _tree = tree;
        Guard(_EnterTree);
        foreach (var child in _children.ToArray())
            child.PropagateEnterTree(tree);
    }

    internal void PropagateReady()
    {
        foreach (var child in _children.ToArray())
            child.PropagateReady();
        if (_ready || _tree == null)
            return;
        _ready = true;
        Guard(_Ready);
    }

    private void PropagateExitTree()
    {
        foreach (var child in Enumerable.Reverse(_children.ToArray()))
            child.PropagateExitTree();
        Guard(_ExitTree);
        _tree = null;
    }

    internal void Free()
    {
        _parent?.RemoveChild(this);
        foreach (var node in SelfAndDescendants())
            node.Freed = true;
    }

    /// <summary>This node and all below it, in tree order.</summary>
    internal IEnumerable<Node> SelfAndDescendants()
        => _children.ToArray().SelectMany(child => child.SelfAndDescendants()).Prepend(this);

    internal bool IsInsideTree() => _tree != null;

    public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);
    public int GetIndex(bool includeInternal = false) => _parent?._children.IndexOf(this) ?? -1;
    public Node GetParent() => _parent;

    public void MoveChild(Node childNode, int toIndex)
    {
        _children.Remove(childNode);
        _children.Insert(toIndex < 0 ? _children.Count + 1 + toIndex : toIndex, childNode);
    }

    public Node GetNodeOrNull(NodePath path)
    {
        string text = path;
        Node node = text.StartsWith('/') ? _tree?.Root.GetParent() ?? this : this;
        foreach (var name in text.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            node = name switch
            {
                "." => node,
                ".." => node?._parent,
                _ when node == null && name == "root" => _tree?.Root,
                _ => node?._children.FirstOrDefault(child => child.Name == name),
            };
        }
        return node;
    }

    public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

    public Node GetNode(NodePath path)
    {
        var node = GetNodeOrNull(path);
        if (node == null)
            GD.PrintErr($"Node not found: \"{path}\" (relative to \"{Name}\").");
        return node;
    }

    public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

    /// <summary>The first descendant whose name fits the pattern (* and ? as wildcards).</summary>
    public Node FindChild(string pattern, bool recursive = true, bool owned = true)
    {
        var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
        var candidates = recursive ? SelfAndDescendants().Skip(1) : _children;
        return candidates.FirstOrDefault(node => regex.IsMatch(node.Name) && (!owned || node.Owner != null));
    }

    public SceneTree GetTree() => _tree;

    public Viewport GetViewport()
    {
        for (var node = this; node != null; node = node._parent)
        {
            if (node is Viewport viewport)
                return viewport;
        }
        return null;
    }

    public Tween CreateTween() => SceneTree.Current.AddTween(new Tween(this));

    public void QueueFree() => SceneTree.Current.QueueDelete(this);
}

public partial class MainLoop : GodotObject { }

/// <summary>
/// The scene tree: the root window, the current scene, timers, tweens, deferred calls and the
/// end-of-frame work.
/// </summary>
public partial class SceneTree : MainLoop
{
    internal static SceneTree Current { get; private set; }

    private readonly List<Tween> _tweens = new();
    private readonly List<SceneTreeTimer> _timers = new();
    private readonly List<Action> _deferred = new();
    private readonly List<Node> _deleteQueue = new();
    private PackedScene _nextScene;
    private bool _quit;

    public Window Root { get; } = new() { Name = "root" };
    public Node CurrentScene { get; set; }
    internal double ProcessDeltaTime { get; private set; }
    internal double RealDeltaTime { get; private set; }

    public SceneTree()
    {
        Current = this;
        Root.PropagateEnterTree(this);
    }

    /// <summary>
    /// Host only: runs one frame of delta real seconds and tells whether the game goes on.
    /// </summary>
    public bool RunFrame(double delta)
    {
        Time.Seconds += delta;
        Input.BeginFrame();
        RealDeltaTime = delta;
        ProcessDeltaTime = delta * Engine.TimeScale;
        foreach (var node in Root.SelfAndDescendants())
        {
            if (!node.IsInsideTree())
                continue;
            node.EngineProcess(ProcessDeltaTime);
            Guard(() => node._Process(ProcessDeltaTime));
        }
        foreach (var timer in _timers.ToArray())
        {
            if (timer.Step(timer.IgnoreTimeScale ? delta : ProcessDeltaTime))
                _timers.Remove(timer);
        }
        foreach (var tween in _tweens.ToArray())
        {
            if (!tween.Step(delta, ProcessDeltaTime))
                _tweens.Remove(tween);
        }
        FlushDeferred();
        foreach (var node in _deleteQueue.ToArray())
            node.Free();
        _deleteQueue.Clear();
        if (_nextScene != null)
        {
            CurrentScene?.Free();
            CurrentScene = _nextScene.Instantiate();
            _nextScene = null;
            Root.AddChild(CurrentScene);
        }
        return !_quit;
    }

    internal void FlushDeferred()
    {
        while (_deferred.Count > 0)
        {
            var calls = _deferred.ToArray();
            _deferred.Clear();
            foreach (var call in calls)
                Guard(call);
        }
    }

    internal void Defer(Action call) => _deferred.Add(call);
    internal void QueueDelete(Node node) => _deleteQueue.Add(node);

    internal Tween AddTween(Tween tween)
    {
        _tweens.Add(tween);
        return tween;
    }

    /// <summary>
    /// Only ignoreTimeScale is used. processAlways and processInPhysics are ignored in this stub.
    /// </summary>
    public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
    {
        var timer = new SceneTreeTimer(timeSec, ignoreTimeScale);
        _timers.Add(timer);
        return timer;
    }

    public Error ChangeSceneToFile(string path)
    {
        var scene = ResourceLoader.Load<PackedScene>(path);
        return scene == null ? Error.CantOpen : ChangeSceneToPacked(scene);
    }

    public Error ChangeSceneToPacked(PackedScene packedScene)
    {
        _nextScene = packedScene;
        return Error.Ok;
    }

    /// <summary>
    /// exitCode is ignored. The host learns of the quit only when RunFrame returns false.
    /// </summary>
    public void Quit(int exitCode = 0) => _quit = true;
}

public partial class Viewport : Node
{
    /// <summary>The first enabled camera under this viewport.</summary>
    public Camera2D GetCamera2D()
        => SelfAndDescendants().OfType<Camera2D>().FirstOrDefault(camera => camera.Enabled && camera.IsInsideTree());
}

public partial class Window : Viewport { }

public partial class InputEvent : Resource { }
