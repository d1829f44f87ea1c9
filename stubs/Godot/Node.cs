// Stand-in for the Godot engine's scene tree (GodotSharp): Node, Node2D, Resource and a SceneTree
// whose frame step runs the deferred calls. Not the engine.
namespace Godot;

public class Node : GodotObject
{
    private readonly List<Node> _children = new();
    private Node? _parent;
    private bool _insideTree;

    public string Name { get; set; } = "";

    public virtual void _Ready() { }

    /// <summary>A child added under a node in the tree enters it, and its subtree gets _Ready, children first.</summary>
    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (!_insideTree) return;
        node.EnterTree();
        node.Ready();
    }

    public T? GetNodeOrNull<T>(string path) where T : class =>
        (path.StartsWith('%') ? FindDescendant(path[1..]) : _children.FirstOrDefault(c => c.Name == path)) as T;

    public int GetChildCount() => _children.Count;
    public Node GetChild(int idx) => _children[idx];
    public Node? GetParent() => _parent;
    public T? GetParent<T>() where T : class => _parent as T;
    public bool IsInsideTree() => _insideTree;
    /// <summary>Nothing here queues a node for deletion; a node is freed at once with Free.</summary>
    public bool IsQueuedForDeletion() => false;

    public override void Free()
    {
        foreach (var child in _children.ToList())
            child.Free();
        _parent?._children.Remove(this);
        _insideTree = false;
        base.Free();
    }

    internal void EnterTree()
    {
        _insideTree = true;
        foreach (var child in _children)
            child.EnterTree();
    }

    private void Ready()
    {
        foreach (var child in _children.ToList())
            child.Ready();
        _Ready();
    }

    /// <summary>A scene-unique name (%Name) is looked up among the descendants.</summary>
    private Node? FindDescendant(string name)
    {
        foreach (var child in _children)
            if ((child.Name == name ? child : child.FindDescendant(name)) is { } found)
                return found;
        return null;
    }
}

public class Node2D : Node { }

public class Resource : GodotObject
{
    public string ResourcePath { get; set; } = "";
}

public class SceneTree
{
    internal static readonly Queue<Action> Deferred = new();

    public Node Root { get; } = new() { Name = "root" };

    public SceneTree() => Root.EnterTree();

    /// <summary>One frame: runs the calls deferred so far, in order, and any they defer.</summary>
    public void ProcessFrame()
    {
        while (Deferred.TryDequeue(out var action))
            action();
    }
}
