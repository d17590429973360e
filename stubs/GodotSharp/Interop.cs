// Stand-in for the Godot engine: the names that the code of Godot.SourceGenerators uses, with no
// logic beyond what Set, Get, Call and EmitSignal need.
using System.Reflection;
using System.Runtime.InteropServices;

namespace Godot.NativeInterop
{
    public readonly struct godot_string_name
    {
        internal readonly string Name;
        internal godot_string_name(StringName name) { Name = name; }
    }

    public struct godot_variant
    {
        internal Variant Value;
        internal godot_variant(Variant value) { Value = value; }
    }

    public enum godot_bool : byte { False = 0, True = 1 }

    public static class GodotBoolExtensions
    {
        public static godot_bool ToGodotBool(this bool @bool) => @bool ? godot_bool.True : godot_bool.False;
    }

    public readonly ref struct NativeVariantPtrArgs
    {
        private readonly godot_variant[] _args;
        internal NativeVariantPtrArgs(Variant[] args) { _args = args.Select(arg => new godot_variant(arg)).ToArray(); }
        public int Count => _args.Length;
        public ref godot_variant this[int index] => ref _args[index];
    }

    public static class VariantUtils
    {
        public static godot_variant CreateFrom<[MustBeVariant] T>(in T from) => new(Variant.From(from));
        public static T ConvertTo<[MustBeVariant] T>(in godot_variant variant) => variant.Value.As<T>();
        public static godot_variant CreateFromArray(Collections.Array from) => new(from);
        public static godot_variant CreateFromArray<[MustBeVariant] T>(Collections.Array<T> from) => new(from);
        public static godot_variant CreateFromDictionary<[MustBeVariant] TKey, [MustBeVariant] TValue>(Collections.Dictionary<TKey, TValue> from) => new(from);
        public static Collections.Array<T> ConvertToArray<[MustBeVariant] T>(in godot_variant p_var) => p_var.Value.AsGodotArray<T>();
        public static Collections.Dictionary<TKey, TValue> ConvertToDictionary<[MustBeVariant] TKey, [MustBeVariant] TValue>(in godot_variant p_var)
            => p_var.Value.AsGodotDictionary<TKey, TValue>();
    }

    public static class NativeFuncs
    {
        public static void Initialize(IntPtr unmanagedCallbacks, int unmanagedCallbacksSize) { }
    }

    public class GodotDllImportResolver
    {
        public GodotDllImportResolver(IntPtr godotDllHandle) { }
        public IntPtr OnResolveDllImport(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) => IntPtr.Zero;
    }
}

namespace Godot.Bridge
{
    public struct PropertyInfo
    {
        public StringName Name { get; }
        public PropertyUsageFlags Usage { get; }

        public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, bool exported)
            : this(type, name, hint, hintString, usage, null, exported) { }

        /// <summary>
        /// Keeps only the name and usage; type, hint, hint string, class name and the exported flag
        /// are dropped.
        /// </summary>
        public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, StringName className, bool exported)
        {
            Name = name;
            Usage = usage;
        }
    }

    public struct MethodInfo
    {
        /// <summary>
        /// Stores nothing about the method, unlike the engine's struct.
        /// </summary>
        public MethodInfo(StringName name, PropertyInfo returnVal, MethodFlags flags, List<PropertyInfo> arguments, List<Variant> defaultArguments) { }
    }

    public sealed class GodotSerializationInfo
    {
        private readonly Dictionary<string, Variant> _properties = new();
        private readonly Dictionary<string, Delegate> _signalEvents = new();

        public void AddProperty(StringName name, Variant value) => _properties[name] = value;
        public bool TryGetProperty(StringName name, out Variant value) => _properties.TryGetValue(name, out value);
        public void AddSignalEventDelegate(StringName name, Delegate eventDelegate) => _signalEvents[name] = eventDelegate;

        public bool TryGetSignalEventDelegate<T>(StringName name, out T value) where T : Delegate
        {
            _signalEvents.TryGetValue(name, out var found);
            value = found as T;
            return value != null;
        }
    }

    public struct ManagedCallbacks
    {
        public static void Create(IntPtr outManagedCallbacks) { }
    }

    public static class ScriptManagerBridge
    {
        public static void LookupScriptsInAssembly(Assembly assembly) { }
    }
}
