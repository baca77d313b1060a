using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;

namespace AlleRia.Graph.Domain.Entities;

/// <summary>
/// Represents a node type with its properties and behavior.
/// In a DDD context, a NodeType is considered an aggregate root and encapsulates its children node types.
/// </summary>
[DebuggerDisplay("{ToString()}")]
public class NodeType : INodeType
{
    /// <summary>
    /// These options shape the JSON that ToHash digests. Changing naming, null handling or
    /// indentation changes every hash, so stored hashes would no longer match unchanged types.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };

    /// <summary>
    /// Gets or sets the unique identifier (path) for the node type.
    /// For instance: "location.district.subdistrict.center".
    /// </summary>
    [Key]
    [MaxLength(100)]
    [Description("Is the node type id.")]
    public string Id { get; set; } = "new";

    /// <summary>
    /// Gets or sets the name of the node type.
    /// </summary>
    [MaxLength(100)]
    [MinLength(2)]
    [Description("Is the node type name.")]
    public string Name { get; set; } = "(new)";

    /// <summary>
    /// Gets or sets a value indicating whether the node type is active.
    /// </summary>
    [Description("Indicates if the node type is active.")]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Gets or sets the description of the node type.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the node type description.")]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the HTML icon for the node type.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the node type icon.")]
    public string? Icon { get; set; }

    /// <summary>
    /// Gets or sets the HTML icon when the node type is open.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the node type icon when open.")]
    public string? IconOpen { get; set; }

    /// <summary>
    /// Gets or sets the component view for the node type.
    /// </summary>
    [MaxLength(1000)]
    [Description("Is the node type component view.")]
    public string? ComponentView { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the node type is a system type.
    /// </summary>
    [Description("Indicates if the node type is a system type.")]
    public bool IsSystem { get; set; }

    /// <inheritdoc />
    [JsonIgnore]
    public virtual ICollection<Node> Nodes { get; set; } = [];

    /// <summary>
    /// Gets or sets a value indicating whether the node type is a root type.
    /// </summary>
    [Description("Indicates if the node type is a root type.")]
    public bool IsRoot { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the node type serves as a header.
    /// </summary>
    [Description("Indicates if the node type serves as a header.")]
    public bool IsHeader { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether renaming is allowed for this node type.
    /// </summary>
    [Description("Indicates if renaming is allowed for this node type.")]
    public bool AllowRename { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this node type can be removed.
    /// </summary>
    [Description("Indicates if this node type can be removed.")]
    public bool AllowRemove { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this node type can be moved.
    /// </summary>
    [Description("Indicates if this node type can be moved.")]
    public bool AllowMove { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether refreshing is allowed for this node type.
    /// </summary>
    [Description("Indicates if refreshing is allowed for this node type.")]
    public bool AllowRefresh { get; set; }

    /// <summary>
    /// Gets or sets the roles for this node type.
    /// </summary>
    [MaxLength(1000)]
    [Description("Is the node type roles.")]
    public string? Roles { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this node type is navigable.
    /// </summary>
    [Description("Indicates if this node type is navigable.")]
    public bool IsNavigable { get; set; }

    /// <summary>
    /// Gets or sets the page for navigation.
    /// </summary>
    [MaxLength(1000)]
    [Description("Is the node type page.")]
    public string? Page { get; set; }

    /// <summary>
    /// Gets or sets the category of the node type.
    /// </summary>
    [MaxLength(100)]
    [Description("Is the node type category.")]
    public string? Category { get; set; }

    /// <summary>
    /// Gets or sets the kind of node.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [Description("Is the node type kind.")]
    public NodeKinds? Kind { get; set; }

    /// <summary>
    /// Gets or sets the plugin ID associated with this node type.
    /// </summary>
    [Description("Is the plugin id this node type belongs to.")]
    public Guid? PluginId { get; set; }

    /// <summary>
    /// Computes a hash of the node type's properties and edge summaries.
    /// </summary>
    public string ToHash()
    {
        // Extract relevant properties for hashing, so the hash only changes when the content changes.
        var hashData = new
        {
            Id,
            Name = Name?.Trim(),
            Description = Description?.Trim(),
            Category = Category?.Trim(),
            ComponentView = ComponentView?.Trim(),
            FullTypePath,
            IsSystem,
            IsRoot,
            IsHeader,
            AllowRename,
            AllowRemove,
            AllowMove,
            AllowRefresh,
            IsNavigable,
            Roles = Roles?.Trim(),
            Properties = NodeTypeProperties?
                .Where(p => p.IsActive)
                .OrderBy(p => p.Position)
                .Select(p => new { p.Name, p.Type, p.IsRequired, p.DefaultValue }),
            Edges = EdgeTypes?
                .OrderBy(d => d.Weight)
                .Select(d => new
                {
                    d.Label,
                    d.Description,
                    d.IsRequired,
                    d.IsMultiple,
                    d.IsSoft,
                    d.IsImmutable,
                    d.Weight,
                    d.Direction,
                    d.SourceId,
                    d.TargetId,
                }),
        };

        // The hash covers exactly the fields listed above, in declaration order, with strings
        // trimmed so that surrounding whitespace alone does not change it. Only active properties
        // count, ordered by Position; edge types are ordered by Weight. OrderBy is stable, so
        // entries with equal Position or Weight keep their collection order, and that order then
        // affects the hash. FullTypePath is included, so the hash also differs depending on
        // whether the Parent chain is loaded.
        var jsonString = JsonSerializer.Serialize(hashData, Options);

        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(jsonString));
        // SHA-256 gives 32 bytes. BitConverter renders them as dash-separated uppercase pairs,
        // which become 64 lowercase hex characters.
        return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    }

    /// <inheritdoc />
    public override string ToString() => $"[{Name}]";

    /// <summary>
    /// Gets the full qualified identifier by walking up the hierarchy.
    /// </summary>
    [NotMapped]
    public string FullTypePath
    {
        // Requires the Parent chain to be loaded; an unloaded parent ends the walk early and
        // yields a shorter path. A cycle in Parent links would never end the loop.
        get
        {
            // A stack reverses the upward walk so the root's Id comes first. A root "location"
            // with a child "district" gives "location.district" for the child.
            var stack = new Stack<string>();
            var current = this;
            while (current != null)
            {
                stack.Push(current.Id);
                current = current.Parent;
            }

            return string.Join(".", stack);
        }
    }

    /// <summary>
    /// Gets the parent node type identifier.
    /// </summary>
    [MaxLength(100)]
    [Description("Is the parent node type id.")]
    public string? ParentId { get; set; }

    /// <summary>
    /// Gets the parent node type navigation property.
    /// </summary>
    [JsonIgnore]
    public virtual NodeType? Parent { get; set; }

    /// <summary>
    /// Gets the child node types.
    /// </summary>
    public virtual ICollection<NodeType> Children { get; set; } = [];

    /// <summary>
    /// Gets the hierarchy from this node type up to the root, starting with the current node type.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public IEnumerable<NodeType> InheritanceChain
    {
        // Lazy and re-walked on each enumeration; the first item is always this type and the last
        // is the topmost loaded ancestor. Since GroupBy keeps source order, each label's group in
        // ResolvedEdgeTypesByLabel lists this type's edge type before inherited ones.
        get
        {
            var current = this;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }
    }

    /// <summary>
    /// Gets all descendant node types recursively.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public IEnumerable<NodeType> Descendants
    {
        // Depth-first pre-order: each child comes before its own descendants. Only loaded Children
        // are visited. Each level nests another iterator, so deep hierarchies cost more per item,
        // and a cycle in Children would recurse without end.
        get
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var descendant in child.Descendants)
                {
                    yield return descendant;
                }
            }
        }
    }

    /// <summary>
    /// Gets the siblings of this node type (children of the parent, excluding this one).
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public IEnumerable<NodeType> Siblings => Parent?.Children.Where(c => c != this) ?? Array.Empty<NodeType>();

    /// <summary>
    /// Gets the edge types.
    /// </summary>
    public virtual ICollection<EdgeType> EdgeTypes { get; set; } = [];

    /// <summary>
    /// Gets the properties of the node type.
    /// </summary>
    public virtual ICollection<Property> NodeTypeProperties { get; set; } = [];

    /// <summary>
    /// Gets the runtime properties as a key-value dictionary.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public Dictionary<string, string?> Properties =>
        NodeTypeProperties.Where(p => !string.IsNullOrWhiteSpace(p.Name)).ToDictionary(p => p.Name, p => p.DefaultValue);

    /// <summary>
    /// Gets all Property definitions in the inheritance chain.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public IEnumerable<Property> ResolvedProperties =>
        InheritanceChain
            .SelectMany(t => t.NodeTypeProperties)
            .Where(p => p.IsActive && p.Discriminator == EntityTypes.NodeType)
            .OrderBy(p => p.Position);

    /// <summary>
    /// Gets all EdgeType definitions in the inheritance chain, grouped by label to handle overrides.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public IEnumerable<IGrouping<string, EdgeType>> ResolvedEdgeTypesByLabel =>
        InheritanceChain
            .SelectMany(nt => nt.EdgeTypes)
            .GroupBy(t => t.Label);
}
