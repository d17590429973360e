// Stand-in for the Godot engine: Tween, Timer and SceneTreeTimer. Easing and transitions are
// accepted and every tween runs linear.
namespace Godot;

/// <summary>
/// Runs its tweeners in steps: a tweener joins the step before it when the tween is parallel,
/// else starts a new one. A step ends when all its tweeners end.
/// </summary>
public partial class Tween : RefCounted
{
    public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }
    public enum EaseType { In, Out, InOut, OutIn }

    public new class SignalName : RefCounted.SignalName
    {
        /// <summary>
        /// Only finished is declared here; the engine's Tween also has step_finished and
        /// loop_finished, which this stub never emits.
        /// </summary>
        public static readonly StringName Finished = "finished";
    }

    private readonly Node _bound;
    private readonly List<List<Tweener>> _steps = new();
    private bool _defaultParallel, _parallelEnabled, _ignoreTimeScale, _started, _dead;
    private int _loops = 1, _loopsDone, _current;

    internal Tween(Node bound) { _bound = bound; }

    public event Action Finished
    {
        add => Connect(SignalName.Finished, Callable.From(value));
        remove => Disconnect(SignalName.Finished, Callable.From(value));
    }

    private T Append<T>(T tweener) where T : Tweener
    {
        if (!_parallelEnabled || _steps.Count == 0)
            _steps.Add(new List<Tweener>());
        _steps[^1].Add(tweener);
        _parallelEnabled = _defaultParallel;
        return tweener;
    }

    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration)
        => Append(new PropertyTweener(@object, property, finalVal, duration));
    public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener(time));
    public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));
    public MethodTweener TweenMethod(Callable method, Variant from, Variant to, double duration)
        => Append(new MethodTweener(method, from, to, duration));

    public Tween SetParallel(bool parallel = true)
    {
        _defaultParallel = _parallelEnabled = parallel;
        return this;
    }

    public Tween Chain()
    {
        _parallelEnabled = false;
        return this;
    }

    /// <summary>0 or less repeats forever.</summary>
    public Tween SetLoops(int loops = 0)
    {
        _loops = loops;
        return this;
    }

    public Tween SetIgnoreTimeScale(bool ignore = true)
    {
        _ignoreTimeScale = ignore;
        return this;
    }

    public Tween SetEase(EaseType ease) => this;
    public Tween SetTrans(TransitionType trans) => this;
    public void Kill() => _dead = true;

    /// <summary>Runs the tween for one frame; false once it has ended or was killed.</summary>
    internal bool Step(double realDelta, double scaledDelta)
    {
        if (_dead || _bound.Freed)
            return false;
        if (!_bound.IsInsideTree())
            return true;
        if (!_started)
        {
            if (_steps.Count == 0)
                return false;
            _started = true;
            StartStep();
        }
        double delta = _ignoreTimeScale ? realDelta : scaledDelta;
        double initial = delta;
        while (delta > 0)
        {
            double left = delta;
            bool active = false;
            foreach (var tweener in _steps[_current])
            {
                double rest = delta;
                active |= tweener.Step(ref rest);
                left = Math.Min(left, rest);
                if (_dead)
                    return false;
            }
            delta = left;
            if (active)
                break;
            if (++_current == _steps.Count)
            {
                if (++_loopsDone == _loops)
                {
                    _dead = true;
                    EmitSignal(SignalName.Finished);
                    return false;
                }
                _current = 0;
                if (_loops <= 0 && delta == initial)
                    break;
            }
            StartStep();
        }
        return true;
    }

    private void StartStep()
    {
        foreach (var tweener in _steps[_current])
            tweener.Start();
    }
}

public abstract partial class Tweener : RefCounted
{
    internal double Duration;
    private double _elapsed;
    private bool _finished;

    internal virtual void Start()
    {
        _elapsed = 0;
        _finished = false;
    }

    /// <summary>Advances by delta; delta is left with what remains after the end. True while running.</summary>
    internal bool Step(ref double delta)
    {
        if (_finished)
            return false;
        _elapsed += delta;
        if (_elapsed < Duration)
        {
            Apply(_elapsed / Duration);
            delta = 0;
            return true;
        }
        _finished = true;
        Apply(1);
        delta = _elapsed - Duration;
        return false;
    }

    protected abstract void Apply(double weight);

