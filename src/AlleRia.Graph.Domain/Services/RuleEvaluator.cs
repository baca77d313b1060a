/*
 * Evaluates a rule's expression string with NCalc after textual substitution. PreprocessExpression
 * first inlines ${Context.X} variables and ${Context.Services('svc')('call')} results as NCalc
 * literals. Identifiers still left in the expression are then resolved as NCalc parameters from
 * the context's Properties during asynchronous evaluation. EvaluateAsync maps the outcome to a
 * passed, failed or error result.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using AlleRia.Graph.Domain.Entities;
using NCalc;

namespace AlleRia.Graph.Domain.Services;

/// <summary>
/// Evaluates rule expressions using NCalc with token replacement support.
/// </summary>
public partial class RuleEvaluator : IRuleEvaluator
{
    [System.Text.RegularExpressions.GeneratedRegex(@"\[(\w+)\]")]
    private static partial Regex PropertyReferenceRegex();
    
    [System.Text.RegularExpressions.GeneratedRegex(@"\$\{Context\.(\w+)\}")]
    private static partial Regex ContextVariableRegex();
    
    /// <summary>
    /// Captures the service name and the quoted call text, which may itself contain [Property]
    /// references.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\$\{Context\.Services\('(\w+)'\)\('([^']+)'\)\}")]
    private static partial Regex ServiceCallRegex();

    /// <summary>
    /// Evaluates a rule's expression.
    /// </summary>
    public async Task<RuleEvaluationResult> EvaluateAsync(
        Rule rule,
        RuleEvaluationContext context,
        CancellationToken cancellationToken = default)
    {
        // A rule with no expression passes without evaluating anything.
        if (string.IsNullOrWhiteSpace(rule.Expression))
        {
            return RuleEvaluationResult.Passed(rule, true);
        }

        try
        {
            var evaluatedExpression = await EvaluateExpressionAsync(rule.Expression, context, cancellationToken);
            
            // The result should be a boolean
            if (evaluatedExpression is bool boolResult)
            {
                // Only a boolean false fails the rule, using the rule's own message. Any
                // non-boolean value, null included, counts as passed and is returned as the
                // result.
                return boolResult 
                    ? RuleEvaluationResult.Passed(rule, true)
                    : RuleEvaluationResult.Failed(rule, rule.Message, false);
            }
            
            // Non-boolean result - treat as passed
            return RuleEvaluationResult.Passed(rule, evaluatedExpression);
        }
        catch (Exception ex)
        {
            // Parse errors, unknown parameters and exceptions thrown by service functions all end
            // here as an Error result instead of propagating.
            return RuleEvaluationResult.Error(rule, ex.Message);
        }
    }

    /// <summary>
    /// Evaluates an expression string with context.
    /// </summary>
    public async Task<object?> EvaluateExpressionAsync(
        string expression,
        RuleEvaluationContext context,
        CancellationToken cancellationToken = default)
    {
        // First, replace known tokens with their values
        var processedExpression = PreprocessExpression(expression, context);
        
        // Create NCalc expression
        var ncalcExpression = new AsyncExpression(processedExpression);
        
        // Resolve parameters from the properties
        ncalcExpression.EvaluateParameterAsync += (name, args) =>
        {
            // A parameter missing from Properties throws, so an expression naming an unknown
            // property ends as an Error result rather than evaluating against null.
            if (context.Properties.TryGetValue(name, out var value))
            {
                args.Result = ConvertToNCalcValue(value);
            }
            else
            {
                throw new InvalidOperationException($"{name} not found");
            }
            return ValueTask.CompletedTask;
        };

        // Evaluate
        return await ncalcExpression.EvaluateAsync();
    }

    /// <summary>
    /// Preprocesses an expression to handle special tokens.
    /// </summary>
    private static string PreprocessExpression(string expression, RuleEvaluationContext context)
    {
        var result = expression;
        
        // Replace context variable references ${Context.Property}
        result = ContextVariableRegex().Replace(result, match =>
        {
            var key = match.Groups[1].Value;
            // For example, Region set to EU turns ${Context.Region} into 'EU'. Unknown variables
            // are left as the original ${Context.X} text for NCalc to see.
            if (context.ContextVariables.TryGetValue(key, out var value))
            {
                return FormatValueForExpression(value);
            }
            return match.Value; // Keep original if not found
        });
        
        // Replace service calls ${Context.Services('service')('method')}
        result = ServiceCallRegex().Replace(result, match =>
        {
            var serviceName = match.Groups[1].Value;
            var methodCall = match.Groups[2].Value;
            
            // A null Services map leaves the token unchanged, the same as an unknown service name.
            if (context.Services?.TryGetValue(serviceName, out var serviceFunc) == true)
            {
                // Replace [PropertyKey] in method call with actual value
                var resolvedCall = PropertyReferenceRegex().Replace(methodCall, propMatch =>
                {
                    var propKey = propMatch.Groups[1].Value;
                    if (context.Properties.TryGetValue(propKey, out var value))
                    {
                        // Property values are pasted into the call text raw and unquoted; a null
                        // becomes empty and an unknown [Key] stays as written.
                        return value?.ToString() ?? "";
                    }
                    return propMatch.Value;
                });
                
                var serviceResult = serviceFunc(resolvedCall);
                return FormatValueForExpression(serviceResult);
            }
            return match.Value;
        });

        return result;
    }

    /// <summary>
    /// Formats a value for use in an NCalc expression.
    /// </summary>
    private static string FormatValueForExpression(object? value)
    {
        // Strings are quoted with backslashes and single quotes escaped, so O'Brien becomes
        // 'O\'Brien'. Booleans are lowercased because bool.ToString gives True, and numbers use
        // the invariant culture so 1.5 never turns into 1,5.
        return value switch
        {
            null => "null",
            string s => $"'{s.Replace("\\", "\\\\").Replace("'", "\\'")}'",
            bool b => b.ToString().ToLowerInvariant(),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null"
        };
    }

    /// <summary>
    /// Converts a .NET value to an NCalc-compatible value.
    /// </summary>
    private static object? ConvertToNCalcValue(object? value)
    {
        switch (value)
        {
            case null:
                return null;
            // Strings are tried as int, then as invariant double, then as bool: 42 becomes int 42,
            // 3.5 a double and true a bool. Anything else, including non-string types such as
            // dates, is passed on as its ToString text.
            case int or long or double or float or decimal or bool:
                return value;
            case string s when int.TryParse(s, out var i):
                return i;
            case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d):
                return d;
            case string s when bool.TryParse(s, out var b):
                return b;
            default:
                return value.ToString();
        }
    }
}
