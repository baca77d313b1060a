using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;

namespace AlleRia.Graph.Domain.Entities;

/// <summary>
/// Runtime Property instance belonging to a Node
/// </summary>
public class NodeProperty : Property, INodeProperty
{
    /// <inheritdoc />
    public NodeProperty() =>
        Discriminator = EntityTypes.Node;

    /// <inheritdoc />
    PropertyTypes INodeProperty.Type
    {
        // A null Type reads as Text through this interface, but the stored Type stays null until
        // something is assigned.
        get { return Type ?? PropertyTypes.Text; }
        set { Type = value; }
    }

    /// <inheritdoc />
    Guid INodeProperty.NodeId
    {
        // An unset NodeId reads as Guid.Empty, so callers of INodeProperty cannot tell it apart
        // from an explicit empty id.
        get { return NodeId ?? Guid.Empty; }
        set { NodeId = value; }
    }
}

/// <summary>
/// Runtime Property belonging to an Edge
/// </summary>
public class EdgeProperty : Property, IEdgeProperty
{
    /// <inheritdoc />
    public EdgeProperty() => 
        Discriminator = EntityTypes.Edge;

    /// <inheritdoc />
    Guid IEdgeProperty.EdgeId
    {
        get { return EdgeId ?? Guid.Empty; }
        set { EdgeId = value; }
    }
}

/// <summary>
/// Schema Property defining NodeType structure
/// </summary>
public class NodeTypeProperty : Property, INodeTypeProperty
{
    /// <inheritdoc />
    public NodeTypeProperty() =>
        Discriminator = EntityTypes.NodeType;

    /// <inheritdoc />
    PropertyTypes INodeTypeProperty.Type
    {
        // Same Text fallback for a null Type as NodeProperty.
        get { return Type ?? PropertyTypes.Text; }
        set { Type = value; }
    }
}

/// <summary>
/// Schema Property defining EdgeType structure
/// </summary>
public class EdgeTypeProperty : Property, IEdgeTypeProperty
{
    /// <inheritdoc />
    public EdgeTypeProperty() =>
        Discriminator = EntityTypes.EdgeType;

    /// <inheritdoc />
    Guid IEdgeTypeProperty.EdgeTypeId
    {
        // Same Guid.Empty fallback for an unset foreign key.
        get { return EdgeTypeId ?? Guid.Empty; }
        set { EdgeTypeId = value; }
    }
}
