// Stand-in for the Godot engine: tweens with their easing, timers, and animation players with method keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>Runs its property tweeners one after another, then emits finished.</summary>
public partial class Tween : RefCounted
{
    public enum TransitionType
    {
        Linear = 0,
        Sine = 1,
        Back = 10
    }

    public enum EaseType
    {
        In,
        Out,
        InOut
    }

    public enum TweenPauseMode
    {
        Bound,
        Stop,
        Process
    }

    public class SignalName
    {
        public static readonly StringName Finished = "finished";
    }

    private readonly Node _boundNode;
    private readonly List<PropertyTweener> _tweeners = new();
    private int _current;

    internal Tween(Node boundNode) { _boundNode = boundNode; }

    internal TransitionType Trans { get; private set; } = TransitionType.Linear;
    internal EaseType Ease { get; private set; } = EaseType.InOut;

    public Tween SetTrans(TransitionType trans)
    {
        Trans = trans;
        return this;
    }

    public Tween SetEase(EaseType ease)
    {
        Ease = ease;
        return this;
    }

    /// <summary>
    /// The mode is ignored here; in Godot it decides whether the tween runs while the tree is
    /// paused.
    /// </summary>
    public Tween SetPauseMode(TweenPauseMode mode) => this;

    /// <summary>
    /// Does nothing here, while Godot's Play resumes a paused or stopped tween.
    /// </summary>
    public void Play() { }

    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration)
    {
        var tweener = new PropertyTweener(this, @object, property, finalVal, duration);
        _tweeners.Add(tweener);
        return tweener;
    }

    // False once the tween has finished, or died with its node or target.
    internal bool Step(double delta)
    {
        if (_boundNode != null && !IsInstanceValid(_boundNode)) return false;
        for (; _current < _tweeners.Count; _current++)
        {
            if (!IsInstanceValid(_tweeners[_current].Target)) return false;
            delta = _tweeners[_current].Step(delta);
            if (delta < 0) return true;
        }
        EmitSignal(SignalName.Finished);
        return false;
    }

    internal float Apply(double t)
    {
        float x = (float)t;
        return Ease switch
        {
            EaseType.In => In(x),
            EaseType.Out => 1 - In(1 - x),
            _ => x < 0.5f ? In(2 * x) / 2 : 1 - In(2 - 2 * x) / 2
        };
    }

    private float In(float x) => Trans switch
    {
        TransitionType.Sine => 1 - MathF.Cos(x * MathF.PI / 2),
        TransitionType.Back => 2.70158f * x * x * x - 1.70158f * x * x,
        _ => x
    };
}

/// <summary>Moves a property, or one axis of it ("position:x"), from its value at the start to the final value.</summary>
public partial class PropertyTweener : RefCounted
{
    private readonly Tween _tween;
    private readonly string _property;
    private readonly string _axis;
    private readonly Variant _final;
    private readonly double _duration;
    private double _elapsed;
    private Variant? _initial;

    internal PropertyTweener(Tween tween, GodotObject target, string property, Variant finalVal, double duration)
    {
        _tween = tween;
        Target = target;
        var parts = property.Split(':');
        _property = parts[0];
        _axis = parts.Length > 1 ? parts[1] : null;
        _final = finalVal;
        _duration = duration;
    }

    internal GodotObject Target { get; }

    public PropertyTweener FromCurrent()
    {
        _initial = Read();
        return this;
    }

    // Returns the time left over once done, else -1.
    internal double Step(double delta)
    {
        _initial ??= Read();
        _elapsed += delta;
        float k = _tween.Apply(_duration <= 0 ? 1 : Math.Min(_elapsed / _duration, 1));
        object from = _initial.Value.Obj, to = _final.Obj;
        // Only Vector3 and number values are interpolated here; Godot tweens any type it can
        // interpolate.
        Write(from is Vector3 a && to is Vector3 b
            ? a.Lerp(b, k)
            : Convert.ToDouble(from) + (Convert.ToDouble(to) - Convert.ToDouble(from)) * k);
        return _elapsed >= _duration ? _elapsed - _duration : -1;
    }

    private Variant Read()
    {
        var value = Target.Get(_property);
        return _axis == null ? value : Axis((Vector3)value.Obj);
    }

    private float Axis(Vector3 v) => _axis switch { "x" => v.X, "y" => v.Y, _ => v.Z };

