/*
 * Applies reasoning-level policy to workflows: which tool calls may run, which approved workflows
 * still hold against current facts, and whether a checkpoint can be reused. Reuse is decided by
 * hashing the context's facts with ComputeContextHash and comparing that hash with the signature
 * stored on the checkpoint.
 */
using System.Security.Cryptography;
using System.Text;
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

public class ReasoningPolicyService
{
    public ExecutionPolicyResult EvaluateExecutionPolicy(ReasoningWorkflow workflow)
    {
        if (workflow == null)
            throw new ArgumentNullException(nameof(workflow));

        var allowSyntheticPlanning = workflow.Level == ReasoningLevel.High;
        // At None only deterministic tool calls survive. Low and High keep every call, and only
        // High allows synthetic planning.
        var toolCalls = workflow.Level == ReasoningLevel.None
            ? workflow.ToolCalls.Where(call => call.IsDeterministic).ToList()
            : workflow.ToolCalls.ToList();

        return new ExecutionPolicyResult
        {
            AllowedToolCalls = toolCalls,
            AllowSyntheticPlanning = allowSyntheticPlanning
        };
    }

    public IReadOnlyList<ReasoningWorkflow> SelectApprovedWorkflowsForLowReasoning(
        IEnumerable<ReasoningWorkflow> workflows,
        IReadOnlyDictionary<string, string>? facts)
    {
        if (workflows == null)
            throw new ArgumentNullException(nameof(workflows));

        // With null facts, workflows that state any assumption are dropped, while workflows with
        // no assumptions still pass.
        var factSource = facts ?? new Dictionary<string, string>();

        return workflows
            .Where(workflow => workflow.IsApproved)
            .Where(workflow => VerifyAssumptions(workflow.Assumptions, factSource))
            .ToList();
    }

    public bool VerifyAssumptions(
        IEnumerable<ReasoningAssumption> assumptions,
        IReadOnlyDictionary<string, string>? facts)
    {
        if (assumptions == null)
            throw new ArgumentNullException(nameof(assumptions));

        var factSource = facts ?? new Dictionary<string, string>();

        // Every assumption must hold. A missing key, or a value that differs under ordinal
        // case-sensitive comparison, fails the whole set; an empty set passes.
        foreach (var assumption in assumptions)
        {
            if (!factSource.TryGetValue(assumption.Key, out var current))
            {
                return false;
            }

            if (!string.Equals(current, assumption.ExpectedValue, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }

    public string ComputeContextHash(ReasoningContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        var sb = new StringBuilder();
        // Keys are sorted ordinally so dictionary order cannot change the hash. Facts {b: 2, a: 1}
        // are serialized as a=1|b=2, with a null value written as empty, and SHA-256 over the
        // UTF-8 bytes then gives 64 lowercase hex characters.
        foreach (var kvp in context.Facts.OrderBy(kvp => kvp.Key, StringComparer.Ordinal))
        {
            if (sb.Length > 0)
                sb.Append('|');
            sb.Append(kvp.Key);
            sb.Append('=');
            sb.Append(kvp.Value ?? string.Empty);
        }

        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    public ReasoningReuseDecision EvaluateReuseDecision(
        ReasoningCheckpoint checkpoint,
        ReasoningContext context)
    {
        if (checkpoint == null)
            throw new ArgumentNullException(nameof(checkpoint));

        var signature = ComputeContextHash(context);
        // Compared ignoring case, so a signature stored in uppercase hex still matches. A match
        // needs only Low reasoning; anything else requires High.
        var canReuse = string.Equals(checkpoint.ContextSignature, signature, StringComparison.OrdinalIgnoreCase);

        return new ReasoningReuseDecision
        {
            CanReuse = canReuse,
            RequiredReasoningLevel = canReuse ? ReasoningLevel.Low : ReasoningLevel.High,
            CurrentContextSignature = signature
        };
    }
}
