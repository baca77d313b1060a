using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property is required if a sibling property has a value.
    /// Expression: The name of the dependency property.
    /// Example: ReplacementOfId is required when IsReplacement is true
    /// </summary>
    public class RequiredWithValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.RequiredWith;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("RequiredWith expression (dependency property name) is required", rule));

            // The name is trimmed before lookup.
            var dependencyPropertyName = rule.Expression.Trim();

            // Check if the dependency property has a value
            if (!context.AllProperties.TryGetValue(dependencyPropertyName, out var dependencyValue) ||
                !HasValue(dependencyValue))
            {
                // Dependency property doesn't have a value, so this property isn't required
                return Task.FromResult(RuleValidationResult.Pass(rule));
            }

            // Dependency is present, check if this property has a value
            if (HasValue(context.Value))
                return Task.FromResult(RuleValidationResult.Pass(rule));

            // {Expression} renders as the dependency property name.
            var message = RenderMessage(rule.Message, context, dependencyPropertyName)
                ?? $"{context.PropertyName} is required when {dependencyPropertyName} is present";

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

        private static string? RenderMessage(string? template, RuleValidationContext context, string dependencyProperty)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", dependencyProperty);
        }
    }
}
