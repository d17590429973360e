// Stand-in for the Godot engine: Variant and the Godot.Collections types over .NET collections.
using System.Collections;
using System.Globalization;

namespace Godot;

/// <summary>
/// Holds one value as the engine stores it: integers as long, floating-point numbers as double,
/// everything else as itself.
/// </summary>
public readonly partial struct Variant : IEquatable<Variant>
{
    public enum Type
    {
        /// <summary>
        /// Only these types exist here, numbered as in the engine; the engine has many more, such
        /// as Vector3 and Rect2.
        /// </summary>
        Nil = 0, Bool = 1, Int = 2, Float = 3, String = 4, Vector2 = 5, Color = 20, Object = 24, Dictionary = 27, Array = 28,
    }

    internal readonly object Obj;

    private Variant(object obj)
    {
        Obj = obj switch
        {
            Variant v => v.Obj,
            int or short or sbyte or byte or ushort or uint or ulong => System.Convert.ToInt64(obj),
            float f => (double)f,
            Enum e => System.Convert.ToInt64(e),
            _ => obj,
        };
    }

    internal static Variant FromObject(object obj) => new Variant(obj);

    /// <summary>
    /// A value that matches none of these cases, such as any other struct, reports Array here,
    /// where the engine would report its own type.
    /// </summary>
    public Type VariantType => Obj switch
    {
        null => Type.Nil,
        bool => Type.Bool,
        long => Type.Int,
        double => Type.Float,
        string => Type.String,
        Vector2 => Type.Vector2,
        Color => Type.Color,
        GodotObject => Type.Object,
        IDictionary => Type.Dictionary,
        _ => Type.Array,
    };

    public static Variant From<[MustBeVariant] T>(in T from) => new Variant(from);
    public static Variant CreateFrom<[MustBeVariant] T>(Collections.Array<T> from) => new Variant(from);
    public static Variant CreateFrom<[MustBeVariant] TKey, [MustBeVariant] TValue>(Collections.Dictionary<TKey, TValue> from) => new Variant(from);

    public T As<[MustBeVariant] T>() => (T)ConvertTo(typeof(T));
    public Collections.Array<T> AsGodotArray<[MustBeVariant] T>() => As<Collections.Array<T>>();
    public Collections.Dictionary<TKey, TValue> AsGodotDictionary<[MustBeVariant] TKey, [MustBeVariant] TValue>()
        => As<Collections.Dictionary<TKey, TValue>>();

    public string AsString() => Obj switch
    {
        null => "<null>",
        bool b => b ? "true" : "false",
        double d => d.ToString(CultureInfo.InvariantCulture),
        _ => Obj.ToString(),
    };

    public override string ToString() => AsString();

    /// <summary>Converts the value to the given type, between numbers as the engine does.</summary>
    internal object ConvertTo(System.Type type)
    {
        if (type == typeof(Variant))
            return this;
        if (Obj == null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(Obj))
            return Obj;
        if (type == typeof(string))
            return AsString();
        if (Obj is long or double or bool)
        {
            double number = Obj is bool b ? (b ? 1 : 0) : System.Convert.ToDouble(Obj);
            if (type == typeof(double)) return number;
            if (type == typeof(float)) return (float)number;
            if (type == typeof(bool)) return number != 0;
            if (type.IsEnum) return Enum.ToObject(type, (long)number);
            return System.Convert.ChangeType(Math.Truncate(number), type);
        }
        if (Obj is IEnumerable items and not string
            && (type.IsGenericType || type == typeof(Collections.Array) || type == typeof(Collections.Dictionary)))
        {
            var result = Activator.CreateInstance(type);
            var args = type.IsGenericType ? type.GetGenericArguments() : [typeof(Variant), typeof(Variant)];
            if (Obj is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                    ((IDictionary)result)[FromObject(entry.Key).ConvertTo(args[0])] = FromObject(entry.Value).ConvertTo(args[1]);
            }
            else
            {
                foreach (var item in items)
                    ((IList)result).Add(FromObject(item).ConvertTo(args[0]));
            }
            return result;
        }
        throw new InvalidCastException($"Cannot convert {VariantType} to {type.Name}");
    }

    public static implicit operator Variant(bool from) => new Variant(from);
    public static implicit operator Variant(int from) => new Variant(from);
    public static implicit operator Variant(long from) => new Variant(from);
    public static implicit operator Variant(float from) => new Variant(from);
    public static implicit operator Variant(double from) => new Variant(from);
    public static implicit operator Variant(string from) => new Variant(from);
    public static implicit operator Variant(Vector2 from) => new Variant(from);
    public static implicit operator Variant(Color from) => new Variant(from);
    public static implicit operator Variant(GodotObject from) => new Variant(from);
    public static implicit operator Variant(Collections.Array from) => new Variant(from);
    public static implicit operator Variant(Collections.Dictionary from) => new Variant(from);

    public static explicit operator int(Variant from) => from.As<int>();
    public static explicit operator long(Variant from) => from.As<long>();
    public static explicit operator float(Variant from) => from.As<float>();
    public static explicit operator double(Variant from) => from.As<double>();
    public static explicit operator string(Variant from) => from.As<string>();
    public static explicit operator Vector2(Variant from) => from.As<Vector2>();
    public static explicit operator Color(Variant from) => from.As<Color>();
    public static explicit operator GodotObject(Variant from) => from.As<GodotObject>();

    public bool Equals(Variant other) => Equals(Obj, other.Obj);
    public override bool Equals(object obj) => obj is Variant other && Equals(other);
    public override int GetHashCode() => Obj?.GetHashCode() ?? 0;
}

[AttributeUsage(AttributeTargets.GenericParameter)]
public sealed class MustBeVariantAttribute : Attribute { }
