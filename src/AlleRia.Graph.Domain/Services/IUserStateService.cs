using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Service for managing user state as an in-memory graph.
/// Provides read access to derived user state and mutation support for synthetic edges.
/// </summary>
public interface IUserStateService
{
    /// <summary>Get the current user state, loading from store if not cached.</summary>
    Task<UserState> GetUserStateAsync(CancellationToken cancellationToken = default);
    
    /// <summary>Trigger a rebuild of the user state from work items.</summary>
    Task<UserState> RefreshFromWorkItemsAsync(CancellationToken cancellationToken = default);
    
    /// <summary>Add a synthetic edge to the user state graph.</summary>
    Task AddSyntheticEdgeAsync(string sourceKey, string targetKey, string label, double weight = 0, CancellationToken cancellationToken = default);
    
    /// <summary>Attach evidence to a tree item in the user state graph.</summary>
    Task AttachEvidenceAsync(string treeItemKey, Evidence evidence, CancellationToken cancellationToken = default);
    
    /// <summary>Export the current user state as a transportable snapshot.</summary>
    Task<UserStateSnapshot> ExportSnapshotAsync(bool sanitize = true, CancellationToken cancellationToken = default);
    
    /// <summary>Import a user state snapshot into the system.</summary>
    Task ImportSnapshotAsync(UserStateSnapshot snapshot, CancellationToken cancellationToken = default);
}
