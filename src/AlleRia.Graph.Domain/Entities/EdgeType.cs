/*
 * Describes a schema-level rule for edges between two node types, which are referenced by string
 * ids. It carries a default label, weight, direction and flags, plus a key/value list in
 * EdgeTypeProperties. Properties exposes that list as a read-only dictionary rebuilt on each
 * access.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Text.Json.Serialization;

using AlleRia.Graph.Abstractions.Definitions;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;

namespace AlleRia.Graph.Domain.Entities
{
    [DebuggerDisplay("{ToString()}")]
    public class EdgeType : IEdgeType
    {
        #region Properties

        [Description("Is the edge type id.")]
        public Guid Id { get; set; }

        [MaxLength(100)]
        [MinLength(2)]
        [Description("Is the edge type label.")]
        public string Label { get; set; } = "links";

        /// <summary>
        /// Defaults to 1.0 here, whereas Edge.Weight starts at 0.
        /// </summary>
        [Description("Is the edge type weight.")]
        public double Weight { get; set; } = 1.0d;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Description("Is the edge type direction.")]
        public EdgeDirection Direction { get; set; } = EdgeDirection.Directed;

        /// <summary>
        /// Holds the source node type's id as text; ToString prints it directly, so it shows even
        /// when Source is not loaded.
        /// </summary>
        [MaxLength(100)]
        [Description("Is the edge type source id.")]
        public string SourceId { get; set; }

        [MaxLength(100)]
        [Description("Is the edge type target id.")]
        public string TargetId { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Description("Is the edge type kind.")]
        public NodeKinds? Kind { get; set; }

        [MaxLength(1000)]
        [Description("Is the edge type description.")]
        public string Description { get; set; }

        [Description("Is the edge type required.")]
        public bool IsRequired { get; set; }

        [Description("Is the edge type multiple.")]
        public bool IsMultiple { get; set; }

        [Description("Is the edge type soft.")]
        public bool IsSoft { get; set; }

        [Description("Is the edge type immutable.")]
        public bool IsImmutable { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Description("Is the edge type type.")]
        public EdgeTypes Type { get; set; }

        #endregion

        #region Navigation Properties

        public virtual NodeType Source { get; set; }
        public virtual NodeType Target { get; set; }

        public virtual ICollection<Property> EdgeTypeProperties { get; set; } = new List<Property>();

        /// <summary>
        /// Skips null, empty or whitespace keys. The dictionary is case-sensitive, and two entries
        /// with the same key make ToDictionary throw ArgumentException.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public Dictionary<string, string> Properties =>
            EdgeTypeProperties
                .Where(p => !string.IsNullOrWhiteSpace(p.Key))
                .ToDictionary(p => p.Key, p => p.Value);

        #endregion

        /// <summary>
        /// With the defaults and ids "person" and "company" this gives "[person] --links (1)--&gt;
        /// [company]"; Weight is formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"[{SourceId}] --{Label} ({Weight})--> [{TargetId}]";
        }
    }
}
