using AlleRia.Graph.Abstractions;
using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Service for retrieving user context information.
/// Provides access to user-specific data and hierarchical tree structure.
/// </summary>
public interface IUserContextService
{
    /// <summary>
    /// Gets the context information for the currently authenticated user, or a new user context if no user is authenticated.
    /// </summary>
    Task<UserContextResponse> GetUserContextAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the child nodes for a specific parent node by traversing edges with specified labels.
    /// </summary>
    Task<IReadOnlyList<TreeItem>> GetChildrenAsync(NodeKey nodeKey, IEnumerable<string>? edgeLabels = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Expands the user context graph up to a specified depth, traversing edges from the user context.
    /// </summary>
    Task<ExpandedTreeResponse> ExpandUserContextAsync(Guid? userId = null, int depth = 1, IEnumerable<string>? edgeLabels = null, IEnumerable<string>? typeFilter = null, CancellationToken cancellationToken = default);
}