    private void Write(object value)
    {
        if (_axis == null)
        {
            Target.Set(_property, Variant.From(value));
            return;
        }
        var v = (Vector3)Target.Get(_property).Obj;
        float f = Convert.ToSingle(value);
        v = _axis switch { "x" => v with { X = f }, "y" => v with { Y = f }, _ => v with { Z = f } };
        Target.Set(_property, v);
    }
}

public partial class Timer : Node
{
    public class SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }

    public double WaitTime { get; set; } = 1.0;
    public bool OneShot { get; set; }
    public double TimeLeft { get; private set; }

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        TimeLeft = WaitTime;
    }

    internal override void InternalProcess(double delta)
    {
        if (TimeLeft <= 0) return;
        TimeLeft -= delta;
        if (TimeLeft > 0) return;
        TimeLeft = OneShot ? 0 : TimeLeft + WaitTime;
        EmitSignal(SignalName.Timeout);
    }
}

/// <summary>An animation: its length and its method-call keys.</summary>
public partial class Animation : Resource
{
    public enum TrackType
    {
        Method = 5
    }

    private int _trackCount;

    public float Length { get; set; } = 1f;
    internal List<(double Time, string Method, Variant[] Args)> Keys { get; } = new();

    /// <summary>
    /// Type and position are ignored: every key of every track lands in one list, and only method
    /// keys exist.
    /// </summary>
    public int AddTrack(TrackType type, int atPosition = -1) => _trackCount++;

    // A method key is a dictionary with "method" and "args".
    public int TrackInsertKey(int trackIdx, double time, Variant key, float transition = 1f)
    {
        var d = (Collections.Dictionary)key.Obj;
        Keys.Add((time, d["method"].Obj.ToString(), d.TryGetValue("args", out var args) ? ((Collections.Array)args.Obj).ToArray() : System.Array.Empty<Variant>()));
        Keys.Sort((a, b) => a.Time.CompareTo(b.Time));
        // trackIdx and transition are ignored, and the returned last index need not be where the
        // sort put the new key, unlike Godot, which returns the inserted key's index.
        return Keys.Count - 1;
    }
}

public partial class AnimationLibrary : Resource
{
    internal Dictionary<string, Animation> Animations { get; } = new();

    public Error AddAnimation(StringName name, Animation animation)
    {
        Animations[name] = animation;
        return Error.Ok;
    }
}

public partial class AnimationMixer : Node
{
    internal Dictionary<string, Animation> Animations { get; } = new();

    public Error AddAnimationLibrary(StringName name, AnimationLibrary library)
    {
        foreach (var (key, animation) in library.Animations) Animations[name == "" ? key : $"{name}/{key}"] = animation;
        return Error.Ok;
    }
}

/// <summary>Plays one animation at a time; its method keys are called on the player's parent as they are passed.</summary>
public partial class AnimationPlayer : AnimationMixer
{
    private Animation _animation;
    private double _position;
    private float _speed = 1f;
    private bool _playing;

    public StringName Autoplay { get; set; } = "";
    public StringName CurrentAnimation { get; private set; } = "";

    public bool IsPlaying() => _playing;

    public override void _Ready()
    {
        if (Autoplay != "") Play(Autoplay);
    }

    /// <summary>
    /// customBlend and fromEnd are ignored here.
    /// </summary>
    public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false)
    {
        if (name == null || name == "") name = CurrentAnimation;
        if (!Animations.TryGetValue(name, out var animation))
        {
            GD.PrintErr($"Animation not found: {name}");
            return;
        }
        if (animation != _animation || _position >= animation.Length) _position = 0;
        _animation = animation;
        CurrentAnimation = name;
        _speed = customSpeed;
        _playing = true;
    }

    public void Stop(bool keepState = false)
    {
        _playing = false;
        if (!keepState) _position = 0;
    }

    internal override void InternalProcess(double delta)
    {
        if (!_playing) return;
        double from = _position, to = _position + delta * _speed;
        bool ended = to >= _animation.Length;
        var keys = _animation.Keys.Where(k => k.Time >= from && (k.Time < to || ended && k.Time <= _animation.Length)).ToList();
        _position = ended ? _animation.Length : to;
        _playing = !ended;
        // Keys are always called on the parent here; in Godot the track's path, taken from the
        // root node, picks the target.
        var target = GetParent();
        foreach (var key in keys) new Callable(target, key.Method).Call(key.Args);
    }
}
