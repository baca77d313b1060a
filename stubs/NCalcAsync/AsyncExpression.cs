// Stand-in for NCalc.AsyncExpression from the NCalcAsync package, which no registry here serves.
// It keeps the members RuleEvaluator calls and hands the evaluation to NCalc.Expression (NCalcSync).
using NCalc.Handlers;

namespace NCalc;

/// <summary>
/// Handles a parameter lookup during an asynchronous evaluation.
/// </summary>
public delegate ValueTask EvaluateParameterAsyncHandler(string name, ParameterEventArgs args);

/// <summary>
/// An NCalc expression whose parameters are resolved asynchronously.
/// </summary>
public class AsyncExpression
{
    private readonly Expression _expression;

    /// <summary>
    /// Creates an expression from its text.
    /// </summary>
    public AsyncExpression(string expression)
    {
        _expression = new Expression(expression);
        _expression.EvaluateAsyncParameter += (name, args) =>
            EvaluateParameterAsync?.Invoke(name, args).AsTask() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Raised for each parameter the expression needs.
    /// </summary>
    public event EvaluateParameterAsyncHandler? EvaluateParameterAsync;

    /// <summary>
    /// Evaluates the expression.
    /// </summary>
    public ValueTask<object?> EvaluateAsync() => _expression.EvaluateAsync();
}
