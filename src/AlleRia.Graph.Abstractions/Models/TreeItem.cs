namespace AlleRia.Graph.Abstractions.Models;

/// <summary>
/// An item of a user's tree.
/// </summary>
public class TreeItem
{
    /// <summary>Gets or sets the key of the item.</summary>
    public NodeKey Id { get; set; }

    /// <summary>Gets or sets the name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the type id.</summary>
    public Guid TypeId { get; set; }

    /// <summary>Gets or sets the type name.</summary>
    public string TypeName { get; set; } = string.Empty;

    /// <summary>Gets or sets the icon.</summary>
    public string Icon { get; set; } = string.Empty;

    /// <summary>Gets or sets the children.</summary>
    public List<TreeItem> Children { get; set; } = [];

    /// <summary>Gets or sets whether the item has no children.</summary>
    public bool IsLeaf { get; set; }

    /// <summary>Gets or sets whether the item has children.</summary>
    public bool HasChildren { get; set; }

    /// <summary>Gets or sets whether the item is expanded.</summary>
    public bool IsExpanded { get; set; }

    /// <summary>Gets or sets the depth in the tree.</summary>
    public int Depth { get; set; }

    /// <summary>Gets or sets the metadata, such as property values.</summary>
    public Dictionary<string, object> Metadata { get; set; } = [];

    /// <summary>Gets or sets whether the item exists only in the user state.</summary>
    public bool IsSynthetic { get; set; }

    /// <summary>Gets or sets whether the item was modified.</summary>
    public bool IsModified { get; set; }

    /// <summary>Gets or sets whether the item was deleted.</summary>
    public bool IsDeleted { get; set; }
}
