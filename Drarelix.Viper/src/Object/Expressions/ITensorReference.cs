namespace Drarelix.Viper.Object.Expressions;

/// <summary>
/// Anything that refers to a tensor: the tensor itself or a view of it.
/// </summary>
public interface ITensorReference
{
}
