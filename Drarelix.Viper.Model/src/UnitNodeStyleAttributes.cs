namespace Drarelix.Viper.Model;

/// <summary>
/// Flags of how a unit's node is drawn; they combine, e.g. Compact | Dataset.
/// </summary>
[Flags]
public enum UnitNodeStyleAttributes
{
    None = 0,
    Compact = 1,
    Dataset = 2
}
