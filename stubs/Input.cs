// Stand-in for the Godot engine: input events, the input map with its actions, and what is held.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// Only these five keys, numbered from 0; Godot's Key covers the whole keyboard with other values.
/// </summary>
public enum Key
{
    Left,
    Up,
    Right,
    Down,
    F
}

public enum JoyAxis
{
    LeftX,
    LeftY
}

public enum JoyButton
{
    A
}

public partial class InputEvent : Resource
{
    public int Device { get; set; }

    public virtual bool IsPressed() => false;

    public virtual bool IsEcho() => false;

    /// <summary>
    /// exactMatch is ignored here; in Godot it makes extra modifiers, or the wrong stick direction,
    /// prevent a match.
    /// </summary>
    public bool IsAction(StringName action, bool exactMatch = false) => InputMap.Match(this, action, out _, out _);

    public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) =>
        InputMap.Match(this, action, out bool pressed, out _) && pressed && (allowEcho || !IsEcho());

    // Whether this event is the same input as one of an action's events, and how far it presses it.
    internal virtual bool Matches(InputEvent actionEvent, float deadzone, out bool pressed, out float rawStrength)
    {
        pressed = IsPressed();
        rawStrength = pressed ? 1f : 0f;
        return false;
    }
}

public partial class InputEventKey : InputEvent
{
    public Key Keycode { get; set; }
    public bool Pressed { get; set; }
    public bool Echo { get; set; }

    public override bool IsPressed() => Pressed;

    public override bool IsEcho() => Echo;

    internal override bool Matches(InputEvent actionEvent, float deadzone, out bool pressed, out float rawStrength) =>
        base.Matches(actionEvent, deadzone, out pressed, out rawStrength) || actionEvent is InputEventKey k && k.Keycode == Keycode;
}

public partial class InputEventJoypadButton : InputEvent
{
    public JoyButton ButtonIndex { get; set; }
    public bool Pressed { get; set; }

    public override bool IsPressed() => Pressed;

    internal override bool Matches(InputEvent actionEvent, float deadzone, out bool pressed, out float rawStrength) =>
        base.Matches(actionEvent, deadzone, out pressed, out rawStrength) || actionEvent is InputEventJoypadButton b && b.ButtonIndex == ButtonIndex;
}

/// <summary>Matches an action on the same axis in either direction; presses it only in the action's direction past the dead zone.</summary>
public partial class InputEventJoypadMotion : InputEvent
{
    public JoyAxis Axis { get; set; }
    public float AxisValue { get; set; }

    internal override bool Matches(InputEvent actionEvent, float deadzone, out bool pressed, out float rawStrength)
    {
        pressed = false;
        rawStrength = 0;
        if (actionEvent is not InputEventJoypadMotion m || m.Axis != Axis) return false;
        bool sameDirection = AxisValue == 0 || (AxisValue < 0) == (m.AxisValue < 0);
        rawStrength = sameDirection ? System.Math.Abs(AxisValue) : 0;
        pressed = sameDirection && rawStrength >= deadzone;
        return true;
    }
}

public static class InputMap
{
    private static readonly Dictionary<string, (float Deadzone, List<InputEvent> Events)> _actions = new();

    /// <summary>
    /// Adding an action that exists replaces it and drops its events; Godot refuses with an error.
    /// </summary>
    public static void AddAction(StringName action, float deadzone = 0.5f) => _actions[action] = (deadzone, new List<InputEvent>());

    public static void ActionAddEvent(StringName action, InputEvent @event) => _actions[action].Events.Add(@event);

    public static float ActionGetDeadzone(StringName action) => _actions[action].Deadzone;

    internal static IEnumerable<string> Actions => _actions.Keys;

    internal static bool Match(InputEvent @event, string action, out bool pressed, out float rawStrength)
    {
        pressed = false;
        rawStrength = 0;
        if (!_actions.TryGetValue(action, out var entry)) return false;
        foreach (var actionEvent in entry.Events)
            if (@event.Matches(actionEvent, entry.Deadzone, out pressed, out rawStrength)) return true;
        return false;
    }

    // The project's default actions: ui_left/right/up/down on the arrow keys and the left stick.
    internal static void Reset()
    {
        // Godot's built-in ui_ actions are many more and also bind the d-pad.
        _actions.Clear();
        Add("ui_left", Key.Left, JoyAxis.LeftX, -1);
        Add("ui_right", Key.Right, JoyAxis.LeftX, 1);
        Add("ui_up", Key.Up, JoyAxis.LeftY, -1);
        Add("ui_down", Key.Down, JoyAxis.LeftY, 1);
    }

    private static void Add(string action, Key key, JoyAxis axis, float direction)
    {
        AddAction(action);
        ActionAddEvent(action, new InputEventKey { Keycode = key });
        ActionAddEvent(action, new InputEventJoypadMotion { Axis = axis, AxisValue = direction });
    }
}

public static class Input
{
    private static readonly Dictionary<string, (bool Pressed, float RawStrength)> _actions = new();
    private static readonly Dictionary<(int, JoyAxis), float> _axes = new();

    internal static void Reset()
    {
        _actions.Clear();
        _axes.Clear();
        InputMap.Reset();
    }

    // Updates what is held, then sends the event to the nodes' _Input.
    public static void ParseInputEvent(InputEvent @event)
    {
        if (@event is InputEventJoypadMotion motion) _axes[(motion.Device, motion.Axis)] = motion.AxisValue;
        foreach (string action in InputMap.Actions.ToList())
            if (InputMap.Match(@event, action, out bool pressed, out float rawStrength)) _actions[action] = (pressed, rawStrength);
        SceneTree.Current?.DispatchInput(@event);
    }

    public static bool IsActionPressed(StringName action, bool exactMatch = false) => _actions.TryGetValue(action, out var s) && s.Pressed;

    public static float GetActionRawStrength(StringName action, bool exactMatch = false) => _actions.TryGetValue(action, out var s) ? s.RawStrength : 0;

    public static float GetJoyAxis(int device, JoyAxis axis) => _axes.GetValueOrDefault((device, axis));

    public static Vector2 GetVector(StringName negativeX, StringName positiveX, StringName negativeY, StringName positiveY, float deadzone = -1f)
    {
        var v = new Vector2(GetActionRawStrength(positiveX) - GetActionRawStrength(negativeX), GetActionRawStrength(positiveY) - GetActionRawStrength(negativeY));
        if (deadzone < 0)
            deadzone = new[] { negativeX, positiveX, negativeY, positiveY }.Average(a => InputMap.ActionGetDeadzone(a));
        float length = v.Length();
        if (length <= deadzone) return Vector2.Zero;
        return length > 1 ? v / length : v * (Mathf.InverseLerp(deadzone, 1, length) / length);
    }
}
