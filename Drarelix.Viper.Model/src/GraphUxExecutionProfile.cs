namespace Drarelix.Viper.Model;

/// <summary>
/// How generated code runs in the studio: as fast as it can, or as close to the board as it can.
/// </summary>
public enum GraphUxExecutionProfile
{
    Performance,
    HardwareSimilarity
}
