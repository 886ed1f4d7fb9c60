// Stand-in for the Godot engine: objects, signals, awaiters, resources, the engine and GD.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot;

public class GodotObject
{
    public enum ConnectFlags
    {
        OneShot = 4
    }

    private readonly Dictionary<string, List<(Callable Callable, bool OneShot)>> _signals = new();
    private bool _freed;

    public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance._freed;

    public void Free() => OnFree();

    internal virtual void OnFree() => _freed = true;

    public Error Connect(StringName signal, Callable callable, uint flags = 0)
    {
        // Connecting the same callable twice adds a second entry here, so it runs twice on each
        // emit. Godot refuses a repeated connection with an error.
        if (!_signals.TryGetValue(signal, out var list)) _signals[signal] = list = new();
        list.Add((callable, (flags & (uint)ConnectFlags.OneShot) != 0));
        return Error.Ok;
    }

    public void Disconnect(StringName signal, Callable callable)
    {
        if (_signals.TryGetValue(signal, out var list))
            list.RemoveAll(c => c.Callable.Delegate == callable.Delegate && c.Callable.Target == callable.Target && c.Callable.Method == callable.Method);
    }

    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        if (!_signals.TryGetValue(signal, out var list)) return Error.Ok;
        foreach (var connection in list.ToArray())
        {
            if (connection.OneShot) list.Remove(connection);
            if (connection.Callable.Target is not { _freed: true }) connection.Callable.Call(args);
        }
        return Error.Ok;
    }

    public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new(source, signal);

    // Properties go by their C# name or by Godot's snake_case name.
    public Variant Get(StringName property)
    {
        // A name that matches no field or property throws MissingMemberException in this stub.
        // Godot's Get gives a null Variant instead.
        var member = FindMember(property);
        return Variant.From(member is PropertyInfo p ? p.GetValue(this) : ((FieldInfo)member).GetValue(this));
    }

    public void Set(StringName property, Variant value)
    {
        var member = FindMember(property);
        if (member is PropertyInfo p) p.SetValue(this, value.To(p.PropertyType));
        else ((FieldInfo)member).SetValue(this, value.To(((FieldInfo)member).FieldType));
    }

    private MemberInfo FindMember(string name)
    {
        string pascal = ToPascal(name);
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = GetType(); type != null; type = type.BaseType)
        {
            var member = type.GetMembers(flags).FirstOrDefault(m => (m is PropertyInfo or FieldInfo) && (m.Name == name || m.Name == pascal));
            if (member != null) return member;
        }
        throw new MissingMemberException(GetType().Name, name);
    }

    internal static string ToPascal(string snake) =>
        string.Concat(snake.Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
}

public class RefCounted : GodotObject
{
}

public interface IAwaiter<out TResult> : INotifyCompletion
{
    bool IsCompleted { get; }

    TResult GetResult();
}

/// <summary>Completes, and runs what awaits it, when the source emits the signal.</summary>
public class SignalAwaiter : IAwaiter<Variant[]>
{
    private Variant[] _result;
    private Action _continuation;

    public SignalAwaiter(GodotObject source, StringName signal)
    {
        Action<Variant[]> done = args =>
        {
            _result = args;
            IsCompleted = true;
            _continuation?.Invoke();
        };
        source.Connect(signal, Callable.FromDelegate(done), (uint)GodotObject.ConnectFlags.OneShot);
    }

    public bool IsCompleted { get; private set; }

    public Variant[] GetResult() => _result;

    public void OnCompleted(Action continuation) => _continuation = continuation;

    public IAwaiter<Variant[]> GetAwaiter() => this;
}

public class Resource : RefCounted
{
    internal static readonly Dictionary<string, Resource> Cache = new();

    public void TakeOverPath(string path) => Cache[path] = this;
}

public static class ResourceLoader
{
    public enum CacheMode
    {
        Ignore,
        Reuse
    }

    public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
    {
        // Only resources registered with TakeOverPath are found here, and nothing is read from
        // disk as Godot does. Any other path prints the error and gives null.
        if (Resource.Cache.TryGetValue(path, out var resource)) return resource as T;
        GD.PrintErr($"Resource not found: {path}");
        return null;
    }
}

/// <summary>A scene, made here from a function that builds its node tree.</summary>
public class PackedScene : Resource
{
    public enum GenEditState
    {
        Disabled
    }

    private readonly Func<Node> _build;

    public PackedScene() { }

    public PackedScene(Func<Node> build) { _build = build; }

    public Node Instantiate(GenEditState editState = GenEditState.Disabled)
    {
        var root = _build();
        root.SetOwnerOfDescendants(root);
        return root;
    }

    public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Instantiate(editState);
}

public static class Engine
{
    public static double TimeScale { get; set; } = 1.0;

    public static MainLoop GetMainLoop() => SceneTree.Current;
}

public static class GD
{
    internal static Random Random = new();

    public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
    public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
    public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));
    public static double RandRange(double from, double to) => from + Random.NextDouble() * (to - from);
    public static int RandRange(int from, int to) => Random.Next(from, to + 1);
}

public class RandomNumberGenerator : RefCounted
{
    private Random _random = new();

    public void Randomize() => _random = new Random();

    public int RandiRange(int from, int to) => _random.Next(from, to + 1);
}
