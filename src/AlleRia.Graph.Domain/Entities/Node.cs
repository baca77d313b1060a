/*
 * Represents a graph node with fixed columns, parent/child tree links, incoming and outgoing
 * edges, and an open-ended list of named string properties. Get<T> and Set<T> give one typed entry
 * point. Names in CoreProperties go through cached reflection to the real C# properties. Any other
 * name falls through to the string indexer, which reads and writes the Properties collection, and
 * Get<T> parses those strings back to the requested type.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;

using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Interfaces;

using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace AlleRia.Graph.Domain.Entities
{
    [DebuggerDisplay("{ToString()}")]
    public class Node : INode
    {
        // Known C# properties we should never delegate to Properties dictionary
        private static readonly HashSet<string> CoreProperties = new(StringComparer.OrdinalIgnoreCase)
        {
            "Id", "Name", "TypeId", "IsActive", "ParentId", "Position", "Kind"
        };

        // Cache for faster reflection property lookups
        private static readonly Dictionary<string, PropertyInfo> PropertyMap =
            typeof(Node).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => CoreProperties.Contains(p.Name))
                        .ToDictionary(p => p.Name, p => p, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Defaults to a new random Guid; entries added through the indexer copy this value into
        /// NodeId at the moment they are added.
        /// </summary>
        [Description("Is the node id.")]
        public Guid Id { get; set; } = Guid.NewGuid();

        [MaxLength(1000)]
        [MinLength(2)]
        [Description("Is the name of the node.")]
        public string Name { get; set; } = "(new)";

        [Description("Is the active status of the node.")]
        public bool IsActive { get; set; } = true;

        [MaxLength(100)]
        [Description("Is the type of the node.")]
        public string TypeId { get; set; } = "lt.graph.node";

        [JsonIgnore]
        [ValidateNever]
        public virtual NodeType Type { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Description("Is the kind of the node.")]
        public NodeKinds? Kind { get; set; }

        [Description("Is the parent node ID.")]
        public Guid? ParentId { get; set; }

        [JsonIgnore]
        [ValidateNever]
        public virtual Node Parent { get; set; }

        [JsonIgnore]
        [ValidateNever]
        public virtual ICollection<Node> Children { get; set; } = new List<Node>();

        [Description("Is the position of the node inside its parent's children collection.")]
        public int Position { get; set; }

        [JsonIgnore]
        [ValidateNever]
        public virtual ICollection<Edge> IncomingEdges { get; set; } = new List<Edge>();

        [JsonIgnore]
        [ValidateNever]
        public virtual ICollection<Edge> OutgoingEdges { get; set; } = new List<Edge>();

        /// <summary>
        /// Holds every stored entry, including inactive ones; the indexer and Get&lt;T&gt; skip
        /// entries whose IsActive is false.
        /// </summary>
        [JsonIgnore]
        [ValidateNever]
        public virtual ICollection<Property> Properties { get; set; } = new List<Property>();

        [NotMapped]
        [JsonIgnore]
        public string this[string key]
        {
            // Rebuilds a case-insensitive dictionary of active entries on each read, keeping the
            // first entry per name, and returns null for an unknown key. For example, an active
            // "Size"="3" makes this["size"] return "3".
            get
            {
                var kv = Properties
                    .Where(p => p.IsActive)
                    .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.FirstOrDefault())
                    .ToDictionary(
                        p => p.Name,
                        p => p.Value,
                        StringComparer.OrdinalIgnoreCase);

                return kv.TryGetValue(key, out var val) ? val : null;
            }
            set
            {
                // Matches any entry by name ignoring case, active or not, so assigning to a
                // deactivated key reactivates and overwrites it instead of adding a duplicate.
                var existing = Properties.FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

                if (existing != null)
                {
                    existing.Value = value;
                    existing.IsActive = true;
                    return;
                }

                Properties.Add(new NodeProperty
                {
                    Name = key,
                    Value = value,
                    NodeId = Id,
                    Node = this
                });
            }
        }

        /// <summary>
        /// Names in PropertyMap are read from the real C# property; a null value there, such as an
        /// unset ParentId, returns default(T).
        /// </summary>
        public T Get<T>(string key)
        {
            if (PropertyMap.TryGetValue(key, out var prop))
            {
                var val = prop.GetValue(this);
                if (val == null) return default;

                // Gracefully deserialize float[] if stored as JSON serialized string
                if (typeof(T) == typeof(float[]) && val is string jsonString)
                {
                    return (T)(object)(System.Text.Json.JsonSerializer.Deserialize<float[]>(jsonString) ?? Array.Empty<float>());
                }

                return (T)Convert.ChangeType(val, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }

            // Any other name reads the first active stored entry. A missing or blank value returns
            // an empty string for T = string and default(T) otherwise, so Get<int>("missing") is
            // 0.
            var nodeProperty = Properties
                            .Where(p => p.IsActive)
                            .FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

            var value = nodeProperty?.Value;

            if (string.IsNullOrWhiteSpace(value))
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)string.Empty;

                return default;
            }

            var targetType = typeof(T);

            if (targetType == typeof(float[]))
            {
                return (T)(object)(System.Text.Json.JsonSerializer.Deserialize<float[]>(value) ?? Array.Empty<float>());
            }

            // Nullable targets parse as the underlying type: "red" becomes a nullable enum via
            // case-insensitive Enum.Parse, and "42" as int? gives 42. Unparsable text throws
            // rather than returning null.
            var underlying = Nullable.GetUnderlyingType(targetType);

            if (underlying != null)
            {
                // Handle enums for nullable enum types
                if (underlying.IsEnum)
                {
                    return (T)Enum.Parse(underlying, value, true);
                }

                // Handle GUIDs for nullable guid types
                if (underlying == typeof(Guid))
                {
                    return (T)(object)Guid.Parse(value);
                }

                return (T)Convert.ChangeType(value, underlying);
            }

            if (targetType.IsEnum)
            {
                return (T)Enum.Parse(targetType, value, true);
            }

            if (targetType == typeof(Guid))
            {
                return (T)(object)Guid.Parse(value);
            }

            // Convert.ChangeType uses the current culture, so numeric text such as "1.5" is read
            // according to that culture.
            return (T)Convert.ChangeType(value, targetType);
        }

        /// <summary>
        /// Core names are written through reflection. A float[] aimed at a string property is
        /// stored as JSON, and enum properties accept any value whose ToString parses
        /// case-insensitively. IConvertible values are converted to the property type, and others
        /// such as Guid are assigned as is.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            if (PropertyMap.TryGetValue(key, out var prop) && prop.CanWrite)
            {
                if (value is float[] fa && prop.PropertyType == typeof(string))
                {
                    prop.SetValue(this, System.Text.Json.JsonSerializer.Serialize(fa));
                    return;
                }

                var propertyType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (value != null && propertyType.IsEnum)
                {
                    var enumValue = Enum.Parse(propertyType, value.ToString(), true);
                    prop.SetValue(this, enumValue);
                    return;
                }

                if (value is IConvertible)
                {
                    var converted = Convert.ChangeType(value, propertyType);
                    prop.SetValue(this, converted);
                    return;
                }

                prop.SetValue(this, value);
                return;
            }

            // delegate to Properties
            if (value is float[] arr)
            {
                // Arrays are stored as JSON text, e.g. [1.5,2], which Get<float[]> deserializes
                // later.
                this[key] = System.Text.Json.JsonSerializer.Serialize(arr);
                return;
            }
            // Everything else is stored via ToString; a null value stores a null string, which
            // Get<T> treats like a missing value.
            this[key] = value?.ToString();
        }

        /// <summary>
        /// A fresh node with no loaded Type shows "[(new)] : UnknownType".
        /// </summary>
        public override string ToString()
        {
            var typeName = Type?.Name ?? "UnknownType";
            return $"[{Name}] : {typeName}";
        }

        /// <summary>
        /// Unlike the indexer, matches the name case-sensitively and also returns inactive entries,
        /// taking the first match.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            var prop = Properties.FirstOrDefault(p => p.Name == key);
            if (prop != null)
            {
                value = prop.Value;
                return true;
            }

            value = null;
            return false;
        }

    }
}
