namespace Drarelix.Viper.Model;

/// <summary>
/// The kind of a unit, one per nested record of Unit.
/// </summary>
public enum UnitType
{
    Compound,
    Function
}
