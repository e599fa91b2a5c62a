/// <summary>
/// The comparison operator of an expression.
/// </summary>
public enum ExpressionOp
{
    /// <summary>
    /// Equals is zero, and the XML reader also falls back to it.
    /// </summary>
    Equals,
    Greater,
    Less
}
