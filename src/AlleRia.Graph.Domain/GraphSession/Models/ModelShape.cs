/*
 * Holds a model's name and property list and renders them as one canonical string that is used for
 * hashing.
 */
namespace AlleRia.Graph.Domain.GraphSession.Models;

public class ModelShape
{
    public string ModelName { get; set; } = string.Empty;
    public List<PropertyShape> Properties { get; set; } = new();

    public string ToCanonicalString()
    {
        // For example, User with Email:string (Order 1) and Id:Guid (Order 0) gives
        // "Model:User|Id:Guid|Email:string"; equal Orders keep list order.
        var ordered = Properties.OrderBy(p => p.Order).ToList();
        var parts = new List<string> { $"Model:{ModelName}" };
        foreach (var p in ordered)
        {
            parts.Add($"{p.Name}:{p.Type}");
        }
        return string.Join("|", parts);
    }
}

public class PropertyShape
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public int Order { get; set; }
}
