/*
 * Turns a loosely typed annotation dictionary into a ModelShape and fingerprints a shape as the
 * lowercase hex SHA-256 of its canonical string. Shapes with the same name and the same ordered
 * property names and types therefore hash alike.
 */
using System.Security.Cryptography;
using System.Text;
using AlleRia.Graph.Domain.GraphSession.Models;

namespace AlleRia.Graph.Domain.GraphSession;

public class ModelShapeService
{
    public ModelShape ComputeCanonicalShape(Dictionary<string, object> annotations)
    {
        // Convert annotations dictionary into canonical ModelShape
        var modelName = annotations["ModelName"].ToString() ?? string.Empty;
        // Requires the keys ModelName and Properties, and each property entry needs Name, Type and
        // a boxed int Order; a missing key or a differently typed value throws.
        var propertiesArray = (List<Dictionary<string, object>>)annotations["Properties"];

        var shape = new ModelShape
        {
            ModelName = modelName,
            Properties = propertiesArray.Select(p => new PropertyShape
            {
                Name = p["Name"].ToString() ?? string.Empty,
                Type = p["Type"].ToString() ?? string.Empty,
                Order = (int)p["Order"]
            }).ToList()
        };

        return shape;
    }

    public string ComputeShapeHash(ModelShape shape)
    {
        // Calculate SHA256 hash of canonical string
        var canonical = shape.ToCanonicalString();
        return ComputeShapeHash(canonical);
    }

    public string ComputeShapeHash(string canonicalShape)
    {
        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(canonicalShape));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
