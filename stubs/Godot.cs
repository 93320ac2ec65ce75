// Stand-in for the Godot 4 engine's C# API (namespace Godot): a plain scene tree with signals,
// timers, deferred calls and mouse input, holding only the members that src/ and example/ call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public record StringName(string Value)
{
    public static implicit operator StringName(string value) => new(value);
    public override string ToString() => Value;
}

public record NodePath(string Path)
{
    public bool IsEmpty => string.IsNullOrEmpty(Path);
    public static implicit operator NodePath(string path) => new(path);
}

public record struct Vector2(float X, float Y)
{
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
}

public record struct Rect2(Vector2 Position, Vector2 Size)
{
    public bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y
        && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;
}

public enum PropertyHint { None, NodeType }

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ExportAttribute : Attribute
{
    public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
}

[AttributeUsage(AttributeTargets.Class)]
public class ScriptPathAttribute(string path) : Attribute
{
    public string Path { get; } = path;
}

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);
}

public readonly struct Callable(Action action)
{
    public static Callable From(Action action) => new(action);

    public void Call() => action();

    /// <summary>Queued, and called on the next frame step.</summary>
    public void CallDeferred() => SceneTree.Deferred.Enqueue(this);
}

public class GodotObject
{
    private static ulong _lastId;
    private readonly ulong _id = ++_lastId;
    private readonly Dictionary<StringName, List<Callable>> _connections = new();

    public ulong GetInstanceId() => _id;

    public void Connect(StringName signal, Callable callable)
    {
        // A callable connected twice is kept twice here and so runs twice per emission. Godot
        // refuses the second connection with an error.
        _connections.TryAdd(signal, new List<Callable>());
        _connections[signal].Add(callable);
    }

    public void EmitSignal(StringName signal)
    {
        foreach (var callable in _connections.GetValueOrDefault(signal)?.ToArray() ?? [])
        {
            callable.Call();
        }
    }
}

public class Node : GodotObject
{
    public static class SignalName
    {
        public static readonly StringName Ready = "ready";
    }

    private readonly List<Node> _children = new();
    private Node _parent;
    private bool _isReady;
    internal SceneTree Tree;

    public Node() => Name = GetType().Name;

    public StringName Name { get; set; }

    public virtual void _Ready() { }

    public virtual void _Process(double delta) { }

    public virtual void _Input(InputEvent @event) { }

    /// <summary>
    /// Inside the tree, the subtree enters it: NodeAdded for each node, parents first, then
    /// _Ready and "ready" once for each node, children first.
    /// </summary>
    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (Tree != null)
        {
            node.Enter(Tree);
            node.Ready();
        }
    }

    private void Enter(SceneTree tree)
    {
        Tree = tree;
        tree.Added(this);
        _children.ForEach(child => child.Enter(tree));
    }

    private void Ready()
    {
        _children.ForEach(child => child.Ready());
        if (!_isReady)
        {
            _isReady = true;
            _Ready();
            EmitSignal(SignalName.Ready);
        }
    }

    /// <summary>This node and all below it, parents first.</summary>
    internal IEnumerable<Node> Subtree() => _children.SelectMany(child => child.Subtree()).Prepend(this);

    public T GetParentOrNull<T>() where T : class => _parent as T;

    /// <summary>Follows a relative path of child names, "." and "..".</summary>
    public Node GetNodeOrNull(NodePath path)
    {
        Node node = this;
        // Only relative paths resolve in this stub. A path starting with "/" or a %-prefixed
        // unique name finds nothing, while Godot resolves both.
        foreach (string part in path.Path.Split('/'))
        {
            node = part switch
            {
                "." => node,
                ".." => node?._parent,
                _ => node?._children.Find(child => child.Name == part),
            };
        }
        return node;
    }

    /// <summary>
    /// A missing node gives null here without a message. Godot also returns null but logs a
    /// node-not-found error.
    /// </summary>
    public Node GetNode(NodePath path) => GetNodeOrNull(path);

    public bool HasNode(NodePath path) => GetNodeOrNull(path) != null;
}

public static class Timer
{
    public static class SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }
}

