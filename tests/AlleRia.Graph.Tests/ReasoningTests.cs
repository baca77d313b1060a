/*
 * Unit tests for the reasoning services, each built directly with no dependencies. They cover an
 * in-memory checkpoint store; the promotion lifecycle, which moves a workflow between reasoning
 * levels on checkpoint results; the policy that limits tool calls, picks reusable workflows and
 * hashes contexts; and the model shape service, which turns annotation dictionaries into a
 * canonical string and a hash.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Models;
using AlleRia.Graph.Domain.GraphSession;
using AlleRia.Graph.Domain.Services;

namespace AlleRia.Graph.Tests;

public class ReasoningTests
{
    [Fact]
    public async Task CheckpointStoreKeepsCheckpointsAndChangeSets()
    {
        var store = new InMemoryCheckpointStore();
        var checkpoint = new CheckpointRecord { Id = "cp-1" };
        var changeSet = new ChangeSet { Id = "cs-1" };

        await store.StoreCheckpointAsync(checkpoint);
        await store.StoreChangeSetAsync(changeSet);

        // Loads hand back the same instances that were stored, not copies, and an unknown id
        // yields null.
        Assert.Same(checkpoint, await store.LoadCheckpointAsync("cp-1"));
        Assert.Same(changeSet, await store.LoadChangeSetAsync("cs-1"));
        Assert.Null(await store.LoadCheckpointAsync("cp-2"));
        Assert.True(await store.CheckpointExistsAsync("cp-1"));
        // Delete reports whether something was removed, so a second delete of cp-1 returns false.
        Assert.True(await store.DeleteCheckpointAsync("cp-1"));
        Assert.False(await store.DeleteCheckpointAsync("cp-1"));
        Assert.False(await store.CheckpointExistsAsync("cp-1"));
        // A token that is already cancelled makes a load throw; ThrowsAnyAsync also accepts
        // derived exceptions such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => store.LoadChangeSetAsync("cs-1", new CancellationToken(true)));
    }

    [Fact]
    public void PromotionRaisesOnSuccessesAndDemotesOnFailures()
    {
        var lifecycle = new PromotionLifecycleService();
        var state = new WorkflowPromotionState { Level = ReasoningLevel.High };

        // From High, one success leaves the level unchanged, the second drops it to Low, and three
        // more reach None.
        lifecycle.RecordCheckpointResult(state, CheckpointResult.Success);
        Assert.Equal(ReasoningLevel.High, state.Level);
        lifecycle.RecordCheckpointResult(state, CheckpointResult.Success);
        Assert.Equal(ReasoningLevel.Low, state.Level);
        for (var i = 0; i < 3; i++) lifecycle.RecordCheckpointResult(state, CheckpointResult.Success);
        Assert.Equal(ReasoningLevel.None, state.Level);

        // A single failure at None changes nothing; the second consecutive failure sends the state
        // straight back to High and flags it for re-reasoning.
        lifecycle.RecordCheckpointResult(state, CheckpointResult.Failure);
        Assert.Equal(ReasoningLevel.None, state.Level);
        lifecycle.RecordCheckpointResult(state, CheckpointResult.Failure);
        Assert.Equal(ReasoningLevel.High, state.Level);
        Assert.True(state.RequiresReReasoning);

        // One success clears both the flag and the failure streak.
        lifecycle.RecordCheckpointResult(state, CheckpointResult.Success);
        Assert.False(state.RequiresReReasoning);
        Assert.Equal(0, state.ConsecutiveFailures);
        Assert.Throws<ArgumentNullException>(() => lifecycle.RecordCheckpointResult(null!, CheckpointResult.Success));
    }

    [Fact]
    public void PolicyLimitsToolCallsAndSelectsWorkflowsWhoseAssumptionsHold()
    {
        var policy = new ReasoningPolicyService();
        var deterministic = new ReasoningToolCall { IsDeterministic = true };
        var free = new ReasoningToolCall();
        var workflow = new ReasoningWorkflow { Level = ReasoningLevel.None, ToolCalls = [deterministic, free] };

        // At None only deterministic tool calls are allowed; at High every call is allowed, along
        // with synthetic planning.
        Assert.Equal(new[] { deterministic }, policy.EvaluateExecutionPolicy(workflow).AllowedToolCalls);
        workflow.Level = ReasoningLevel.High;
        var high = policy.EvaluateExecutionPolicy(workflow);
        Assert.Equal(2, high.AllowedToolCalls.Count);
        Assert.True(high.AllowSyntheticPlanning);

        var holds = new ReasoningWorkflow { IsApproved = true, Assumptions = [new() { Key = "schema", ExpectedValue = "v2" }] };
        var stale = new ReasoningWorkflow { IsApproved = true, Assumptions = [new() { Key = "schema", ExpectedValue = "v1" }] };
        var unapproved = new ReasoningWorkflow();
        var facts = new Dictionary<string, string> { ["schema"] = "v2" };
        // Only approved workflows whose assumptions equal the matching facts are picked: stale
        // expects v1 against v2, and unapproved fails on approval alone.
        Assert.Equal(new[] { holds }, policy.SelectApprovedWorkflowsForLowReasoning([holds, stale, unapproved], facts));
        // With no facts at all, the assumptions count as unverified.
        Assert.False(policy.VerifyAssumptions(holds.Assumptions, null));
    }

    [Fact]
    public void ContextHashDecidesReuse()
    {
        var policy = new ReasoningPolicyService();
        var context = new ReasoningContext { Facts = new() { ["b"] = "2", ["a"] = "1" } };
        var reordered = new ReasoningContext { Facts = new() { ["a"] = "1", ["b"] = "2" } };
        var hash = policy.ComputeContextHash(context);

        // The hash does not depend on the order in which facts were inserted, and it comes out as
        // 64 characters.
        Assert.Equal(hash, policy.ComputeContextHash(reordered));
        Assert.Equal(64, hash.Length);

        // The stored signature is upper-cased yet still matches, so the comparison ignores case; a
        // match allows reuse at Low.
        var reuse = policy.EvaluateReuseDecision(new ReasoningCheckpoint { ContextSignature = hash.ToUpperInvariant() }, reordered);
        Assert.True(reuse.CanReuse);
        Assert.Equal(ReasoningLevel.Low, reuse.RequiredReasoningLevel);

        // Changing one fact breaks the match, which forces High and reports the new signature.
        reordered.Facts["b"] = "3";
        var rethink = policy.EvaluateReuseDecision(new ReasoningCheckpoint { ContextSignature = hash }, reordered);
        Assert.False(rethink.CanReuse);
        Assert.Equal(ReasoningLevel.High, rethink.RequiredReasoningLevel);
        Assert.Equal(policy.ComputeContextHash(reordered), rethink.CurrentContextSignature);
    }

    [Fact]
    public void ModelShapeIsCanonicalAndHashed()
    {
        var service = new ModelShapeService();
        var annotations = new Dictionary<string, object>
        {
            ["ModelName"] = "Invoice",
            ["Properties"] = new List<Dictionary<string, object>>
            {
                new() { ["Name"] = "Total", ["Type"] = "decimal", ["Order"] = 2 },
                new() { ["Name"] = "Number", ["Type"] = "string", ["Order"] = 1 },
            },
        };

        var shape = service.ComputeCanonicalShape(annotations);

        // After the Model: prefix, properties are emitted by their Order value, so Number (1)
        // comes before Total (2) even though it is listed second.
        Assert.Equal("Model:Invoice|Number:string|Total:decimal", shape.ToCanonicalString());
        Assert.Equal(service.ComputeShapeHash(shape.ToCanonicalString()), service.ComputeShapeHash(shape));
        // The expected hash is the lowercase hex SHA-256 of the UTF-8 canonical string.
        Assert.Equal(
            Convert.ToHexString(System.Security.Cryptography.SHA256.HashData("Model:Invoice|Number:string|Total:decimal"u8)).ToLowerInvariant(),
            service.ComputeShapeHash(shape));
    }
}
