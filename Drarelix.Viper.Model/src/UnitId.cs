/*
 * Value-type wrapper for a unit id string that prints as the raw string.
 */
namespace Drarelix.Viper.Model;

public readonly record struct UnitId(string Id)
{
    public override string ToString() => Id;
}