    internal static Variant Interpolate(Variant from, Variant to, double weight)
    {
        float w = (float)weight;
        return to.VariantType switch
        {
            Variant.Type.Int => (long)Math.Round((double)from + ((double)to - (double)from) * weight),
            Variant.Type.Float => (double)from + ((double)to - (double)from) * weight,
            Variant.Type.Vector2 => (Vector2)from + ((Vector2)to - (Vector2)from) * w,
            Variant.Type.Color => Lerp((Color)from, (Color)to, w),
            _ => weight < 1 ? from : to,
        };
    }

    private static Color Lerp(Color a, Color b, float w)
        => new(a.R + (b.R - a.R) * w, a.G + (b.G - a.G) * w, a.B + (b.B - a.B) * w, a.A + (b.A - a.A) * w);
}

public partial class PropertyTweener : Tweener
{
    private readonly GodotObject _object;
    private readonly string _property;
    private readonly Variant _final;
    private Variant _initial;
    private bool _hasFrom;

    internal PropertyTweener(GodotObject @object, string property, Variant finalVal, double duration)
    {
        _object = @object;
        _property = property;
        _final = finalVal;
        Duration = duration;
    }

    public PropertyTweener From(Variant value)
    {
        _initial = value;
        _hasFrom = true;
        return this;
    }

    public PropertyTweener SetEase(Tween.EaseType ease) => this;
    public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

    internal override void Start()
    {
        base.Start();
        if (!_hasFrom)
            _initial = _object.Get(_property);
    }

    protected override void Apply(double weight) => _object.Set(_property, Interpolate(_initial, _final, weight));
}

public partial class IntervalTweener : Tweener
{
    internal IntervalTweener(double time) { Duration = time; }
    protected override void Apply(double weight) { }
}

public partial class CallbackTweener : Tweener
{
    private readonly Callable _callback;
    internal CallbackTweener(Callable callback) { _callback = callback; }

    protected override void Apply(double weight) => Guard(() => _callback.Call());
}

public partial class MethodTweener : Tweener
{
    private readonly Callable _method;
    private readonly Variant _from, _to;

    internal MethodTweener(Callable method, Variant from, Variant to, double duration)
    {
        _method = method;
        _from = from;
        _to = to;
        Duration = duration;
    }

    protected override void Apply(double weight) => Guard(() => _method.Call(Interpolate(_from, _to, weight)));
}

/// <summary>Counts down in time-scaled frames and emits timeout at zero.</summary>
public partial class Timer : Node
{
    public new class SignalName : Node.SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }

    private double _timeLeft;
    private bool _running;

    public double WaitTime { get; set; } = 1;
    public bool OneShot { get; set; }

    public event Action Timeout
    {
        add => Connect(SignalName.Timeout, Callable.From(value));
        remove => Disconnect(SignalName.Timeout, Callable.From(value));
    }

    /// <summary>
    /// Nothing here checks that the timer is in the scene tree, unlike the engine, which refuses
    /// with an error to start a timer outside the tree.
    /// </summary>
    public void Start(double timeSec = -1)
    {
        if (timeSec > 0)
            WaitTime = timeSec;
        _timeLeft = WaitTime;
        _running = true;
    }

    public void Stop() => _running = false;
    public bool IsStopped() => !_running;

    internal override void EngineProcess(double delta)
    {
        if (!_running || (_timeLeft -= delta) > 0)
            return;
        if (OneShot)
            _running = false;
        else
            _timeLeft += WaitTime;
        EmitSignal(SignalName.Timeout);
    }
}

public partial class SceneTreeTimer : RefCounted
{
    public new class SignalName : RefCounted.SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }

    internal readonly bool IgnoreTimeScale;

    /// <summary>
    /// Only the timer itself sets TimeLeft here, whereas the engine's time_left can be set by
    /// callers to lengthen or shorten the wait.
    /// </summary>
    public double TimeLeft { get; private set; }

    internal SceneTreeTimer(double timeSec, bool ignoreTimeScale)
    {
        TimeLeft = timeSec;
        IgnoreTimeScale = ignoreTimeScale;
    }

    /// <summary>True once the timer has run out and emitted timeout.</summary>
    internal bool Step(double delta)
    {
        if ((TimeLeft -= delta) > 0)
            return false;
        TimeLeft = 0;
        EmitSignal(SignalName.Timeout);
        return true;
    }
}
