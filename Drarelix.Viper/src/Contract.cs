/*
 * Pairs an expression string with a message; ToString returns only the message, so printing a
 * contract shows its message text.
 */
namespace Drarelix.Viper
{
    public class Contract
    {
        public string Expression { get; }

        public string Message { get; }

        public Contract(string expression, string message)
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