public class CanvasItem : Node
{
    public new static class SignalName
    {
        public static readonly StringName VisibilityChanged = "visibility_changed";
    }

    private bool _visible = true;

    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible != value)
            {
                _visible = value;
                // Only this node emits visibility_changed in this stub. Godot also emits it on
                // descendants whose visibility in the tree changes with this one.
                EmitSignal(SignalName.VisibilityChanged);
            }
        }
    }

    internal bool IsVisibleInTree() => Visible && (GetParentOrNull<CanvasItem>()?.IsVisibleInTree() ?? true);

    public Vector2 GetGlobalMousePosition() => Tree.Root.MousePosition;
}

public class Control : CanvasItem
{
    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }

    public event Action<InputEvent> GuiInput;
    public event Action MouseExited;

    private Vector2 GlobalPosition => Position + (GetParentOrNull<Control>()?.GlobalPosition ?? default);

    public Rect2 GetGlobalRect() => new(GlobalPosition, Size);

    internal void OnGuiInput(InputEvent @event) => GuiInput?.Invoke(@event);

    internal void OnMouseExited() => MouseExited?.Invoke();
}

public class InputEvent : GodotObject;

public class InputEventMouse : InputEvent
{
    public Vector2 Position { get; set; }
}

public class InputEventMouseMotion : InputEventMouse;

public enum MouseButton { None, Left, Right }

public class InputEventMouseButton : InputEventMouse
{
    public MouseButton ButtonIndex { get; set; }
    public bool Pressed { get; set; }
}

public class Viewport : Node
{
    private Control _hovered;
    internal Vector2 MousePosition;

    /// <summary>
    /// Every node in the tree gets _Input; a mouse event then goes as GuiInput to the topmost
    /// visible Control under it, and the Control that the mouse has left gets MouseExited.
    /// </summary>
    public void PushInput(InputEvent @event)
    {
        var mouse = @event as InputEventMouse;
        if (mouse != null) MousePosition = mouse.Position;
        // Every node gets _Input here, parents first, and nothing can mark the event handled.
        // Godot calls _Input in reverse tree order and stops once a node marks the event handled.
        foreach (var node in Subtree().ToList())
        {
            node._Input(@event);
        }
        if (mouse == null) return;
        var over = Subtree().OfType<Control>()
            .LastOrDefault(control => control.IsVisibleInTree() && control.GetGlobalRect().HasPoint(MousePosition));
        if (_hovered != over) _hovered?.OnMouseExited();
        _hovered = over;
        over?.OnGuiInput(@event);
    }
}

public class MainLoop : GodotObject;

public static class Engine
{
    internal static MainLoop MainLoop;

    public static MainLoop GetMainLoop() => MainLoop;
}

public class SceneTreeTimer : GodotObject
{
    internal double TimeLeft;
}

public class SceneTree : MainLoop
{
    internal static readonly Queue<Callable> Deferred = new();
    private readonly List<SceneTreeTimer> _timers = new();

    /// <summary>Starts the tree with an empty root viewport, as the running main loop.</summary>
    public SceneTree()
    {
        Root = new Viewport { Name = "root", Tree = this };
        Engine.MainLoop = this;
    }

    public Viewport Root { get; }

    public event Action<Node> NodeAdded;

    internal void Added(Node node) => NodeAdded?.Invoke(node);

    public SceneTreeTimer CreateTimer(double timeSec)
    {
        var timer = new SceneTreeTimer { TimeLeft = timeSec };
        _timers.Add(timer);
        return timer;
    }

    /// <summary>
    /// One frame: the deferred calls, then the timers advanced by delta ("timeout" once run
    /// out), then _Process on each node.
    /// </summary>
    public void Step(double delta)
    {
        for (int count = Deferred.Count; count > 0; count--)
        {
            Deferred.Dequeue().Call();
        }
        foreach (var timer in _timers.ToList())
        {
            if ((timer.TimeLeft -= delta) <= 0)
            {
                _timers.Remove(timer);
                timer.EmitSignal(Timer.SignalName.Timeout);
            }
        }
        foreach (var node in Root.Subtree().ToList())
        {
            node._Process(delta);
        }
    }
}
