using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AlleRia.Graph.Domain.Entities;

namespace AlleRia.Graph.Domain.Services;

public class RuleTreeEvaluator : IRuleTreeEvaluator
{
    private readonly IRuleValidationService _validationService;

    public RuleTreeEvaluator(IRuleValidationService validationService)
    {
        _validationService = validationService;
    }

    public async Task<RuleTreeEvaluationResult> EvaluateTreeAsync(Rule rootRule, RuleValidationContext context, CancellationToken cancellationToken = default)
    {
        var allResults = new List<RuleValidationResult>();
        var errorMessages = new List<string>();

        var isValid = await EvaluateNodeAsync(rootRule, context, allResults, errorMessages, cancellationToken);

        return new RuleTreeEvaluationResult
        {
            IsValid = isValid,
            ErrorMessages = errorMessages,
            Results = allResults,
            RootRule = rootRule
        };
    }

    private async Task<bool> EvaluateNodeAsync(
        Rule rule,
        RuleValidationContext context,
        List<RuleValidationResult> allResults,
        List<string> errorMessages,
        CancellationToken cancellationToken)
    {
        // Check if this node is an operand (composite node)
        if (rule.OperandId.HasValue && rule.Operand != null)
        {
            var children = rule.Children?
                .Where(c => c.IsActive)
                .OrderBy(c => c.Order)
                .ToList() ?? new List<Rule>();

            if (!children.Any())
            {
                // Empty operand node - evaluate based on expression
                if (!string.IsNullOrEmpty(rule.Expression))
                {
                    return await EvaluateLeafAsync(rule, context, allResults, errorMessages, cancellationToken);
                }
                return true; // Empty operand with no expression passes
            }

            return rule.Operand.Value switch
            {
                // AND: All children must be valid
                1 => await EvaluateAndAsync(children, context, allResults, errorMessages, cancellationToken),

                // OR: At least one child must be valid
                2 => await EvaluateOrAsync(children, context, allResults, errorMessages, cancellationToken),

                // NOT: The first child must be invalid
                3 => await EvaluateNotAsync(children, context, allResults, errorMessages, cancellationToken),

                _ => true
            };
        }

        // Leaf node - actual rule to validate
        return await EvaluateLeafAsync(rule, context, allResults, errorMessages, cancellationToken);
    }

    private async Task<bool> EvaluateLeafAsync(
        Rule rule,
        RuleValidationContext context,
        List<RuleValidationResult> allResults,
        List<string> errorMessages,
        CancellationToken cancellationToken)
    {
        var result = await _validationService.ValidateAsync(rule, context, cancellationToken);
        allResults.Add(result);

        if (!result.IsValid && !string.IsNullOrEmpty(result.ErrorMessage))
        {
            errorMessages.Add(result.ErrorMessage);
        }

        return result.IsValid;
    }

    private async Task<bool> EvaluateAndAsync(
        List<Rule> children,
        RuleValidationContext context,
        List<RuleValidationResult> allResults,
        List<string> errorMessages,
        CancellationToken cancellationToken)
    {
        // ALL children must be valid for AND to succeed
        var allPassed = true;
        foreach (var child in children)
        {
            var childResult = await EvaluateNodeAsync(child, context, allResults, errorMessages, cancellationToken);
            if (!childResult)
            {
                allPassed = false;
            }
        }

        return allPassed;
    }

    private async Task<bool> EvaluateOrAsync(
        List<Rule> children,
        RuleValidationContext context,
        List<RuleValidationResult> allResults,
        List<string> errorMessages,
        CancellationToken cancellationToken)
    {
        // At least ONE child must be valid for OR to succeed
        var tempErrors = new List<string>();

        foreach (var child in children)
        {
            var childErrors = new List<string>();
            var childResult = await EvaluateNodeAsync(child, context, allResults, childErrors, cancellationToken);

            if (childResult)
            {
                // Found at least one valid child - OR succeeds
                return true;
            }

            // Collect errors from failed children
            tempErrors.AddRange(childErrors);
        }

        // If we get here, no children passed - OR fails
        errorMessages.AddRange(tempErrors);
        return false;
    }

    private async Task<bool> EvaluateNotAsync(
        List<Rule> children,
        RuleValidationContext context,
        List<RuleValidationResult> allResults,
        List<string> errorMessages,
        CancellationToken cancellationToken)
    {
        // NOT operand: Invert the result of evaluating the first child

        if (!children.Any())
        {
            return true; // Empty NOT passes
        }

        // For NOT, we evaluate the first child and invert it
        var firstChild = children.First();
        var childErrors = new List<string>();
        var childResult = await EvaluateNodeAsync(firstChild, context, allResults, childErrors, cancellationToken);

        if (childResult)
        {
            // Child passed, but NOT expects it to fail
            errorMessages.Add($"NOT condition failed: {firstChild.Name} should not have passed");
            return false;
        }

        // Child failed, which for NOT means we pass
        return true;
    }
}
