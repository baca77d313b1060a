using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property update follows an allowed state transition.
    /// Uses __current_{propertyName} in context.AllProperties to get the current value.
    /// Expression: List of allowed transitions in "current->new" format, comma-separated.
    /// Example: "Pending->Approved,Pending->Rejected,Approved->Completed"
    /// </summary>
    public class AllowedTransitionValidator : IRuleValidator
    {
        /// <summary>
        /// Compares the new value with the value stored under "__current_{PropertyName}" in
        /// AllProperties, and only accepts pairs listed in the expression.
        /// </summary>
        public RuleType RuleType => RuleType.AllowedTransition;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("AllowedTransition expression is required", rule));

            // A null new value becomes "", so clearing a set property is checked as the pair
            // "Approved->" and fails unless that exact entry is listed.
            var newValue = context.Value?.ToString() ?? "";

            // Try to get current value from context.AllProperties using special key
            var currentKey = $"__current_{context.PropertyName}";
            var currentValue = context.AllProperties.TryGetValue(currentKey, out var current)
                ? current?.ToString() ?? ""
                : "";

            // A missing key, a null current value and an empty one all pass here, so any value is
            // accepted while nothing is recorded for the property.
            if (string.IsNullOrEmpty(currentValue))
            {
                // No current value available - allow the transition (this is a create or first set)
                return Task.FromResult(RuleValidationResult.Pass(rule));
            }

            // Same value is always allowed (no transition)
            if (string.Equals(currentValue, newValue, StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(RuleValidationResult.Pass(rule));

            // Parse allowed transitions (format: "FROM->TO,FROM2->TO2")
            var allowedTransitions = ParseTransitions(rule.Expression);
            // The pair is matched as one whole string, ignoring case. Entries are trimmed only at
            // their ends, so "Pending -> Approved" with inner spaces never matches
            // "Pending->Approved".
            var requestedTransition = $"{currentValue}->{newValue}";

            // Check if this transition is allowed
            if (allowedTransitions.Contains(requestedTransition, StringComparer.OrdinalIgnoreCase))
                return Task.FromResult(RuleValidationResult.Pass(rule));

            // Here {Value} is the new value and {Expression} is the requested "from->to" pair, not
            // the rule's expression.
            var message = RenderMessage(rule.Message, context, currentValue, newValue)
                ?? $"Transition from '{currentValue}' to '{newValue}' is not allowed for {context.PropertyName}";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static HashSet<string> ParseTransitions(string expression)
        {
            return expression.Split(',')
                .Select(t => t.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, string from, string to)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", to)
                .Replace("{Expression}", $"{from}->{to}");
        }
    }
}
