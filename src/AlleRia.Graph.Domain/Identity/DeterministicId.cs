using System.Security.Cryptography;
using System.Text;

namespace AlleRia.Graph.Domain.Identity;

public static partial class DeterministicId
{
    // Fixed root namespace (NEVER CHANGE AFTER LAUNCH)
    public static readonly Guid RootNamespace =
        new("b6a5b5c2-6d4c-4b65-9a7f-3a9a1b1a7d10");

    /// <summary>
    /// Null, empty and whitespace-only values all map to the empty string, so they produce the same
    /// ids. Example: " Person " becomes "person".
    /// </summary>
    public static string Canon(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;

        // Minimal but effective canonicalization
        var s = value.Trim().ToLowerInvariant();

        // Normalize unicode forms
        s = s.Normalize(NormalizationForm.FormKC);

        return s;
    }

    // Deterministic type id: based on NodeType canonical name
    public static Guid NodeTypeGuidFromName(string nodeTypeName)
        => Create(RootNamespace, $"nodetype:{Canon(nodeTypeName)}");

    // Deterministic property id: scoped under type id
    public static Guid NodePropertyId(string nodeTypeName, string propertyKey)
    {
        // Property ids are scoped under the type id. The same key on two types gives different
        // ids, and renaming a type changes the ids of all its properties.
        var typeId = NodeTypeGuidFromName(nodeTypeName);
        var key = Canon(propertyKey);
        return Create(typeId, $"prop:{key}");
    }

    // Deterministic edge type id: based on semantic edge definition, not name
    public static Guid EdgeTypeId(
        string sourceTypeName,
        string targetTypeName,
        string direction,
        string keyOrLabel)
    {
        // The source and target enter the name as type GUIDs rather than raw names, so any
        // spelling that canonicalizes to the same name yields the same edge type id.
        var s = NodeTypeGuidFromName(sourceTypeName);
        var t = NodeTypeGuidFromName(targetTypeName);

        var d = Canon(direction);
        var k = Canon(keyOrLabel);

        // The GUIDs are written as 32 hex characters without hyphens. Example: "edge:<32 hex>-><32
        // hex>:directed:links".
        var name = $"edge:{s:N}->{t:N}:{d}:{k}";

        return Create(RootNamespace, name);
    }
    public static Guid NodeId(string graphName, string nodeName)
    {
        var canonical = $"{Canon(graphName)}:node:{Canon(nodeName)}";
        return Create(RootNamespace, canonical);
    }

    public static Guid EdgeId(string from, string to)
    {
        var canonical = $"{Canon(from)}->{Canon(to)}";
        return Create(RootNamespace, $"edge:{canonical}");
    }

    // --- Guid endianness helpers (big-endian <-> .NET GUID byte layout) ---

    private static void WriteGuidToBigEndian(Span<byte> dest, Guid guid)
    {
        // .NET Guid.ToByteArray() returns: uuid fields in little-endian + last 8 bytes raw
        // UUID wire format is big-endian for the first 3 fields.
        var b = guid.ToByteArray();

        // time_low (bytes 0..3): convert from little-endian -> big-endian
        dest[0] = b[3];
        dest[1] = b[2];
        dest[2] = b[1];
        dest[3] = b[0];

        // time_mid (bytes 4..5)
        dest[4] = b[5];
        dest[5] = b[4];

        // time_high_and_version (bytes 6..7)
        dest[6] = b[7];
        dest[7] = b[6];

        // last 8 bytes are raw
        b.AsSpan(8, 8).CopyTo(dest.Slice(8, 8));
    }

    /// <summary>
    /// This reverses the byte swaps of WriteGuidToBigEndian. src must hold at least 16 bytes, and
    /// only the first 16 are read.
    /// </summary>
    private static Guid ReadGuidFromBigEndian(ReadOnlySpan<byte> src)
    {
        // src is big-endian UUID layout (16 bytes)
        Span<byte> tmp = stackalloc byte[16];

        // time_low
        tmp[0] = src[3];
        tmp[1] = src[2];
        tmp[2] = src[1];
        tmp[3] = src[0];

        // time_mid
        tmp[4] = src[5];
        tmp[5] = src[4];

        // time_high_and_version
        tmp[6] = src[7];
        tmp[7] = src[6];

        // raw remainder
        src.Slice(8, 8).CopyTo(tmp.Slice(8, 8));

        // The Guid span constructor reads the first three fields little-endian, so the bytes above
        // are swapped back before it is called.
        return new Guid(tmp);
    }
}
