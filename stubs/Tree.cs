// Stand-in for the Godot engine: nodes, the scene tree and its frame.
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot;

public partial class Node : GodotObject
{
    public enum ProcessModeEnum
    {
        Inherit,
        Pausable,
        WhenPaused,
        Always,
        Disabled
    }

    public enum InternalMode
    {
        Disabled,
        Front,
        Back
    }

    private static int _nextId;
    private readonly List<Node> _children = new();
    private readonly HashSet<string> _groups = new();
    private Node _parent;
    private SceneTree _tree;
    private bool _ready;
    private bool _queuedForDeletion;

    public StringName Name { get; set; } = "";
    public Node Owner { get; set; }
    /// <summary>
    /// Stored only: RunFrame never reads it and the stub has no pause, so every ready node is
    /// processed whatever its mode, unlike in Godot.
    /// </summary>
    public ProcessModeEnum ProcessMode { get; set; }

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _Input(InputEvent @event) { }

    // The engine's own per-frame work of a node (timers, animations).
    internal virtual void InternalProcess(double delta) { }

    internal bool IsActive(SceneTree tree) => _tree == tree && _ready;

    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        string name = node.Name;
        if (name == "" || _children.Any(c => c.Name == name))
            node.Name = $"@{(name == "" ? node.GetType().Name : name)}@{++_nextId}";
        // A node that already has a parent is neither detached nor refused here, so it ends up in
        // a second list of children. Godot reports an error and leaves the node where it was.
        _children.Add(node);
        node._parent = this;
        if (_tree == null) return;
        node.SetTree(_tree);
        node.PropagateReady();
    }

    internal void SetTree(SceneTree tree)
    {
        _tree = tree;
        foreach (var child in _children) child.SetTree(tree);
    }

    // Children are ready before their parent, and each node only once.
    internal void PropagateReady()
    {
        foreach (var child in _children.ToArray()) child.PropagateReady();
        if (_ready || _tree == null) return;
        _ready = true;
        _Ready();
    }

    internal void SetOwnerOfDescendants(Node owner)
    {
        foreach (var child in _children)
        {
            child.Owner ??= owner;
            child.SetOwnerOfDescendants(owner);
        }
    }

    internal IEnumerable<Node> SelfAndDescendants() => _children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);

    public Node GetParent() => _parent;
    public T GetParent<T>() where T : class => (T)(object)_parent;
    public Array<Node> GetChildren(bool includeInternal = false) => new(_children);
    public SceneTree GetTree() => _tree;
    public Viewport GetViewport() => _tree?.Root;
    public bool IsInsideTree() => _tree != null;
    public void AddToGroup(StringName group, bool persistent = false) => _groups.Add(group);
    public bool IsInGroup(StringName group) => _groups.Contains(group);
    public Tween CreateTween() => (_tree ?? SceneTree.Current).CreateTween(this);

    public Node GetNodeOrNull(NodePath path)
    {
        string text = path;
        if (text.StartsWith('%'))
        {
            string unique = text[1..];
            // Here the name matches any descendant, then any node in the owner's tree. Godot's
            // %Name only finds nodes marked as unique in their owner.
            return SelfAndDescendants().Skip(1).FirstOrDefault(n => n.Name == unique)
                ?? Owner?.SelfAndDescendants().FirstOrDefault(n => n.Name == unique);
        }
        Node node = this;
        var names = text.Split('/', System.StringSplitOptions.RemoveEmptyEntries);
        if (text.StartsWith('/'))
        {
            if (_tree == null || names.Length == 0 || names[0] != "root") return null;
            node = _tree.Root;
            names = names[1..];
        }
        foreach (string name in names)
        {
            node = name switch
            {
                "." => node,
                ".." => node._parent,
                _ => node._children.FirstOrDefault(c => c.Name == name)
            };
            if (node == null) return null;
        }
        return node;
    }

    public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

    public Node GetNode(NodePath path)
    {
        var node = GetNodeOrNull(path);
        if (node == null) GD.PrintErr($"Node not found: \"{path}\" (relative to \"{Name}\")");
        return node;
    }

    public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

    public void QueueFree()
    {
        if (_queuedForDeletion) return;
        _queuedForDeletion = true;
        (_tree ?? SceneTree.Current).FreeQueue.Add(this);
    }

    internal override void OnFree()
    {
        _parent?._children.Remove(this);
        _parent = null;
        FreeSubtree();
    }

    private void FreeSubtree()
    {
        base.OnFree();
        _tree = null;
        foreach (var child in _children) child.FreeSubtree();
    }
}

public partial class Viewport : Node
{
    public void SetInputAsHandled() => GetTree().InputHandled = true;
}

public partial class Window : Viewport
{
}

public partial class MainLoop : GodotObject
{
}

/// <summary>
/// The tree of nodes. A new tree starts a fresh engine; RunFrame is the host's call that runs one frame.
/// </summary>
public partial class SceneTree : MainLoop
{
    internal static SceneTree Current;
    internal readonly List<Node> FreeQueue = new();
    internal bool InputHandled;
    private readonly List<Tween> _tweens = new();

    public SceneTree()
    {
        Current = this;
        // The engine's main thread has its own context, so nothing outside waits for async void methods.
        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
        Engine.TimeScale = 1.0;
        Input.Reset();
        AudioServer.Reset();
        Root = new Window { Name = "root" };
        Root.SetTree(this);
        Root.PropagateReady();
    }

    public Window Root { get; }

    public Tween CreateTween() => CreateTween(null);

    internal Tween CreateTween(Node boundNode)
    {
        var tween = new Tween(boundNode);
        _tweens.Add(tween);
        return tween;
    }

    public Array<Node> GetNodesInGroup(StringName group) => new(Root.SelfAndDescendants().Where(n => n.IsInGroup(group)));

    internal List<Node> ActiveNodes() => Root.SelfAndDescendants().Where(n => n.IsActive(this)).ToList();

    /// <summary>
    /// One frame: the physics step, then the process step, both with delta × Engine.TimeScale; then tweens,
    /// timers and animations, the overlap and screen checks, and the nodes queued for freeing.
    /// </summary>
    public void RunFrame(double delta = 1.0 / 60.0)
    {
        double scaled = delta * Engine.TimeScale;
        // Runs one physics step per frame with the same delta as the process step. Godot runs
        // physics at its own fixed tick rate.
        foreach (var node in ActiveNodes())
            if (node.IsActive(this)) node._PhysicsProcess(scaled);
        var nodes = ActiveNodes();
        foreach (var node in nodes)
            if (node.IsActive(this)) node._Process(scaled);
        foreach (var tween in _tweens.ToArray())
            if (!tween.Step(scaled)) _tweens.Remove(tween);
        foreach (var node in nodes)
            if (node.IsActive(this)) node.InternalProcess(scaled);
        CheckOverlaps();
        CheckScreen();
        while (FreeQueue.Count > 0)
        {
            var node = FreeQueue[0];
            FreeQueue.RemoveAt(0);
            if (IsInstanceValid(node)) node.Free();
        }
    }

    // Sends an input event to each node's _Input, last in the tree first, until one marks it handled.
    internal void DispatchInput(InputEvent @event)
    {
        InputHandled = false;
        var nodes = ActiveNodes();
        nodes.Reverse();
        foreach (var node in nodes)
        {
            if (InputHandled) break;
            if (node.IsActive(this)) node._Input(@event);
        }
    }
}
