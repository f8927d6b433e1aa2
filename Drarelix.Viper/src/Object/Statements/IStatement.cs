namespace Drarelix.Viper.Object.Statements;

/// <summary>
/// One entry of a function body: a call, a loop or a while loop.
/// </summary>
public interface IStatement
{
}
