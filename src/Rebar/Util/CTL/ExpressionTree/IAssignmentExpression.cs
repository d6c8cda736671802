namespace Rebar.Util.CTL.ExpressionTree
{
    /// <summary>
    /// Marks an expression that writes to its target (=, ++, --).
    /// </summary>
    public interface IAssignmentExpression
    {
    }
}
