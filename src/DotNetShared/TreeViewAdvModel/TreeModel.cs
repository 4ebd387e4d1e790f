using System.Collections.ObjectModel;

namespace ZenriVel.DotNetShared.TreeViewAdvModel;

/// <summary>
/// A tree of nodes under one root.
/// </summary>
public class TreeModel
{
    public Node Root { get; } = new();
}

public class Node
{
    public Collection<Node> Nodes { get; } = [];
}
