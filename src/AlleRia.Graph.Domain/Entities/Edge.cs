/*
 * Models a labelled, weighted link between two nodes. Each end is held as a Guid and as an
 * optional navigation object. String key/value data lives in EdgeProperties. The Properties view
 * reads that collection into a case-insensitive dictionary and writes back by merging, so
 * EdgeProperties remains the only stored copy of the key/value data.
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
    public class Edge : IEdge
    {
        [Description("Is the edge id.")]
        public Guid Id { get; set; } = Guid.NewGuid();

        [MaxLength(100)]
        [MinLength(2)]
        [Description("Is the edge label.")]
        public string Label { get; set; } = "links";

        [Description("Is the edge weight.")]
        public double Weight { get; set; }

        [Description("Is the edge is active flag.")]
        public bool IsActive { get; set; } = true;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Description("Is the edge kind.")]
        public NodeKinds? Kind { get; set; }

        [Description("Is the edge source id.")]
        public Guid SourceId { get; set; }

        [JsonIgnore]
        public virtual Node? Source { get; set; }

        [Description("Is the edge target id.")]
        public Guid TargetId { get; set; }

        [JsonIgnore]
        public virtual Node? Target { get; set; }

        /// <summary>
        /// Uses loaded node names and falls back to the Guid text, e.g. "[Alice] --links--&gt;
        /// [&lt;target guid&gt;]" when only Source is loaded.
        /// </summary>
        public override string ToString()
        {
            var src = Source?.Name ?? SourceId.ToString();
            var tgt = Target?.Name ?? TargetId.ToString();
            return $"[{src}] --{Label}--> [{tgt}]";
        }

        [NotMapped]
        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            // Builds a new dictionary on every read, so changing the returned dictionary does not
            // touch EdgeProperties. Keys that differ only in case collapse to the first entry:
            // "Color"=red then "color"=blue gives {Color: red}.
            get => EdgeProperties
                .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToDictionary(
                    p => p.Key,
                    p => p.Value,
                    StringComparer.OrdinalIgnoreCase
                );

            // Merges rather than replaces. Matching keys, in any case, get the new value, and new
            // keys are appended with EdgeId set to the current Id. Keys missing from the assigned
            // dictionary are kept.
            set
            {
                foreach (var kv in value)
                {
                    var existing = EdgeProperties
                        .FirstOrDefault(p => p.Key.Equals(kv.Key, StringComparison.OrdinalIgnoreCase));

                    if (existing != null)
                        existing.Value = kv.Value;
                    else
                        EdgeProperties.Add(new EdgeProperty
                        {
                            Key = kv.Key,
                            Value = kv.Value,
                            EdgeId = Id,
                            Edge = this
                        });
                }
            }
        }
        
        [JsonIgnore]
        public virtual ICollection<Property> EdgeProperties { get; set; } = new List<Property>();
    }
}
