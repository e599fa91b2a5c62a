using System.Collections.Generic;

public class UnlockScript
{
    /// <summary>
    /// Name of the item
    /// </summary>
    public string Name;
    /// <summary>
    /// Upon which trigger should the Expressions be evaluated
    /// </summary>
    public EvaluationTrigger EvaluationTrigger;
    /// <summary>
    /// List of expressions. If any expression fails the evaluation will exit
    /// </summary>
    public List<ScriptExpression> Expressions;

    public UnlockScript()
    {
        Expressions = new List<ScriptExpression>();
    }

    /// <summary>
    /// Stops at the first expression that returns false, and later ones are not evaluated. Checks
    /// must therefore come before the unlocks they guard. An empty list does nothing.
    /// </summary>
    public void Evaluate(UnlockManager manager)
    {
        for (int i = 0, count = Expressions.Count; i < count; i++)
        {
            if (false == Expressions[i].Evaluate(manager))
            {
                break;
            }
        }
    }

    public override string ToString()
    {
        // A null or empty name displays as "Untitled".
        return string.IsNullOrEmpty(Name) ? "Untitled" : Name;
    }
}
