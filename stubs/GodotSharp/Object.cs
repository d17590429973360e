// Stand-in for the Godot engine: objects, names, signals and callables.
using Godot.Bridge;
using Godot.NativeInterop;

namespace Godot;

public enum Error { Ok = 0, Failed = 1, FileNotFound = 7, CantOpen = 19 }

public enum PropertyHint { None = 0, File = 13 }

[Flags]
public enum PropertyUsageFlags { None = 0, Storage = 2, Editor = 4, Default = 6, ScriptVariable = 4096 }

[Flags]
public enum MethodFlags { Normal = 1 }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
}

[AttributeUsage(AttributeTargets.Delegate)]
public sealed class SignalAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class GlobalClassAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ScriptPathAttribute : Attribute
{
    public string Path { get; }
    public ScriptPathAttribute(string path) { Path = path; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyHasScriptsAttribute : Attribute
{
    public AssemblyHasScriptsAttribute(Type[] scriptTypes) { }
}

public sealed class StringName
{
    private readonly string _name;
    public StringName(string name) { _name = name ?? ""; }
    public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
    public static implicit operator string(StringName from) => from?._name;
    public static bool operator ==(StringName left, StringName right) => left?._name == right?._name;
    public static bool operator !=(StringName left, StringName right) => !(left == right);
    public static bool operator ==(in godot_string_name left, StringName right) => left.Name == right?._name;
    public static bool operator !=(in godot_string_name left, StringName right) => !(left == right);
    public static bool operator ==(StringName left, in godot_string_name right) => right == left;
    public static bool operator !=(StringName left, in godot_string_name right) => !(right == left);
    public override bool Equals(object obj) => obj is StringName other && other._name == _name;
    public override int GetHashCode() => _name.GetHashCode();
    public override string ToString() => _name;
}

public sealed class NodePath
{
    private readonly string _path;
    public NodePath(string path) { _path = path ?? ""; }
    public static implicit operator NodePath(string from) => new NodePath(from);
    public static implicit operator string(NodePath from) => from?._path;
    private string[] Names => _path.Split(':')[0].Split('/', StringSplitOptions.RemoveEmptyEntries);
    public string GetName(int idx) => Names[idx];
    public override string ToString() => _path;
}

/// <summary>
/// The base of every engine object. Set, Get and Call by name reach the script's generated
/// members first, then the engine's own properties; EmitSignal reaches the script's C# events
/// and every connected Callable.
/// </summary>
public class GodotObject
{
    public class PropertyName { }
    public class MethodName { }
    public class SignalName { }

    private readonly Dictionary<string, List<Callable>> _connections = new();

    public void Set(StringName property, Variant value)
    {
        if (!SetGodotClassPropertyValue(new godot_string_name(property), new godot_variant(value)))
            SetEngineProperty(property, value);
    }

    public Variant Get(StringName property)
    {
        if (GetGodotClassPropertyValue(new godot_string_name(property), out var value))
            return value.Value;
        return GetEngineProperty(property);
    }

    private void SetEngineProperty(string name, Variant value)
    {
        var property = EngineProperty(name);
        if (property == null)
            GD.PrintErr($"{GetType().Name} has no property '{name}'");
        else
            property.SetValue(this, value.ConvertTo(property.PropertyType));
    }

    private Variant GetEngineProperty(string name)
    {
        var property = EngineProperty(name);
        if (property == null)
            GD.PrintErr($"{GetType().Name} has no property '{name}'");
        return property == null ? default : Variant.FromObject(property.GetValue(this));
    }

    /// <summary>The engine class's property under its engine name, e.g. scroll_vertical for ScrollVertical.</summary>
    private System.Reflection.PropertyInfo EngineProperty(string name)
    {
        var property = GetType().GetProperty(string.Concat(name.Split('_').Select(word => char.ToUpper(word[0]) + word[1..])));
        return property?.DeclaringType.Assembly == typeof(GodotObject).Assembly ? property : null;
    }

    public Variant Call(StringName method, params Variant[] args)
    {
        if (InvokeGodotClassMethod(new godot_string_name(method), new NativeVariantPtrArgs(args), out var ret))
            return ret.Value;
        if (method == "set" && args.Length == 2)
        {
            Set((string)args[0], args[1]);
            return default;
        }
        GD.PrintErr($"{GetType().Name} has no method '{method}'");
        return default;
    }

    public Variant CallDeferred(StringName method, params Variant[] args)
    {
        SceneTree.Current.Defer(() => Call(method, args));
        return default;
    }

    /// <summary>
    /// flags are ignored, and the same callable can be connected twice, so it runs twice per
    /// emission. Godot refuses a repeated connection with an error.
    /// </summary>
    public Error Connect(StringName signal, Callable callable, uint flags = 0)
    {
        if (!_connections.TryGetValue(signal, out var list))
            _connections[signal] = list = new List<Callable>();
        list.Add(callable);
        return Error.Ok;
    }

    /// <summary>
    /// Disconnecting a callable that is not connected does nothing here, while Godot prints an
    /// error.
    /// </summary>
    public void Disconnect(StringName signal, Callable callable)
    {
        if (_connections.TryGetValue(signal, out var list))
            list.Remove(callable);
    }

    /// <summary>
    /// This always returns Ok, even for a signal that nothing declares or connects, while Godot
    /// returns an error for a signal that does not exist.
    /// </summary>
    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        Guard(() => RaiseGodotClassSignalCallbacks(new godot_string_name(signal), new NativeVariantPtrArgs(args)));
        if (_connections.TryGetValue(signal, out var list))
        {
            foreach (var callable in list.ToArray())
                Guard(() => callable.Call(args));
        }
        return Error.Ok;
    }

    /// <summary>
    /// Runs game code that the engine calls (a notification, a signal, a tween, a deferred call):
    /// as in Godot, an exception is printed with its stack trace and the engine goes on.
    /// </summary>
    internal static void Guard(Action call)
    {
        try
        {
            call();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"ERROR: {e}");
        }
    }

