using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Response containing user context and tree navigation data.
/// </summary>
public class UserContextResponse
{
    /// <summary>
    /// Gets the user information.
    /// </summary>
    public required TreeItem User { get; init; }

    /// <summary>
    /// Gets the user's capabilities.
    /// </summary>
    public IReadOnlyList<string> Capabilities { get; init; } = [];

    /// <summary>
    /// Gets the authorized root nodes for the user.
    /// </summary>
    public required IReadOnlyList<TreeItem> Roots { get; init; }
}
