using AlleRia.Graph.Domain.Identity;
using Ardalis.SmartEnum;

namespace AlleRia.Graph.Abstractions.Enums;

/// <summary>
/// The system node types.
/// </summary>
public sealed class NodeTypes : SmartEnum<NodeTypes>
{
    /// <summary>A user, the root of its tree.</summary>
    public static readonly NodeTypes User = new(nameof(User), 1, "person", false,
        ("has.header", "Workspaces"), ("has.header", "Workitems"), ("has.header", "Threads"));

    /// <summary>The header of a user's workspaces.</summary>
    public static readonly NodeTypes Workspaces = new(nameof(Workspaces), 2, "folder", true);

    /// <summary>The header of a user's work items.</summary>
    public static readonly NodeTypes Workitems = new(nameof(Workitems), 3, "check_box", true);

    /// <summary>The header of a user's threads.</summary>
    public static readonly NodeTypes Threads = new(nameof(Threads), 4, "forum", true);

    private NodeTypes(string name, int value, string icon, bool isHeader, params (string Label, string TargetType)[] children)
        : base(name, value)
    {
        Icon = icon;
        IsHeader = isHeader;
        Children = children;
    }

    /// <summary>Gets the deterministic id of the type.</summary>
    public Guid Id => DeterministicId.NodeTypeGuidFromName(Name);

    /// <summary>Gets the icon.</summary>
    public string Icon { get; }

    /// <summary>Gets whether the type is a header.</summary>
    public bool IsHeader { get; }

    /// <summary>Gets whether nodes of the type can be removed.</summary>
    public bool AllowRemove => false;

    /// <summary>Gets whether nodes of the type can be moved.</summary>
    public bool AllowMove => false;

    /// <summary>Gets whether nodes of the type have no children.</summary>
    public bool IsLeaf => false;

    /// <summary>Gets the edge types from this type: label and target type name.</summary>
    public IReadOnlyList<(string Label, string TargetType)> Children { get; }

    /// <summary>
    /// Creates a name-based UUID version 5.
    /// </summary>
    public static Guid GenerateGuidV5(Guid namespaceId, string name) => DeterministicId.Create(namespaceId, name);
}
