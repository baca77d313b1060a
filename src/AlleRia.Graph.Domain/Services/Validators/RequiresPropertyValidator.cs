/*
 * Passes only when a sibling property named by the expression is in the full property map with a
 * value, where null and whitespace-only strings count as unset. The validated property's own value
 * is not examined, so the sibling alone decides the outcome.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property requires another property to be set.
    /// Expression: The name of the required property.
    /// Example: ApprovalDate requires ApprovedBy to be set
    /// </summary>
    public class RequiresPropertyValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.RequiresProperty;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("RequiresProperty expression (required property name) is required", rule));

            // The name is trimmed so surrounding spaces in the expression do not miss the key.
            var requiredPropertyName = rule.Expression.Trim();

            // Check if the required property has a value
            if (context.AllProperties.TryGetValue(requiredPropertyName, out var requiredValue) &&
                HasValue(requiredValue))
            {
                return Task.FromResult(RuleValidationResult.Pass(rule));
            }

            // The default message names the sibling, not the validated property, e.g. "ApprovedBy
            // is required".
            var message = RenderMessage(rule.Message, context, requiredPropertyName)
                ?? $"{requiredPropertyName} is required";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static bool HasValue(object? value)
        {
            return value switch
            {
                null => false,
                string s => !string.IsNullOrWhiteSpace(s),
                _ => true
            };
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, string requiredProperty)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", requiredProperty);
        }
    }
}
