using System.Security.Cryptography;
using System.Text;

namespace AlleRia.Graph.Domain.Identity;

public static partial class DeterministicId
{
    /// <summary>
    /// Creates a name-based UUID version 5 (SHA-1, RFC 4122) of a name within a namespace.
    /// </summary>
    public static Guid Create(Guid namespaceId, string name)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var data = new byte[16 + nameBytes.Length];
        WriteGuidToBigEndian(data, namespaceId);
        nameBytes.CopyTo(data, 16);

        var hash = SHA1.HashData(data);
        // Byte 6 gets high nibble 5 (version 5); byte 8 gets top bits 10 (RFC 4122 variant). The
        // rest of the hash is kept.
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);

        return ReadGuidFromBigEndian(hash.AsSpan(0, 16));
    }
}
