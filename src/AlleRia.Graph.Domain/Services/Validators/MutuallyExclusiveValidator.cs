/*
 * Fails when both the validated property and a sibling named by the expression hold a value. A
 * value counts as set when it is not null and, for strings, not empty or whitespace. Any
 * non-string, including false or 0, counts as set. A sibling missing from the property map counts
 * as unset, so the rule passes.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property cannot be set when a sibling property has a value.
    /// Expression: The name of the other property.
    /// Example: ReplacementOfId cannot be set when OriginalJobId is set
    /// </summary>
    public class MutuallyExclusiveValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.MutuallyExclusive;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rule.Expression))
                return Task.FromResult(RuleValidationResult.Fail("MutuallyExclusive expression (other property name) is required", rule));

            // The name is trimmed so " OriginalJobId" still finds its key. Beyond that, whether
            // the lookup ignores case depends on the dictionary's own comparer.
            var otherPropertyName = rule.Expression.Trim();
            var thisValue = context.Value;

            var hasThisValue = HasValue(thisValue);
            var hasOtherValue = context.AllProperties.TryGetValue(otherPropertyName, out var otherValue)
                && HasValue(otherValue);

            // Only the case where both sides are set fails. Either side alone, or neither, passes.
            if (hasThisValue && hasOtherValue)
            {
                var message = RenderMessage(rule.Message, context, otherPropertyName)
                    ?? $"{context.PropertyName} and {otherPropertyName} cannot be used together";

                return Task.FromResult(RuleValidationResult.Fail(message, rule));
            }

            return Task.FromResult(RuleValidationResult.Pass(rule));
        }

        /// <summary>
        /// For example, "  " is unset, while 0 and false are set.
        /// </summary>
        private static bool HasValue(object? value)
        {
            return value switch
            {
                null => false,
                string s => !string.IsNullOrWhiteSpace(s),
                _ => true
            };
        }

        private static string? RenderMessage(string? template, RuleValidationContext context, string otherProperty)
        {
            if (string.IsNullOrEmpty(template)) return null;

            // {Expression} is filled with the sibling's name, not its value.
            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "")
                .Replace("{Expression}", otherProperty);
        }
    }
}
