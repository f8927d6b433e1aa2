namespace Drarelix.Viper.Parser;

/// <summary>
/// Receiver of the System.* functions of the expression language (types, shapes and tensors).
/// </summary>
public sealed class SystemLib
{
}
