namespace AlleRia.Graph.Abstractions.Enums;

/// <summary>
/// Kinds of graph entity that own properties and keys.
/// </summary>
public enum EntityTypes
{
    /// <summary>A node.</summary>
    Node = 1,

    /// <summary>An edge.</summary>
    Edge = 2,

    /// <summary>A node type.</summary>
    NodeType = 3,

    /// <summary>An edge type.</summary>
    EdgeType = 4,
}

/// <summary>
/// Kinds of nodes, edges and their types.
/// </summary>
public enum NodeKinds
{
    /// <summary>The default kind.</summary>
    Default,
}

/// <summary>
/// Direction of an edge type.
/// </summary>
public enum EdgeDirection
{
    /// <summary>From source to target.</summary>
    Directed,

    /// <summary>Outgoing from the source.</summary>
    Out,
}

/// <summary>
/// Value types of properties.
/// </summary>
public enum PropertyTypes
{
    /// <summary>Plain text.</summary>
    Text,
}

/// <summary>
/// Scopes of properties.
/// </summary>
public enum PropertyScopes
{
    /// <summary>The default scope.</summary>
    Default,
}
