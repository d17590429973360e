// Stand-in for the Godot engine: audio, of which nothing is heard. Players keep a playback
// position that real time advances, and finish at the end of their stream.
namespace Godot;

public partial class AudioStream : Resource
{
    /// <summary>Length in seconds; 0 for streams without an end.</summary>
    internal virtual double Length => 0;
}

public partial class AudioStreamWav : AudioStream
{
    public enum FormatEnum { Format8Bits = 0, Format16Bits = 1, ImaAdpcm = 2, Qoa = 3 }

    public byte[] Data { get; set; } = [];
    public FormatEnum Format { get; set; }
    public int MixRate { get; set; } = 44100;

    /// <summary>
    /// This stub counts the data as mono samples of one or two bytes; Godot also accounts for
    /// stereo and for the compressed formats.
    /// </summary>
    internal override double Length
        => Data.Length / (double)((Format == FormatEnum.Format16Bits ? 2 : 1) ) / MixRate;
}

public partial class AudioStreamPolyphonic : AudioStream
{
    public int Polyphony { get; set; } = 32;
}

public partial class AudioStreamPlayback : RefCounted { }

public partial class AudioStreamPlaybackPolyphonic : AudioStreamPlayback
{
    private readonly Dictionary<long, float> _volumes = new();
    private long _lastId;

    /// <summary>
    /// This stub always gives a new id, whatever Polyphony is; Godot returns an invalid id once all
    /// its voices are in use.
    /// </summary>
    public long PlayStream(AudioStream stream, float fromOffset = 0, float volumeDb = 0, float pitchScale = 1,
        AudioServer.PlaybackType playbackType = AudioServer.PlaybackType.Default, StringName bus = null)
    {
        _volumes[++_lastId] = volumeDb;
        return _lastId;
    }

    public void SetStreamVolume(long stream, float volumeDb)
    {
        if (_volumes.ContainsKey(stream))
            _volumes[stream] = volumeDb;
    }

    public void StopStream(long stream) => _volumes.Remove(stream);
}

public partial class AudioStreamPlayer2D : Node2D
{
    public new class SignalName : Node2D.SignalName
    {
        public static readonly StringName Finished = "finished";
    }

    private double _position;
    private AudioStreamPlayback _playback;

    public AudioStream Stream { get; set; }
    public float VolumeDb { get; set; }
    public float PitchScale { get; set; } = 1;
    public bool Playing { get; private set; }

    public event Action Finished
    {
        add => Connect(SignalName.Finished, Callable.From(value));
        remove => Disconnect(SignalName.Finished, Callable.From(value));
    }

    public void Play(float fromPosition = 0)
    {
        if (Stream == null)
            return;
        _position = fromPosition;
        _playback = Stream is AudioStreamPolyphonic ? new AudioStreamPlaybackPolyphonic() : new AudioStreamPlayback();
        Playing = true;
    }

    public void Stop()
    {
        Playing = false;
        _position = 0;
    }

    public float GetPlaybackPosition() => (float)_position;
    public AudioStreamPlayback GetStreamPlayback() => _playback;

    internal override void EngineProcess(double delta)
    {
        if (!Playing || Stream.Length <= 0)
            return;
        _position += SceneTree.Current.RealDeltaTime * PitchScale;
        if (_position < Stream.Length)
            return;
        Stop();
        EmitSignal(SignalName.Finished);
    }
}

public partial class AudioEffect : Resource { }
public partial class AudioEffectReverb : AudioEffect { }
public partial class AudioEffectDelay : AudioEffect { }

public static class AudioServer
{
    public enum PlaybackType { Default = 0 }

    private static readonly Dictionary<int, List<AudioEffect>> _busEffects = new();

    private static List<AudioEffect> Effects(int busIdx)
        => _busEffects.TryGetValue(busIdx, out var effects) ? effects : _busEffects[busIdx] = new List<AudioEffect>();

    public static void AddBusEffect(int busIdx, AudioEffect effect, int atPosition = -1)
    {
        var effects = Effects(busIdx);
        effects.Insert(atPosition < 0 ? effects.Count : atPosition, effect);
    }

    public static void RemoveBusEffect(int busIdx, int effectIdx) => Effects(busIdx).RemoveAt(effectIdx);
    public static int GetBusEffectCount(int busIdx) => Effects(busIdx).Count;
}
