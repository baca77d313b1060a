using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Interface for checkpoint storage - stores ChangeSets and Checkpoints.
/// </summary>
public interface ICheckpointStore
{
    /// <summary>Stores a ChangeSet record.</summary>
    Task StoreChangeSetAsync(ChangeSet changeSet, CancellationToken cancellationToken = default);
    
    /// <summary>Loads a ChangeSet by ID.</summary>
    Task<ChangeSet?> LoadChangeSetAsync(string changeSetId, CancellationToken cancellationToken = default);
    
    /// <summary>Stores a Checkpoint object.</summary>
    Task StoreCheckpointAsync(CheckpointRecord checkpoint, CancellationToken cancellationToken = default);
    
    /// <summary>Loads a Checkpoint by ID.</summary>
    Task<CheckpointRecord?> LoadCheckpointAsync(string checkpointId, CancellationToken cancellationToken = default);
    
    /// <summary>Deletes a Checkpoint by ID.</summary>
    Task<bool> DeleteCheckpointAsync(string checkpointId, CancellationToken cancellationToken = default);
    
    /// <summary>Checks if a checkpoint exists by ID.</summary>
    Task<bool> CheckpointExistsAsync(string checkpointId, CancellationToken cancellationToken = default);
}
