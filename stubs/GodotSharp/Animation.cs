// Stand-in for the Godot engine: AnimationPlayer, AnimationLibrary and Animation. Time runs and
// tracks are stored, but tracks are not applied to nodes.
namespace Godot;

public partial class Animation : Resource
{
    public enum TrackType { Value = 0 }
    public enum LoopModeEnum { None = 0, Linear = 1, Pingpong = 2 }

    private readonly List<(NodePath Path, List<(double Time, Variant Value)> Keys)> _tracks = new();

    public float Length { get; set; } = 1;
    public LoopModeEnum LoopMode { get; set; }

    /// <summary>
    /// This stub always appends, ignoring type and atPosition; Godot inserts the track at
    /// atPosition when it is given.
    /// </summary>
    public int AddTrack(TrackType type, int atPosition = -1)
    {
        _tracks.Add((new NodePath(""), new List<(double, Variant)>()));
        return _tracks.Count - 1;
    }

    public int GetTrackCount() => _tracks.Count;
    public NodePath TrackGetPath(int trackIdx) => _tracks[trackIdx].Path;
    public void TrackSetPath(int trackIdx, NodePath path) => _tracks[trackIdx] = (path, _tracks[trackIdx].Keys);

    public int TrackInsertKey(int trackIdx, double time, Variant key, float transition = 1)
    {
        var keys = _tracks[trackIdx].Keys;
        keys.Add((time, key));
        keys.Sort((a, b) => a.Time.CompareTo(b.Time));
        return keys.FindIndex(k => k.Time == time);
    }

    public void TrackSetKeyValue(int trackIdx, int key, Variant value)
    {
        var keys = _tracks[trackIdx].Keys;
        keys[key] = (keys[key].Time, value);
    }
}

public partial class AnimationLibrary : Resource
{
    internal readonly Dictionary<string, Animation> Animations = new();

    public Error AddAnimation(StringName name, Animation animation)
    {
        Animations[name] = animation;
        return Error.Ok;
    }
}

public partial class AnimationMixer : Node
{
    private readonly Dictionary<string, AnimationLibrary> _libraries = new();

    public Error AddAnimationLibrary(StringName name, AnimationLibrary library)
    {
        _libraries[name] = library;
        return Error.Ok;
    }

    /// <summary>Animation names, prefixed with their library's name unless it is the default "".</summary>
    public string[] GetAnimationList()
        => _libraries.SelectMany(library => library.Value.Animations.Keys
            .Select(name => library.Key == "" ? name : library.Key + "/" + name)).ToArray();

    public Animation GetAnimation(StringName name)
    {
        string text = name;
        int slash = text.IndexOf('/');
        string library = slash < 0 ? "" : text[..slash];
        return _libraries.TryGetValue(library, out var found) ? found.Animations.GetValueOrDefault(text[(slash + 1)..]) : null;
    }
}

/// <summary>Plays one animation at a time: a non-looping one ends after its length.</summary>
public partial class AnimationPlayer : AnimationMixer
{
    private string _current = "";
    private double _position, _sectionStart, _sectionEnd = -1;
    private bool _playing;

    /// <summary>
    /// customSpeed, customBlend and fromEnd are ignored here, so every animation runs forward at
    /// normal speed; Godot applies them.
    /// </summary>
    public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false)
    {
        string next = string.IsNullOrEmpty(name) ? _current : name;
        if (GetAnimation(next) == null)
        {
            GD.PrintErr($"Animation not found: {next}");
            return;
        }
        if (next != _current || !_playing)
            _position = _sectionStart = 0;
        _sectionEnd = -1;
        _current = next;
        _playing = true;
    }

    public void Stop(bool keepState = false)
    {
        _playing = false;
        _position = 0;
    }

    public bool IsPlaying() => _playing;
    public string GetCurrentAnimation() => _playing ? _current : "";
    public double GetCurrentAnimationLength() => _playing ? GetAnimation(_current).Length : 0;
    public double GetCurrentAnimationPosition() => _position;

    /// <summary>Plays only between startTime and endTime; -1 leaves that end at the animation's.</summary>
    public void SetSection(double startTime = -1, double endTime = -1)
    {
        _sectionStart = Math.Max(startTime, 0);
        _sectionEnd = endTime;
        _position = Math.Max(_position, _sectionStart);
    }

    internal override void EngineProcess(double delta)
    {
        if (!_playing)
            return;
        var animation = GetAnimation(_current);
        double end = _sectionEnd < 0 ? animation.Length : Math.Min(_sectionEnd, animation.Length);
        _position += delta;
        if (_position < end)
            return;
        // Pingpong is treated like Linear here and wraps back to the section start; Godot plays a
        // pingpong animation back from the end.
        if (animation.LoopMode == Animation.LoopModeEnum.None)
            _playing = false;
        else
            _position = _sectionStart + (_position - end) % Math.Max(end - _sectionStart, 1e-6);
    }
}
