/*
 * Wraps an integer connection id, which prints as the bare number.
 */
namespace Drarelix.Viper.Model;

public readonly record struct ConnectionId(int Id)
{
    public override string ToString() => Id.ToString();
}
