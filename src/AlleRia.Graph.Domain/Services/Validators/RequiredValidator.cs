/*
 * Passes when the property holds a value and otherwise fails with the rule's message template or
 * "<property> is required". The rule's expression is not read.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property has a non-null, non-empty value.
    /// </summary>
    public class RequiredValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.Required;

        public Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            // A string must contain at least one non-whitespace character, so "" and "  " fail.
            // Any non-string, including 0, false or an empty collection, counts as present.
            var hasValue = context.Value switch
            {
                null => false,
                string s => !string.IsNullOrWhiteSpace(s),
                _ => true
            };

            if (hasValue)
                return Task.FromResult(RuleValidationResult.Pass(rule));

            var message = RenderMessage(rule.Message, context)
                ?? $"{context.PropertyName} is required";

            return Task.FromResult(RuleValidationResult.Fail(message, rule));
        }

        private static string? RenderMessage(string? template, RuleValidationContext context)
        {
            if (string.IsNullOrEmpty(template)) return null;

            // Only {PropertyKey} and {Value} are substituted. For a failing string, {Value}
            // becomes the empty or whitespace text itself.
            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "");
        }
    }
}
