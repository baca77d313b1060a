/*
 * Asks a caller-supplied CheckUniqueAsync callback whether the value is free, so the lookup itself
 * happens outside this class. The callback receives the property name, the raw value and the
 * context's entity id. It returns true for a unique value, and the rule passes.
 */
using AlleRia.Graph.Abstractions.Enums;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services.Validators
{
    /// <summary>
    /// Validates that a property value is unique across all entities of the same type.
    /// This validator requires database access to check for duplicates.
    /// Expression: Not used (property name comes from context).
    /// </summary>
    public class UniqueValidator : IRuleValidator
    {
        public RuleType RuleType => RuleType.Unique;

        public async Task<RuleValidationResult> ValidateAsync(Rule rule, RuleValidationContext context, CancellationToken cancellationToken = default)
        {
            // Without a callback, the rule fails instead of passing unchecked.
            if (context.CheckUniqueAsync == null)
                return RuleValidationResult.Fail("Unique validation requires CheckUniqueAsync to be configured", rule);

            var valueStr = context.Value?.ToString();
            // Null values and values whose ToString is empty skip the check and pass, so several
            // entities can leave the property unset.
            if (string.IsNullOrEmpty(valueStr))
                return RuleValidationResult.Pass(rule);

            // The callback receives the original object, not the string form used in the emptiness
            // check above.
            var isUnique = await context.CheckUniqueAsync(
                context.PropertyName,
                context.Value,
                context.EntityId,
                cancellationToken);

            if (isUnique)
                return RuleValidationResult.Pass(rule);

            var message = RenderMessage(rule.Message, context)
                ?? $"{context.PropertyName} with value '{context.Value}' already exists";

            return RuleValidationResult.Fail(message, rule);
        }

        private static string? RenderMessage(string? template, RuleValidationContext context)
        {
            if (string.IsNullOrEmpty(template)) return null;

            return template
                .Replace("{PropertyKey}", context.PropertyName)
                .Replace("{Value}", context.Value?.ToString() ?? "");
        }
    }
}
