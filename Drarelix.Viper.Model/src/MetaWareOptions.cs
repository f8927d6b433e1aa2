/*
 * Immutable record carrying six settings, with equality compared by value.
 */
namespace Drarelix.Viper.Model;

public sealed record MetaWareOptions(
    string Shape,
    int Clusters,
    int SampleCount,
    int BatchSize,
    int VBufferSize,
    bool ReGenerateData);
