namespace Drarelix.Natrix.Model.Contracts
{
    /// <summary>
    ///     A contract given by an expression and a message
    /// </summary>
    public class ExpressionContract
        : Contract
    {
        public string Expression { get; }

        public string Message { get; }

        /// <summary>
        /// The expression is kept as text; Message is also what ToString returns.
        /// </summary>
        public ExpressionContract(string expression, string message)
        {
            Expression = expression;
            Message = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