    public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new SignalAwaiter(source, signal, this);

    protected virtual bool InvokeGodotClassMethod(in godot_string_name method, NativeVariantPtrArgs args, out godot_variant ret)
    {
        ret = default;
        return false;
    }

    protected virtual bool HasGodotClassMethod(in godot_string_name method) => false;

    protected virtual bool SetGodotClassPropertyValue(in godot_string_name name, in godot_variant value) => false;

    protected virtual bool GetGodotClassPropertyValue(in godot_string_name name, out godot_variant value)
    {
        value = default;
        return false;
    }

    protected virtual void RaiseGodotClassSignalCallbacks(in godot_string_name signal, NativeVariantPtrArgs args) { }

    protected virtual bool HasGodotClassSignal(in godot_string_name signal) => false;

    protected virtual void SaveGodotObjectData(GodotSerializationInfo info) { }

    protected virtual void RestoreGodotObjectData(GodotSerializationInfo info) { }
}

public class RefCounted : GodotObject { }

/// <summary>A method of an object, or a C# delegate, that signals and tweens can call.</summary>
public readonly struct Callable : IEquatable<Callable>
{
    public GodotObject Target { get; }
    public StringName Method { get; }
    public Delegate Delegate { get; }

    public Callable(GodotObject target, StringName method) : this(target, method, null) { }

    private Callable(GodotObject target, StringName method, Delegate @delegate)
    {
        Target = target;
        Method = method;
        Delegate = @delegate;
    }

    public static Callable From(Action action) => new Callable(null, null, action);
    public static Callable From<T0>(Action<T0> action) => new Callable(null, null, action);
    // Takes every argument of the call as one array.
    internal static Callable FromArguments(Action<Variant[]> action) => new Callable(null, "*", action);

    public Variant Call(params Variant[] args)
    {
        if (Delegate == null)
            return Target.Call(Method, args);
        if (Method == "*")
        {
            ((Action<Variant[]>)Delegate)(args);
            return default;
        }
        var parameters = Delegate.Method.GetParameters();
        var converted = parameters.Select((p, i) => args[i].ConvertTo(p.ParameterType)).ToArray();
        try
        {
            return Variant.FromObject(Delegate.DynamicInvoke(converted));
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    public bool Equals(Callable other)
        => Equals(Target, other.Target) && Method == other.Method && Equals(Delegate, other.Delegate);
    public override bool Equals(object obj) => obj is Callable other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Target, Method?.ToString(), Delegate);
}

public interface IAwaiter<out TResult> : System.Runtime.CompilerServices.INotifyCompletion
{
    bool IsCompleted { get; }
    TResult GetResult();
}

/// <summary>Awaits one emission of a signal; the continuation runs inside that emission.</summary>
public class SignalAwaiter : IAwaiter<Variant[]>
{
    private bool _completed;
    private Variant[] _result;
    private Action _continuation;

    public SignalAwaiter(GodotObject source, StringName signal, GodotObject target)
    {
        Callable callable = default;
        callable = Callable.FromArguments(args =>
        {
            source.Disconnect(signal, callable);
            _completed = true;
            _result = args;
            _continuation?.Invoke();
        });
        source.Connect(signal, callable);
    }

    public bool IsCompleted => _completed;
    public void OnCompleted(Action continuation) => _continuation = continuation;
    public Variant[] GetResult() => _result;
    public IAwaiter<Variant[]> GetAwaiter() => this;
}
