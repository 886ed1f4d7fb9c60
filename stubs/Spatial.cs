// Stand-in for the Godot engine: 3D nodes, transforms through the parents, paths and curves, meshes.
using System;
using System.Collections.Generic;

namespace Godot;

public partial class Node3D : Node
{
    private Transform3D _transform = Transform3D.Identity;
    // The angles last set, kept as set (720° stays 720°) until the basis changes otherwise.
    private Vector3? _rotation;
    private bool _topLevel;

    public bool Visible { get; set; } = true;

    public Transform3D Transform
    {
        get => _transform;
        set
        {
            _transform = value;
            _rotation = null;
        }
    }

    public Vector3 Position
    {
        get => _transform.Origin;
        set => _transform.Origin = value;
    }

    public Vector3 Rotation
    {
        get => _rotation ??= _transform.Basis.GetEuler();
        set
        {
            _transform.Basis = Basis.FromEuler(value);
            _rotation = value;
        }
    }

    public Vector3 RotationDegrees
    {
        get
        {
            var r = Rotation;
            return new Vector3(Mathf.RadToDeg(r.X), Mathf.RadToDeg(r.Y), Mathf.RadToDeg(r.Z));
        }
        set => Rotation = new Vector3(Mathf.DegToRad(value.X), Mathf.DegToRad(value.Y), Mathf.DegToRad(value.Z));
    }

    public Transform3D GlobalTransform
    {
        get => ParentTransform * _transform;
        set => Transform = ParentTransform.AffineInverse() * value;
    }

    public Vector3 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set => Position = ParentTransform.AffineInverse() * value;
    }

    // The space this node's Transform is in: its parent's, unless it is top level.
    private Transform3D ParentTransform => !_topLevel && GetParent() is Node3D parent ? parent.GlobalTransform : Transform3D.Identity;

    public void SetAsTopLevel(bool enable)
    {
        var global = GlobalTransform;
        _topLevel = enable;
        GlobalTransform = global;
    }

    public Vector3 ToLocal(Vector3 globalPoint) => GlobalTransform.AffineInverse() * globalPoint;

    // Moves along the node's own axes.
    public void Translate(Vector3 offset) => Position += _transform.Basis * offset;

    public void RotateX(float angle) => Rotate(new Vector3(1, 0, 0), angle);
    public void RotateY(float angle) => Rotate(Vector3.Up, angle);
    public void RotateZ(float angle) => Rotate(Vector3.Back, angle);

    // Turns about the parent's axis.
    private void Rotate(Vector3 axis, float angle) =>
        Transform = new Transform3D(new Basis(axis, angle) * _transform.Basis, _transform.Origin);
}

public partial class Path3D : Node3D
{
    public Curve3D Curve { get; set; }
}

/// <summary>A curve of straight segments between its points.</summary>
public partial class Curve3D : Resource
{
    private readonly List<Vector3> _points = new();

    public void AddPoint(Vector3 position, Vector3? @in = null, Vector3? @out = null, int index = -1)
    {
        // The in and out handles are dropped, so the curve stays linear. Godot uses them as Bezier
        // control points.
        if (index < 0) _points.Add(position);
        else _points.Insert(index, position);
    }

    public int GetPointCount() => _points.Count;
    public Vector3 GetPointPosition(int idx) => _points[idx];

    public float GetBakedLength()
    {
        float length = 0;
        for (int i = 1; i < _points.Count; i++) length += _points[i - 1].DistanceTo(_points[i]);
        return length;
    }

    public Vector3 SampleBaked(float offset = 0, bool cubic = false) => Sample(offset, out _);

    // -Z along the path, +Y up.
    public Transform3D SampleBakedWithRotation(float offset = 0, bool cubic = false, bool applyTilt = false)
    {
        var point = Sample(offset, out var forward);
        var z = -forward;
        var up = Math.Abs(z.Y) > 0.999f ? Vector3.Back : Vector3.Up;
        var x = up.Cross(z).Normalized();
        return new Transform3D(new Basis(x, z.Cross(x), z), point);
    }

    private Vector3 Sample(float offset, out Vector3 forward)
    {
        forward = new Vector3(0, 0, -1);
        if (_points.Count == 0) return Vector3.Zero;
        for (int i = 1; i < _points.Count; i++)
        {
            var a = _points[i - 1];
            float length = a.DistanceTo(_points[i]);
            if (length == 0) continue;
            forward = a.DirectionTo(_points[i]);
            if (offset <= length || i == _points.Count - 1) return a.Lerp(_points[i], Math.Clamp(offset / length, 0, 1));
            offset -= length;
        }
        return _points[0];
    }
}

/// <summary>The first camera in the tree is the screen; Size is the visible height.</summary>
public partial class Camera3D : Node3D
{
    public float Size { get; set; } = 1f;
}

public partial class Marker3D : Node3D
{
}

public partial class Sprite3D : Node3D
{
}

public partial class AnimatedSprite3D : Node3D
{
    private bool _playing;

    public StringName Animation { get; set; } = "default";

    public bool IsPlaying() => _playing;

    public void Play(StringName name = null, float customSpeed = 1f, bool fromEnd = false)
    {
        if (name != null && name != "") Animation = name;
        // Only marks the animation as playing: customSpeed and fromEnd are ignored and no frames
        // advance, unlike Godot's sprite.
        _playing = true;
    }
}

public partial class RayCast3D : Node3D
{
}

public partial class MeshInstance3D : Node3D
{
    public Mesh Mesh { get; set; }
}

public partial class GpuParticles3D : Node3D
{
    public Mesh DrawPass1 { get; set; }
}

public partial class Material : Resource
{
}

public partial class BaseMaterial3D : Material
{
    public class PropertyName
    {
        public static readonly StringName AlbedoColor = "albedo_color";
    }

    public Color AlbedoColor { get; set; } = Colors.White;
}

public partial class StandardMaterial3D : BaseMaterial3D
{
}

public partial class Mesh : Resource
{
    public virtual Material SurfaceGetMaterial(int surfIdx) => null;
}

public partial class PrimitiveMesh : Mesh
{
    public Material Material { get; set; }

    public override Material SurfaceGetMaterial(int surfIdx) => surfIdx == 0 ? Material : null;
}

public partial class QuadMesh : PrimitiveMesh
{
}
