// Stand-in for the Godot engine: Godot.Collections over .NET lists and dictionaries, kept in
// insertion order as the engine's are.
namespace Godot.Collections;

public sealed class Array : List<Variant>
{
    public Array() { }
    public Array(IEnumerable<Variant> collection) : base(collection) { }

    public new Array Slice(int start, int length) => new Array(GetRange(start, length));
    /// <summary>
    /// On an empty array this throws; Godot prints an error and returns null.
    /// </summary>
    public Variant PickRandom() => this[Random.Shared.Next(Count)];
    public override string ToString() => "[" + string.Join(", ", this) + "]";
}

public sealed class Array<[MustBeVariant] T> : List<T>
{
    public Array() { }
    public Array(IEnumerable<T> collection) : base(collection) { }

    public new Array<T> Slice(int start, int length) => new Array<T>(GetRange(start, length));
    public T PickRandom() => this[Random.Shared.Next(Count)];
    public override string ToString() => "[" + string.Join(", ", this.Select(item => Variant.From(item))) + "]";
    public static implicit operator Variant(Array<T> from) => Variant.CreateFrom(from);
}

public sealed class Dictionary : System.Collections.Generic.Dictionary<Variant, Variant>
{
    public override string ToString() => "{ " + string.Join(", ", this.Select(kv => $"{kv.Key}: {kv.Value}")) + " }";
}

public sealed class Dictionary<[MustBeVariant] TKey, [MustBeVariant] TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
{
    public Dictionary() { }
    public Dictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

    public override string ToString()
        => "{ " + string.Join(", ", this.Select(kv => $"{Variant.From(kv.Key)}: {Variant.From(kv.Value)}")) + " }";
    public static implicit operator Variant(Dictionary<TKey, TValue> from) => Variant.CreateFrom(from);
}
