using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Abstractions.Interfaces;

/// <summary>A node of the graph.</summary>
public interface INode { }

/// <summary>An edge of the graph.</summary>
public interface IEdge { }

/// <summary>A node type.</summary>
public interface INodeType { }

/// <summary>An edge type.</summary>
public interface IEdgeType { }

/// <summary>A property of a node.</summary>
public interface INodeProperty
{
    /// <summary>Gets or sets the value type.</summary>
    PropertyTypes Type { get; set; }

    /// <summary>Gets or sets the owning node id.</summary>
    Guid NodeId { get; set; }
}

/// <summary>A property of an edge.</summary>
public interface IEdgeProperty
{
    /// <summary>Gets or sets the owning edge id.</summary>
    Guid EdgeId { get; set; }
}

/// <summary>A property defined by a node type.</summary>
public interface INodeTypeProperty
{
    /// <summary>Gets or sets the value type.</summary>
    PropertyTypes Type { get; set; }
}

/// <summary>A property defined by an edge type.</summary>
public interface IEdgeTypeProperty
{
    /// <summary>Gets or sets the owning edge type id.</summary>
    Guid EdgeTypeId { get; set; }
}
