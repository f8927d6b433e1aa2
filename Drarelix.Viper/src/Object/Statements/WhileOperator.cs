/*
 * Enumerates Any and All, the two operators a while construct can use.
 */
namespace Drarelix.Viper.Object.Statements
{
    public enum WhileOperator
    {
        Any,
        All
    }
}
