namespace Rebar.Util.CTL.Statements
{
    /// <summary>
    /// What IStatement.Run returns when a statement breaks out of its enclosing flow.
    /// </summary>
    public interface IBreakingStatement
    {
    }
}
