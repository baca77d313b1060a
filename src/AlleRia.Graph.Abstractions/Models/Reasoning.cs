using AlleRia.Graph.Abstractions.Enums;

namespace AlleRia.Graph.Abstractions.Models;

/// <summary>
/// The promotion state of a workflow.
/// </summary>
public class WorkflowPromotionState
{
    /// <summary>Gets or sets the reasoning level.</summary>
    public ReasoningLevel Level { get; set; } = ReasoningLevel.High;

    /// <summary>Gets or sets the successes in a row.</summary>
    public int ConsecutiveSuccesses { get; set; }

    /// <summary>Gets or sets the failures in a row.</summary>
    public int ConsecutiveFailures { get; set; }

    /// <summary>Gets or sets whether the workflow must be reasoned again.</summary>
    public bool RequiresReReasoning { get; set; }
}

/// <summary>
/// A workflow of tool calls.
/// </summary>
public class ReasoningWorkflow
{
    /// <summary>Gets or sets the reasoning level.</summary>
    public ReasoningLevel Level { get; set; }

    /// <summary>Gets or sets the tool calls.</summary>
    public List<ReasoningToolCall> ToolCalls { get; set; } = [];

    /// <summary>Gets or sets whether the workflow is approved.</summary>
    public bool IsApproved { get; set; }

    /// <summary>Gets or sets the assumptions the workflow rests on.</summary>
    public List<ReasoningAssumption> Assumptions { get; set; } = [];
}

/// <summary>
/// A tool call of a workflow.
/// </summary>
public class ReasoningToolCall
{
    /// <summary>Gets or sets whether the call gives the same result for the same input.</summary>
    public bool IsDeterministic { get; set; }
}

/// <summary>
/// A fact a workflow expects.
/// </summary>
public class ReasoningAssumption
{
    /// <summary>Gets or sets the fact key.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Gets or sets the expected value.</summary>
    public string ExpectedValue { get; set; } = string.Empty;
}

/// <summary>
/// What a workflow may do.
/// </summary>
public class ExecutionPolicyResult
{
    /// <summary>Gets or sets the allowed tool calls.</summary>
    public List<ReasoningToolCall> AllowedToolCalls { get; set; } = [];

    /// <summary>Gets or sets whether synthetic planning is allowed.</summary>
    public bool AllowSyntheticPlanning { get; set; }
}

/// <summary>
/// The facts reasoning runs on.
/// </summary>
public class ReasoningContext
{
    /// <summary>Gets or sets the facts.</summary>
    public Dictionary<string, string> Facts { get; set; } = [];
}

/// <summary>
/// A stored reasoning result.
/// </summary>
public class ReasoningCheckpoint
{
    /// <summary>Gets or sets the hash of the context it was made in.</summary>
    public string ContextSignature { get; set; } = string.Empty;
}

/// <summary>
/// Whether a checkpoint can be reused.
/// </summary>
public class ReasoningReuseDecision
{
    /// <summary>Gets or sets whether it can be reused.</summary>
    public bool CanReuse { get; set; }

    /// <summary>Gets or sets the reasoning level needed.</summary>
    public ReasoningLevel RequiredReasoningLevel { get; set; }

    /// <summary>Gets or sets the hash of the current context.</summary>
    public string CurrentContextSignature { get; set; } = string.Empty;
}
