/*
 * Mutable record naming a data file plus column range and sample count.
 */
namespace Drarelix.Viper.Services.MlCoretools;
public record DataConfig
{
    public string DataFileName { get; set; } = string.Empty;
    public int StartColumn { get; set; }
    public int NumColumns { get; set; } = 999;
    public int SampleCount { get; set; } = 1000;
}
