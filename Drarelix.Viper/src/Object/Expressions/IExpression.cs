namespace Drarelix.Viper.Object.Expressions;

/// <summary>
/// A value a call argument or parameter can hold: a tensor, a constant or an iterator.
/// </summary>
public interface IExpression
{
}
