// Stand-in for the Godot engine: collision objects and their overlap signals, and the on-screen notifier.
// No physics solving: bodies move where they are put, and enabled sphere shapes are checked for overlaps.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public partial class CollisionObject3D : Node3D
{
    public uint CollisionLayer { get; set; } = 1;
    public uint CollisionMask { get; set; } = 1;

    /// <summary>
    /// Layer numbers outside 1 to 32 are not checked here, though Godot reports an error for them.
    /// This shift wraps its count, so layer number 0 reads layer 32.
    /// </summary>
    public bool GetCollisionLayerValue(int layerNumber) => (CollisionLayer & (1u << (layerNumber - 1))) != 0;

    // Whether this object reports overlaps with the other, once the other is on a layer of its mask.
    internal virtual bool Detects(CollisionObject3D other) => false;

    internal virtual void OnOverlap(CollisionObject3D other, bool entered) { }

    internal List<(Vector3 Center, float Radius)> Spheres() => GetChildren().OfType<CollisionShape3D>()
        .Where(s => !s.Disabled && s.Shape is SphereShape3D).Select(s => (s.GlobalPosition, ((SphereShape3D)s.Shape).Radius)).ToList();
}

public partial class CollisionShape3D : Node3D
{
    public Shape3D Shape { get; set; }
    public bool Disabled { get; set; }
}

public partial class Shape3D : Resource
{
}

public partial class SphereShape3D : Shape3D
{
    public float Radius { get; set; } = 0.5f;
}

public partial class Area3D : CollisionObject3D
{
    public delegate void AreaEnteredEventHandler(Area3D area);
    public delegate void BodyEnteredEventHandler(Node3D body);

    public class SignalName
    {
        public static readonly StringName AreaEntered = "area_entered";
        public static readonly StringName AreaExited = "area_exited";
        public static readonly StringName BodyEntered = "body_entered";
        public static readonly StringName BodyExited = "body_exited";
    }

    public event AreaEnteredEventHandler AreaEntered
    {
        add => Connect(SignalName.AreaEntered, Callable.FromDelegate(value));
        remove => Disconnect(SignalName.AreaEntered, Callable.FromDelegate(value));
    }

    public event BodyEnteredEventHandler BodyEntered
    {
        add => Connect(SignalName.BodyEntered, Callable.FromDelegate(value));
        remove => Disconnect(SignalName.BodyEntered, Callable.FromDelegate(value));
    }

    internal override bool Detects(CollisionObject3D other) => other is Area3D or PhysicsBody3D;

    internal override void OnOverlap(CollisionObject3D other, bool entered) => EmitSignal(other is Area3D
        ? (entered ? SignalName.AreaEntered : SignalName.AreaExited)
        : (entered ? SignalName.BodyEntered : SignalName.BodyExited), other);
}

public partial class KinematicCollision3D : RefCounted
{
}

public partial class PhysicsBody3D : CollisionObject3D
{
    // Moves by the motion in global space; nothing stops it.
    public KinematicCollision3D MoveAndCollide(Vector3 motion, bool testOnly = false, float safeMargin = 0.001f,
        bool recoveryAsCollision = false, int maxCollisions = 1)
    {
        // Always returns null, even when the motion passes through another body. Godot stops the
        // body at the first contact and returns that collision.
        if (!testOnly) GlobalPosition += motion;
        return null;
    }
}

public partial class CharacterBody3D : PhysicsBody3D
{
    public Vector3 Velocity { get; set; }
}

public partial class StaticBody3D : PhysicsBody3D
{
}

/// <summary>No gravity and no solving; with ContactMonitor on, it reports the bodies it touches.</summary>
public partial class RigidBody3D : PhysicsBody3D
{
    public class SignalName
    {
        public static readonly StringName BodyEntered = "body_entered";
        public static readonly StringName BodyExited = "body_exited";
    }

    public bool Sleeping { get; set; }
    public bool ContactMonitor { get; set; }

    /// <summary>
    /// Only ContactMonitor is checked here. Godot also needs MaxContactsReported above zero before
    /// a rigid body reports contacts.
    /// </summary>
    internal override bool Detects(CollisionObject3D other) => ContactMonitor && other is PhysicsBody3D;

    internal override void OnOverlap(CollisionObject3D other, bool entered) =>
        EmitSignal(entered ? SignalName.BodyEntered : SignalName.BodyExited, other);
}

/// <summary>On screen while its position, seen from the camera, lies in the camera's Size high, 16:9 wide box.</summary>
public partial class VisibleOnScreenNotifier3D : Node3D
{
    public delegate void ScreenEnteredEventHandler();
    public delegate void ScreenExitedEventHandler();

    public class SignalName
    {
        public static readonly StringName ScreenEntered = "screen_entered";
        public static readonly StringName ScreenExited = "screen_exited";
    }

    private bool _onScreen;

    public event ScreenEnteredEventHandler ScreenEntered
    {
        add => Connect(SignalName.ScreenEntered, Callable.FromDelegate(value));
        remove => Disconnect(SignalName.ScreenEntered, Callable.FromDelegate(value));
    }

    public event ScreenExitedEventHandler ScreenExited
    {
        add => Connect(SignalName.ScreenExited, Callable.FromDelegate(value));
        remove => Disconnect(SignalName.ScreenExited, Callable.FromDelegate(value));
    }

    public bool IsOnScreen() => _onScreen;

    internal void Check(Camera3D camera)
    {
        var p = camera.GlobalTransform.AffineInverse() * GlobalPosition;
        float half = camera.Size / 2;
        bool onScreen = System.Math.Abs(p.Y) <= half && System.Math.Abs(p.X) <= half * 16 / 9;
        if (onScreen == _onScreen) return;
        _onScreen = onScreen;
        EmitSignal(onScreen ? SignalName.ScreenEntered : SignalName.ScreenExited);
    }
}

public partial class SceneTree
{
    // (the object that reports, the other) for each overlap seen at the last check.
    private HashSet<(CollisionObject3D, CollisionObject3D)> _overlaps = new();

    internal void CheckOverlaps()
    {
        var objects = ActiveNodes().OfType<CollisionObject3D>().ToList();
        var spheres = objects.ToDictionary(o => o, o => o.Spheres());
        var now = new HashSet<(CollisionObject3D, CollisionObject3D)>();
        foreach (var a in objects)
            foreach (var b in objects)
                if (a != b && (a.CollisionMask & b.CollisionLayer) != 0 && a.Detects(b) && spheres[a].Any(s => spheres[b].Any(t => s.Center.DistanceTo(t.Center) <= s.Radius + t.Radius)))
                    now.Add((a, b));
        var before = _overlaps;
        _overlaps = now;
        foreach (var (a, b) in now.Where(p => !before.Contains(p)))
            if (a.IsInsideTree()) a.OnOverlap(b, true);
        foreach (var (a, b) in before.Where(p => !now.Contains(p)))
            if (a.IsInsideTree()) a.OnOverlap(b, false);
    }

    internal void CheckScreen()
    {
        var nodes = ActiveNodes();
        var camera = nodes.OfType<Camera3D>().FirstOrDefault();
        if (camera == null) return;
        foreach (var notifier in nodes.OfType<VisibleOnScreenNotifier3D>())
            if (notifier.IsInsideTree()) notifier.Check(camera);
    }
}
