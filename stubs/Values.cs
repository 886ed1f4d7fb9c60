// Stand-in for the Godot engine: value types, Variant, Callable, collections, attributes and enums.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot;

public struct Vector2
{
    public float X, Y;

    public Vector2(float x, float y) { X = x; Y = y; }

    public static Vector2 Zero => new(0, 0);
    public float Length() => MathF.Sqrt(X * X + Y * Y);
    public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
    public static Vector2 operator /(Vector2 v, float s) => new(v.X / s, v.Y / s);
    public override bool Equals(object obj) => obj is Vector2 v && X == v.X && Y == v.Y;
    public override int GetHashCode() => HashCode.Combine(X, Y);
}

public struct Vector3 : IEquatable<Vector3>
{
    public float X, Y, Z;

    public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

    public static Vector3 Zero => new(0, 0, 0);
    public static Vector3 Up => new(0, 1, 0);
    public static Vector3 Back => new(0, 0, 1);
    public static Vector3 Left => new(-1, 0, 0);

    public float Length() => MathF.Sqrt(Dot(this));
    public Vector3 Normalized() => Length() == 0 ? Zero : this / Length();
    public float Dot(Vector3 b) => X * b.X + Y * b.Y + Z * b.Z;
    public Vector3 Cross(Vector3 b) => new(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
    public Vector3 DirectionTo(Vector3 to) => (to - this).Normalized();
    public float DistanceTo(Vector3 to) => (to - this).Length();
    public Vector3 Lerp(Vector3 to, float weight) => this + (to - this) * weight;

    public Vector3 Rotated(Vector3 axis, float angle)
    {
        // The axis is not checked for unit length, though Godot reports an error for an
        // unnormalized axis. With such an axis this formula does not give a pure rotation.
        float c = MathF.Cos(angle), s = MathF.Sin(angle);
        return this * c + axis.Cross(this) * s + axis * (axis.Dot(this) * (1 - c));
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 a) => new(-a.X, -a.Y, -a.Z);
    public static Vector3 operator *(Vector3 a, float s) => new(a.X * s, a.Y * s, a.Z * s);
    public static Vector3 operator /(Vector3 a, float s) => new(a.X / s, a.Y / s, a.Z / s);
    public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
    public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
    public bool Equals(Vector3 b) => X == b.X && Y == b.Y && Z == b.Z;
    public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
    public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override string ToString() => $"({X}, {Y}, {Z})";
}

public struct Vector3I
{
    public int X, Y, Z;

    public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }

    public static Vector3I Zero => new(0, 0, 0);
}

/// <summary>A 3×3 matrix stored as its columns X, Y and Z.</summary>
public struct Basis
{
    public Vector3 X { get; set; }
    public Vector3 Y { get; set; }
    public Vector3 Z { get; set; }

    public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { X = column0; Y = column1; Z = column2; }

    public Basis(Vector3 axis, float angle)
        : this(new Vector3(1, 0, 0).Rotated(axis, angle), Vector3.Up.Rotated(axis, angle), Vector3.Back.Rotated(axis, angle)) { }

    public static Basis Identity => new(new Vector3(1, 0, 0), Vector3.Up, Vector3.Back);

    // Euler angles in YXZ order: Ry * Rx * Rz.
    public static Basis FromEuler(Vector3 euler) =>
        new Basis(Vector3.Up, euler.Y) * new Basis(new Vector3(1, 0, 0), euler.X) * new Basis(Vector3.Back, euler.Z);

    public Vector3 GetEuler()
    {
        return new Vector3(MathF.Asin(Math.Clamp(-Z.Y, -1, 1)), MathF.Atan2(Z.X, Z.Z), MathF.Atan2(X.Y, Y.Y));
    }

    public Basis Inverse()
    {
        Vector3 r0 = Y.Cross(Z), r1 = Z.Cross(X), r2 = X.Cross(Y);
        // A zero determinant is not checked, though Godot reports an error for a singular basis.
        // Here the division then gives infinities or NaN.
        float det = X.Dot(r0);
        return new Basis(new Vector3(r0.X, r1.X, r2.X) / det, new Vector3(r0.Y, r1.Y, r2.Y) / det, new Vector3(r0.Z, r1.Z, r2.Z) / det);
    }

    public static Vector3 operator *(Basis b, Vector3 v) => b.X * v.X + b.Y * v.Y + b.Z * v.Z;
    public static Basis operator *(Basis a, Basis b) => new(a * b.X, a * b.Y, a * b.Z);
}

public struct Transform3D
{
    public Basis Basis;
    public Vector3 Origin;

    public Transform3D(Basis basis, Vector3 origin) { Basis = basis; Origin = origin; }

    public static Transform3D Identity => new(Basis.Identity, Vector3.Zero);

    public Transform3D AffineInverse()
    {
        var inv = Basis.Inverse();
        return new Transform3D(inv, inv * -Origin);
    }

    public static Vector3 operator *(Transform3D t, Vector3 v) => t.Basis * v + t.Origin;
    public static Transform3D operator *(Transform3D a, Transform3D b) => new(a.Basis * b.Basis, a * b.Origin);
}

public struct Color
{
    public float R, G, B, A;

    public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
}

public static class Colors
{
    public static Color White => new(1, 1, 1);
}

