using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Text.Json.Serialization;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;

namespace AlleRia.Graph.Domain.Entities;

/// <summary>
/// Represents a base class for properties with Guid based identifier and required core fields.
/// </summary>
[DebuggerDisplay("{ToString()}")]
public class Property
{
    /// <summary>
    /// Gets or sets the unique identifier for the property.
    /// </summary>
    [Description("Is the property id.")]
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the owner type of the property.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [Description("Identifies the property owner type (Node, Edge, NodeType, EdgeType).")]
    public EntityTypes Discriminator { get; set; }

    /// <summary>
    /// Gets or sets the name of the property.
    /// </summary>
    [MaxLength(100)]
    [MinLength(2)]
    [Description("Is the property name or key.")]
    public string Name { get; set; } = "(new)";

    /// <summary>
    /// Gets or sets the universal Key Name alias for the Name property.
    /// </summary>
    [NotMapped]
    public string Key
    {
        // Key has no storage of its own and only reads Name. [NotMapped] keeps it out of the
        // database mapping. It is not JsonIgnore'd, so System.Text.Json writes the same text under
        // both Name and Key.
        get { return Name; }
        // Writing Key overwrites Name. When JSON input carries both Name and Key, whichever
        // appears later in the document wins. The MinLength(2) and MaxLength(100) attributes are
        // on Name only, so annotation-based validation reports length errors against Name, not
        // Key. Nothing checks the length when Key is assigned.
        set { Name = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the property is active.
    /// </summary>
    [Description("Indicates if the property is active.")]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Gets or sets the value of the property.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the property value.")]
    public string? Value { get; set; }

    /// <summary>
    /// Gets or sets the position of the property for ordering.
    /// </summary>
    [Description("Is the property position.")]
    public int Position { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the property is required.
    /// </summary>
    [Description("Indicates if the property is required.")]
    public bool IsRequired { get; set; }

    /// <summary>
    /// Gets or sets the type of the property.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [Description("Is the property type.")]
    public PropertyTypes? Type { get; set; }

    /// <summary>
    /// Gets or sets the scope of the property.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [Description("Is the property scope.")]
    public PropertyScopes Scope { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the property is locked.
    /// </summary>
    [Description("Indicates if the property is locked.")]
    public bool IsLocked { get; set; }

    /// <summary>
    /// Gets or sets the foreign key for the associated Node.
    /// </summary>
    [Description("Is the foreign key to the associated Node.")]
    public Guid? NodeId { get; set; }

    /// <summary>
    /// Gets or sets the associated Node entity reference.
    /// </summary>
    [JsonIgnore]
    public virtual Node? Node { get; set; }

    /// <summary>
    /// Gets or sets the foreign key for the associated source property.
    /// </summary>
    [Description("Is the foreign key to the associated source property.")]
    public Guid? SourceNodeTypePropertyId { get; set; }

    /// <summary>
    /// Gets or sets the associated source property entity reference.
    /// </summary>
    [JsonIgnore]
    public virtual Property? SourceNodeTypeProperty { get; set; }

    /// <summary>
    /// Gets or sets the foreign key for the associated ComponentType.
    /// </summary>
    [Description("Is the foreign key to the associated ComponentType.")]
    public Guid? ComponentTypeId { get; set; }

    /// <summary>
    /// Gets or sets the foreign key for the associated Edge.
    /// </summary>
    [Description("Is the foreign key to the associated Edge.")]
    public Guid? EdgeId { get; set; }

    /// <summary>
    /// Gets or sets the associated Edge entity reference.
    /// </summary>
    [JsonIgnore]
    public virtual Edge? Edge { get; set; }

    /// <summary>
    /// Gets or sets the foreign key to the associated NodeType.
    /// </summary>
    [MaxLength(100)]
    [Description("Is the node type foreign key id.")]
    public string? NodeTypeId { get; set; }

    /// <summary>
    /// Gets or sets the associated NodeType.
    /// </summary>
    [JsonIgnore]
    public virtual NodeType? NodeType { get; set; }

    /// <summary>
    /// Gets the collection of vector representations associated with this property's value.
    /// </summary>
    [JsonIgnore]
    public virtual ICollection<PropertyVector> Vectors { get; set; } = [];

    /// <summary>
    /// Gets or sets the default value for the property.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the default value for the property.")]
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the comma-separated list of allowed values for select/dropdown properties.
    /// </summary>
    [MaxLength(10000)]
    [Description("Is the allowed values for select/dropdown, comma-separated.")]
    public string? AllowedValues { get; set; }

    /// <summary>
    /// Gets or sets the foreign key to the associated EdgeType.
    /// </summary>
    [Description("Is the foreign key to the associated EdgeType.")]
    public Guid? EdgeTypeId { get; set; }

    /// <summary>
    /// Gets or sets the associated EdgeType.
    /// </summary>
    [JsonIgnore]
    public virtual EdgeType? EdgeType { get; set; }
}
