// Stand-in for the Godot engine: loading and saving text resources (.tres, format 3).
using System.Globalization;
using System.Reflection;
using System.Text;
using Godot.Bridge;

namespace Godot;

public static class ResourceLoader
{
    public enum CacheMode { Ignore = 0, Reuse = 1, Replace = 2, IgnoreDeep = 3, ReplaceDeep = 4 }

    internal static readonly Dictionary<string, Resource> Cache = new();

    /// <summary>
    /// The type hint is ignored here and in the overload below; the engine uses it to choose a
    /// loader.
    /// </summary>
    public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
        => Load(path, typeHint, cacheMode) as T;

    public static Resource Load(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse)
    {
        if (cacheMode == CacheMode.Reuse && Cache.TryGetValue(path, out var cached))
            return cached;
        string file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file))
        {
            GD.PrintErr($"Cannot open file '{path}'.");
            return null;
        }
        // Only the text format is parsed, whatever the file's extension; the engine also loads
        // binary .res files and imported resources.
        var resource = new TextResourceReader(File.ReadAllText(file), cacheMode).Read();
        resource.ResourcePath = path;
        // Replace stores a new object under the path, while the engine's Replace refreshes an
        // instance already in the cache in place.
        if (cacheMode is CacheMode.Reuse or CacheMode.Replace or CacheMode.ReplaceDeep)
            Cache[path] = resource;
        return resource;
    }
}

public static class ResourceSaver
{
    [Flags]
    public enum SaverFlags { None = 0 }

    /// <summary>
    /// Flags are ignored, text is written even for a .res path, and the result is always Ok; the
    /// engine saves .res files as binary and returns an error code on failure.
    /// </summary>
    public static Error Save(Resource resource, string path = "", SaverFlags flags = SaverFlags.None)
    {
        string file = ProjectSettings.GlobalizePath(path == "" ? resource.ResourcePath : path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, new TextResourceWriter().Write(resource));
        return Error.Ok;
    }
}

/// <summary>
/// Reads [gd_resource], [ext_resource], [sub_resource] and [resource] sections of key = value
/// lines. Values: numbers, strings, bools, null, dictionaries, arrays, typed dictionaries and
/// arrays, Vector2, Color, ExtResource and SubResource.
/// </summary>
internal sealed class TextResourceReader
{
    private readonly string _text;
    private readonly ResourceLoader.CacheMode _cacheMode;
    private readonly Dictionary<string, object> _external = new();
    private readonly Dictionary<string, Resource> _internal = new();
    private int _pos;

    public TextResourceReader(string text, ResourceLoader.CacheMode cacheMode)
    {
        _text = text;
        _cacheMode = cacheMode;
    }

    public Resource Read()
    {
        Resource main = null;
        while (SkipSpace())
        {
            var (tag, attributes) = ReadHeader();
            var properties = new List<(string Key, Variant Value)>();
            while (SkipSpace() && _text[_pos] != '[')
            {
                int equals = _text.IndexOf('=', _pos);
                string key = _text[_pos..equals].Trim();
                _pos = equals + 1;
                properties.Add((key, ReadValue()));
            }
            switch (tag)
            {
                case "ext_resource":
                    // Dependencies are loaded with the same cache mode, so Ignore skips the cache
                    // for them too, as IgnoreDeep does in the engine, whose plain Ignore loads
                    // them with Reuse.
                    _external[attributes["id"]] = attributes["type"] == "Script"
                        ? ProjectSettings.FindScript(attributes["path"])
                        : ResourceLoader.Load(attributes["path"], null, _cacheMode);
                    break;
                case "sub_resource":
                    _internal[attributes["id"]] = Create(attributes["type"], properties);
                    break;
                case "resource":
                    main = Create(attributes.GetValueOrDefault("type", "Resource"), properties);
                    break;
            }
        }
        return main;
    }

    private Resource Create(string engineClass, List<(string Key, Variant Value)> properties)
    {
        var script = properties.Where(p => p.Key == "script").Select(p => p.Value.Obj as Type).FirstOrDefault();
        var type = script ?? typeof(GodotObject).Assembly.GetType("Godot." + engineClass);
        var resource = (Resource)Activator.CreateInstance(type);
        foreach (var (key, value) in properties.Where(p => p.Key != "script"))
            resource.Set(key, value);
        return resource;
    }

