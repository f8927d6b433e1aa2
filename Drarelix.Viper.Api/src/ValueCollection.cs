using Drarelix.Viper.Object.Expressions;
namespace Drarelix.Viper.Api
{
    /// <summary>
    /// A simple dictionary of objects implementing IReflectionExpression that
    /// simply outputs the value of the dictionary when invoked. Useful for
    /// creating a very lightweight collection of values inside your expression
    /// parser.
    /// </summary>
    public class ValueCollection : Dictionary<string, object>, IReflectionExpression
    {
        /// <summary>
        /// The function name is the key and args are ignored; an unknown key throws instead of
        /// returning null.
        /// </summary>
        public object Invoke(string function, params object[] args)
        {
            if (!TryGetValue(function, out var value))
            {
                throw new DrarelixException("Unable to find key " + function + " in value-collection.");
            }

            return value;
        }
    }
}
