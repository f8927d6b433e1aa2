using Drarelix.Viper.Model;

namespace Drarelix.Viper.NatrixAdapter.Api;

/// <summary>
/// Generates the C code of a Keras preprocessor (.h5) followed by a TensorFlow Lite model.
/// </summary>
public interface IViperAdapter
{
    Task BuildAsync(string h5FilePath,
        string tfLiteFilePath, int arenaSize,
        bool enableCmsis,
        IEnumerable<string> customUnitFolders,
        PreprocessorQuantization quantization, CodeGenerationTargetPlatform platform,
        string inputShape, double inputFrequency,
        string outputDirectory,
        bool enableTimestampsApi,
        string cPrefix,
        string outputFilenameWithoutExtension,
        List<string> labels,
        IEnumerable<string> notes,
        CancellationToken cancellationToken);
}

/// <summary>
/// The fixed-point format the preprocessor input is quantized to, or none.
/// </summary>
public enum PreprocessorQuantization
{
    None,
    Q15,
    Q31
}