    private bool SkipSpace()
    {
        while (_pos < _text.Length && (char.IsWhiteSpace(_text[_pos]) || _text[_pos] == ';'))
        {
            if (_text[_pos] == ';')
                _pos = _text.IndexOf('\n', _pos) is var end && end < 0 ? _text.Length : end;
            else
                _pos++;
        }
        return _pos < _text.Length;
    }

    private (string Tag, Dictionary<string, string> Attributes) ReadHeader()
    {
        _pos++;
        string tag = ReadIdentifier();
        var attributes = new Dictionary<string, string>();
        while (SkipSpace() && _text[_pos] != ']')
        {
            string key = ReadIdentifier();
            _pos++;
            attributes[key] = ReadValue().AsString();
        }
        _pos++;
        return (tag, attributes);
    }

    private string ReadIdentifier()
    {
        int start = _pos;
        while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] is '_' or '/'))
            _pos++;
        return _text[start.._pos];
    }

    private Variant ReadValue()
    {
        SkipSpace();
        char c = _text[_pos];
        if (c == '"')
            return ReadString();
        if (c == '{')
        {
            var dictionary = new Collections.Dictionary();
            foreach (var (key, value) in ReadList('}', true))
                dictionary[key] = value;
            return dictionary;
        }
        if (c == '[')
            return new Collections.Array(ReadList(']', false).Select(entry => entry.Value));
        if (char.IsDigit(c) || c is '-' or '.')
        {
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] is '-' or '+' or '.'))
                _pos++;
            string number = _text[start.._pos];
            return number.IndexOfAny(['.', 'e', 'n']) < 0
                ? long.Parse(number, CultureInfo.InvariantCulture)
                : double.Parse(number, CultureInfo.InvariantCulture);
        }
        string name = ReadIdentifier();
        // A typed collection's element types are skipped, so it loads as an untyped one; the
        // engine keeps them.
        if (_text[_pos] == '[')
            _pos = _text.IndexOf(']', _pos) + 1;
        if (name is "true" or "false")
            return name == "true";
        if (name == "null")
            return default;
        var args = ReadList(')', false).Select(entry => entry.Value).ToArray();
        return name switch
        {
            "ExtResource" => Variant.FromObject(_external[args[0].AsString()]),
            "SubResource" => _internal[args[0].AsString()],
            "Vector2" => new Vector2((float)args[0], (float)args[1]),
            "Color" => new Color((float)args[0], (float)args[1], (float)args[2], (float)args[3]),
            _ => args[0],
        };
    }

    /// <summary>Reads values, or key: value pairs, separated by commas up to the closing character.</summary>
    private List<(Variant Key, Variant Value)> ReadList(char close, bool pairs)
    {
        var entries = new List<(Variant, Variant)>();
        _pos++;
        while (SkipSpace() && _text[_pos] != close)
        {
            var first = ReadValue();
            if (pairs)
            {
                SkipSpace();
                _pos++;
                entries.Add((first, ReadValue()));
            }
            else
            {
                entries.Add((default, first));
            }
            SkipSpace();
            if (_text[_pos] == ',')
                _pos++;
        }
        _pos++;
        return entries;
    }

    private string ReadString()
    {
        var text = new StringBuilder();
        for (_pos++; _text[_pos] != '"'; _pos++)
        {
            if (_text[_pos] == '\\')
                text.Append(_text[++_pos] switch { 'n' => '\n', 't' => '\t', var other => other });
            else
                text.Append(_text[_pos]);
        }
        _pos++;
        return text.ToString();
    }
}

/// <summary>
/// Writes a resource in the text format: its script, the resources its values hold, and the
/// exported members from the script's generated property list.
/// </summary>
internal sealed class TextResourceWriter
{
    private readonly List<Resource> _internal = new();
    private readonly List<string> _external = new();

