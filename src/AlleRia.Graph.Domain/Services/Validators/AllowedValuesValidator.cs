/*
 * Checks a property value against a comma-separated list of permitted values and passes when the
 * value's string form matches one entry, ignoring case. A missing expression fails the rule
 * itself. Any other failure uses the rule's message template when one is set, and otherwise a
 * generated message listing the allowed values.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property value is one of the allowed values.
    /// Expression: Comma-separated list of allowed values (case-insensitive).
    /// Example: "Pending,InProgress,Completed,Cancelled"
    /// </summary>
    public class AllowedValuesValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.AllowedValues;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("AllowedValues expression is required", rule));

            // Entries are trimmed, so "A, B" allows "A" and "B". An empty entry, as in "A,,B",
            // becomes the empty string, and that entry then matches a null value.
            var allowedValues = rule.Expression.Split(',')
                .Select(v => v.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // A null value is compared as the empty string, and non-strings are compared by their
            // ToString form.
            var value = context.Value?.ToString() ?? "";

            if (allowedValues.Contains(value))
                return Task.FromResult(RuleValidationResult.Pass(rule));

            var message = RenderMessage(rule.Message, context, allowedValues)
                ?? $"{context.PropertyName} must be one of: {string.Join(", ", allowedValues)}";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, HashSet<string> allowedValues)
        {
            if (string.IsNullOrEmpty(template)) return null;

            // Placeholders are replaced literally. {Expression} becomes the trimmed,
            // case-insensitively de-duplicated list joined with ", ", not the raw expression text.
            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", string.Join(", ", allowedValues));
        }
    }
}