public static class Mathf
{
    public const float Pi = MathF.PI;

    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    public static float Clamp(float value, float min, float max) => MathF.Min(MathF.Max(value, min), max);
    public static float Cos(float s) => MathF.Cos(s);
    public static float Sin(float s) => MathF.Sin(s);
    public static float DegToRad(float deg) => deg * Pi / 180f;
    public static float RadToDeg(float rad) => rad * 180f / Pi;
    public static int FloorToInt(double s) => (int)Math.Floor(s);
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    public static float InverseLerp(float from, float to, float weight) => (weight - from) / (to - from);
    public static float MoveToward(float from, float to, float delta) => (float)MoveToward((double)from, to, delta);
    public static double MoveToward(double from, double to, double delta) =>
        Math.Abs(to - from) <= delta ? to : from + Math.Sign(to - from) * delta;
    public static int Sign(float s) => Math.Sign(s);

    public static float Wrap(float value, float min, float max)
    {
        float range = max - min;
        return range == 0 ? min : min + ((value - min) % range + range) % range;
    }
}

public sealed class StringName : IEquatable<StringName>
{
    private readonly string _name;

    public StringName(string name) { _name = name ?? ""; }

    public static implicit operator StringName(string from) => new(from);
    public static implicit operator string(StringName from) => from?._name;
    public static bool operator ==(StringName a, StringName b) => a?._name == b?._name;
    public static bool operator !=(StringName a, StringName b) => !(a == b);
    public bool Equals(StringName other) => other?._name == _name;
    public override bool Equals(object obj) => obj is StringName s && Equals(s);
    public override int GetHashCode() => _name.GetHashCode();
    public override string ToString() => _name;
}

public sealed class NodePath
{
    private readonly string _path;

    public NodePath(string path) { _path = path ?? ""; }

    public static implicit operator NodePath(string from) => new(from);
    public static implicit operator string(NodePath from) => from?._path;
    public override string ToString() => _path;
}

/// <summary>Holds any value; Obj is the value itself.</summary>
public readonly struct Variant
{
    public object Obj { get; }

    private Variant(object obj) { Obj = obj; }

    public static Variant From<T>(T from) => new(from);

    public T As<T>() => Obj is T t ? t : (T)Convert.ChangeType(Obj, typeof(T));

    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(StringName from) => new(from);
    public static implicit operator Variant(NodePath from) => new(from);
    public static implicit operator Variant(Vector3 from) => new(from);
    public static implicit operator Variant(Color from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);

    public override string ToString() => Obj?.ToString() ?? "<null>";

    // Turns the value into a parameter of the given type, for calls made by name.
    internal object To(Type type)
    {
        if (type == typeof(Variant)) return this;
        if (Obj == null || type.IsInstanceOfType(Obj)) return Obj;
        if (type == typeof(NodePath)) return new NodePath(Obj.ToString());
        if (type == typeof(StringName)) return new StringName(Obj.ToString());
        return Convert.ChangeType(Obj, type);
    }
}

/// <summary>A method of an object by name, or a delegate.</summary>
public readonly struct Callable
{
    public GodotObject Target { get; }
    public StringName Method { get; }
    public Delegate Delegate { get; }

    public Callable(GodotObject target, StringName method) { Target = target; Method = method; Delegate = null; }

    private Callable(Delegate d) { Target = d.Target as GodotObject; Method = d.Method.Name; Delegate = d; }

    public static Callable From(Action action) => new(action);
    public static Callable From<T0>(Action<T0> action) => new(action);
    internal static Callable FromDelegate(Delegate d) => new(d);

    public Variant Call(params Variant[] args)
    {
        if (Delegate is Action<Variant[]> raw)
        {
            raw(args);
            return default;
        }
        MethodInfo method = Delegate?.Method ?? FindMethod(Target.GetType(), Method, args.Length);
        if (method == null) throw new MissingMethodException(Target.GetType().Name, Method);
        var ps = method.GetParameters();
        var values = ps.Select((p, i) => i < args.Length ? args[i].To(p.ParameterType) : p.DefaultValue).ToArray();
        object result = Delegate != null ? Delegate.DynamicInvoke(values) : method.Invoke(Target, values);
        return Variant.From(result);
    }

    private static MethodInfo FindMethod(Type type, string name, int argCount)
    {
        string pascal = GodotObject.ToPascal(name);
        for (; type != null; type = type.BaseType)
        {
            var found = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name || m.Name == pascal)
                .OrderBy(m => Math.Abs(m.GetParameters().Length - argCount)).FirstOrDefault();
            if (found != null) return found;
        }
        return null;
    }
}

public enum PropertyHint
{
    None,
    Range,
    Enum,
    File,
    ColorNoAlpha,
    NodePathValidTypes
}

public enum Error
{
    Ok,
    Failed
}

public sealed class ExportAttribute : Attribute
{
    /// <summary>
    /// Both arguments are discarded, so export hints have no effect in this stub.
    /// </summary>
    public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
}

public sealed class ExportCategoryAttribute : Attribute
{
    public ExportCategoryAttribute(string name) { }
}

public sealed class SignalAttribute : Attribute { }

public sealed class GlobalClassAttribute : Attribute { }

public sealed class IconAttribute : Attribute
{
    public IconAttribute(string path) { Path = path; }

    public string Path { get; }
}