    public string Write(Resource resource)
    {
        string scriptPath = resource.GetType().GetCustomAttribute<ScriptPathAttribute>()?.Path;
        if (scriptPath != null)
            _external.Add(scriptPath);
        var body = new StringBuilder("[resource]\n");
        if (scriptPath != null)
            body.Append("script = ExtResource(\"1\")\n");
        foreach (var name in StoredProperties(resource.GetType()))
            body.Append($"{name} = {WriteValue(resource.Get(name))}\n");

        var text = new StringBuilder();
        string scriptClass = scriptPath == null ? "" : $" script_class=\"{resource.GetType().Name}\"";
        text.Append($"[gd_resource type=\"{EngineClass(resource)}\"{scriptClass} load_steps={_internal.Count + _external.Count + 1} format=3]\n\n");
        for (int i = 0; i < _external.Count; i++)
            text.Append($"[ext_resource type=\"{(i == 0 && scriptPath != null ? "Script" : "Resource")}\" path=\"{_external[i]}\" id=\"{i + 1}\"]\n\n");
        for (int i = 0; i < _internal.Count; i++)
            text.Append($"[sub_resource type=\"{EngineClass(_internal[i])}\" id=\"{i + 1}\"]\n\n");
        return text.Append(body).ToString();
    }

    private static IEnumerable<string> StoredProperties(Type type)
    {
        var names = new List<string>();
        for (; type != null && type.Assembly != typeof(GodotObject).Assembly; type = type.BaseType)
        {
            var list = (List<Bridge.PropertyInfo>)type.GetMethod("GetGodotPropertyList", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.Invoke(null, null);
            names.InsertRange(0, list?.Where(p => p.Usage.HasFlag(PropertyUsageFlags.Storage)).Select(p => (string)p.Name) ?? []);
        }
        return names;
    }

    private static string EngineClass(GodotObject resource)
    {
        var type = resource.GetType();
        while (type.Assembly != typeof(GodotObject).Assembly)
            type = type.BaseType;
        return type.Name;
    }

    private string WriteValue(Variant value) => value.Obj switch
    {
        null => "null",
        bool b => b ? "true" : "false",
        long l => l.ToString(CultureInfo.InvariantCulture),
        double d => d.ToString("R", CultureInfo.InvariantCulture) is var s && s.IndexOfAny(['.', 'E', 'n']) < 0 ? s + ".0" : s,
        string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
        Vector2 v => $"Vector2({WriteValue(v.X)}, {WriteValue(v.Y)})",
        Color c => $"Color({WriteValue(c.R)}, {WriteValue(c.G)}, {WriteValue(c.B)}, {WriteValue(c.A)})",
        Resource r => Reference(r),
        System.Collections.IDictionary dictionary => Typed(dictionary, "Dictionary", "{\n" + string.Join(",\n",
            dictionary.Keys.Cast<object>().Select(key => $"{WriteValue(Variant.FromObject(key))}: {WriteValue(Variant.FromObject(dictionary[key]))}")) + "\n}"),
        System.Collections.IEnumerable items => Typed(items, "Array", "[" + string.Join(", ",
            items.Cast<object>().Select(item => WriteValue(Variant.FromObject(item)))) + "]"),
        _ => value.AsString(),
    };

    /// <summary>Wraps a generic collection's text in its element types, e.g. Dictionary[String, Variant]({...}).</summary>
    private static string Typed(object collection, string kind, string text)
    {
        var types = collection.GetType().GetGenericArguments();
        if (types.Length == 0 || types.All(type => type == typeof(Variant)))
            return text;
        return $"{kind}[{string.Join(", ", types.Select(TypeName))}]({text})";
    }

    private static string TypeName(Type type) => type switch
    {
        _ when type == typeof(string) => "String",
        _ when type == typeof(float) || type == typeof(double) => "float",
        _ when type == typeof(int) || type == typeof(long) => "int",
        _ when type == typeof(bool) => "bool",
        _ when type.IsGenericType => type.Name[..type.Name.IndexOf('`')],
        _ => type.Name,
    };

    private string Reference(Resource resource)
    {
        if (resource.ResourcePath != "" && !resource.ResourcePath.Contains("::"))
        {
            // A path already listed is added again under a new id; the engine gives each external
            // resource one id.
            _external.Add(resource.ResourcePath);
            return $"ExtResource(\"{_external.Count}\")";
        }
        if (!_internal.Contains(resource))
            _internal.Add(resource);
        return $"SubResource(\"{_internal.IndexOf(resource) + 1}\")";
    }
}
