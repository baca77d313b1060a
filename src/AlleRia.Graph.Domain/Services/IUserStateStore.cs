using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for user state storage - stores UserStateSnapshot records.
/// </summary>
public interface IUserStateStore
{
    /// <summary>Stores a user state snapshot.</summary>
    Task StoreSnapshotAsync(Guid userId, UserStateSnapshot snapshot, CancellationToken cancellationToken = default);
    
    /// <summary>Loads a user state snapshot by user ID.</summary>
    Task<UserStateSnapshot?> LoadSnapshotAsync(Guid userId, CancellationToken cancellationToken = default);
    
    /// <summary>Deletes a user state snapshot by user ID.</summary>
    Task<bool> DeleteSnapshotAsync(Guid userId, CancellationToken cancellationToken = default);
    
    /// <summary>Checks if a snapshot exists for a user ID.</summary>
    Task<bool> ExistsAsync(Guid userId, CancellationToken cancellationToken = default);
    
    /// <summary>Gets the version of a user's state.</summary>
    Task<int> GetVersionAsync(Guid userId, CancellationToken cancellationToken = default);
}
