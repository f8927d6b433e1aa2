/*
 * Wraps a bool as a compile constant; StringValue comes from bool.ToString, which gives "True" or
 * "False".
 */
namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// Represents a Bool
    /// </summary>
    public class BoolConstant : ICompileConstant
    {
        public bool Value { get; }

        public string StringValue => Value.ToString();

        public BoolConstant(bool value)
        {
            Value = value;
        }
    }
}
