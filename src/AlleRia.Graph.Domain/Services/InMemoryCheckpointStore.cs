using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Provides an in-memory implementation of the <see cref="ICheckpointStore"/> interface for storing and retrieving checkpoint data.
/// </summary>
/// <remarks>The <see cref="InMemoryCheckpointStore"/> class is intended for scenarios where persistence is not required, such as testing or
/// temporary caching. All data is stored in memory and will be lost when the application restarts or the object is
/// disposed. This class is not thread-safe; external synchronization is required if accessed from multiple
/// threads.</remarks>
public class InMemoryCheckpointStore : ICheckpointStore
{
    private readonly Dictionary<string, ChangeSet> _changeSets = new(StringComparer.Ordinal);
    private readonly Dictionary<string, CheckpointRecord> _checkpoints = new(StringComparer.Ordinal);

     /// <summary>
    /// Stores a change set asynchronously, making it available for future retrieval.
    /// </summary>
    /// <param name="changeSet">The change set to be stored. The type and multiplicity of changes contained in the change set determine the
    /// scope of the persisted data.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous store operation. The task completes when the change set has been
    /// successfully persisted.</returns>
    public Task StoreChangeSetAsync(ChangeSet changeSet, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);

        _changeSets[changeSet.Id] = changeSet;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads the change set associated with the specified identifier asynchronously.
    /// </summary>
    /// <remarks>If the specified change set identifier does not exist, the returned task completes with a
    /// null result. The operation can be canceled by signaling the provided cancellation token, which will cause the
    /// task to be canceled.</remarks>
    /// <param name="changeSetId">The unique identifier of the change set to load. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous load operation. The task result contains the change set if found;
    /// otherwise, null.</returns>
    public Task<ChangeSet?> LoadChangeSetAsync(string changeSetId, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<ChangeSet?>(cancellationToken);

        return Task.FromResult(_changeSets.TryGetValue(changeSetId, out var changeSet) ? changeSet : null);
    }

    /// <summary>
    /// Asynchronously stores the specified checkpoint record in the checkpoint store.
    /// </summary>
    /// <remarks>If a checkpoint with the same identifier already exists, it will be overwritten by the new
    /// record. The operation can be canceled by signaling the provided cancellation token.</remarks>
    /// <param name="checkpoint">The checkpoint record to be stored. Cannot be null.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous store operation.</returns>
    public Task StoreCheckpointAsync(CheckpointRecord checkpoint, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);

        _checkpoints[checkpoint.Id] = checkpoint;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Asynchronously loads the checkpoint record associated with the specified checkpoint identifier.
    /// </summary>
    /// <param name="checkpointId">The unique identifier of the checkpoint to load. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the checkpoint record if found;
    /// otherwise, null.</returns>
    public Task<CheckpointRecord?> LoadCheckpointAsync(string checkpointId, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<CheckpointRecord?>(cancellationToken);

        return Task.FromResult(_checkpoints.TryGetValue(checkpointId, out var checkpoint) ? checkpoint : null);
    }

    /// <summary>
    /// Asynchronously deletes the checkpoint with the specified identifier if it exists.
    /// </summary>
    /// <param name="checkpointId">The unique identifier of the checkpoint to delete. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the checkpoint
    /// was found and deleted; otherwise, <see langword="false"/>.</returns>
    public Task<bool> DeleteCheckpointAsync(string checkpointId, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<bool>(cancellationToken);

        var removed = _checkpoints.Remove(checkpointId);
        return Task.FromResult(removed);
    }

    /// <summary>
    /// Determines asynchronously whether a checkpoint with the specified identifier exists.
    /// </summary>
    /// <param name="checkpointId">The unique identifier of the checkpoint to check. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the
    /// checkpoint exists; otherwise, <see langword="false"/>.</returns>
    public Task<bool> CheckpointExistsAsync(string checkpointId, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<bool>(cancellationToken);

        return Task.FromResult(_checkpoints.ContainsKey(checkpointId));
    }
}
