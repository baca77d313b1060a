/*
 * Tracks how much reasoning a workflow needs from a stream of checkpoint outcomes. Successes step
 * the level down from High to Low to None, and a run of failures sends it back to High and flags
 * it for re-reasoning. RecordCheckpointResult changes the given state in place and returns that
 * same instance.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Abstractions.Models;

namespace AlleRia.Graph.Domain.Services;

public class PromotionLifecycleService
{
    public int SuccessesToPromoteToLow { get; }
    public int SuccessesToPromoteToNone { get; }
    public int FailuresToDemote { get; }

    public PromotionLifecycleService(
        int successesToPromoteToLow = 2,
        int successesToPromoteToNone = 3,
        int failuresToDemote = 2)
    {
        SuccessesToPromoteToLow = successesToPromoteToLow;
        SuccessesToPromoteToNone = successesToPromoteToNone;
        FailuresToDemote = failuresToDemote;
    }

    public WorkflowPromotionState RecordCheckpointResult(
        WorkflowPromotionState state,
        CheckpointResult result)
    {
        if (state == null)
            throw new ArgumentNullException(nameof(state));

        if (result == CheckpointResult.Success)
        {
            state.ConsecutiveSuccesses++;
            state.ConsecutiveFailures = 0;
            state.RequiresReReasoning = false;

            // The success counter resets after each promotion. With the defaults, a High workflow
            // needs 2 successes to reach Low and then 3 more to reach None; once at None, further
            // successes change nothing.
            if (state.Level == ReasoningLevel.High && state.ConsecutiveSuccesses >= SuccessesToPromoteToLow)
            {
                state.Level = ReasoningLevel.Low;
                state.ConsecutiveSuccesses = 0;
            }
            else if (state.Level == ReasoningLevel.Low && state.ConsecutiveSuccesses >= SuccessesToPromoteToNone)
            {
                state.Level = ReasoningLevel.None;
                state.ConsecutiveSuccesses = 0;
            }
        }
        else if (result == CheckpointResult.Failure)
        {
            state.ConsecutiveFailures++;
            state.ConsecutiveSuccesses = 0;

            // ConsecutiveFailures is not reset here, so every failure past the threshold demotes
            // again. A CheckpointResult other than Success or Failure leaves the state untouched.
            if (state.ConsecutiveFailures >= FailuresToDemote)
            {
                state.Level = ReasoningLevel.High;
                state.RequiresReReasoning = true;
            }
        }

        return state;
    }
}
