using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Abstractions;

/// <summary>
/// Identifies a graph entity by its kind and instance id; its canonical form is "Kind:guid".
/// </summary>
public readonly record struct NodeKey(EntityTypes EntityTypeId, Guid? InstanceId)
{
    /// <summary>Gets the canonical string of the key.</summary>
    public string Canonical => InstanceId.HasValue ? $"{EntityTypeId}:{InstanceId.Value:D}" : EntityTypeId.ToString();

    /// <summary>
    /// Parses a canonical key.
    /// </summary>
    public static bool TryParse(string value, out NodeKey key)
    {
        key = default;
        var parts = value.Split(':');
        if (parts.Length > 2 || !Enum.TryParse<EntityTypes>(parts[0], out var entityType) || !Enum.IsDefined(entityType))
        {
            return false;
        }

        Guid? instanceId = null;
        if (parts.Length == 2)
        {
            if (!Guid.TryParse(parts[1], out var id))
            {
                return false;
            }

            instanceId = id;
        }

        key = new NodeKey(entityType, instanceId);
        return true;
    }
}

/// <summary>
/// Creates node keys.
/// </summary>
public static class NodeKeyExtensions
{
    /// <summary>Gets the key of the node with this id.</summary>
    public static NodeKey Node(this Guid id) => new(EntityTypes.Node, id);
}
