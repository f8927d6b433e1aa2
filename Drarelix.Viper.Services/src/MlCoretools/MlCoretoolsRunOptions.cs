/*
 * Mutable record holding the settings for one run: output names and folders, model input type and
 * kind, on/off switches, calibration and validation data choices, target selection, and memory and
 * tuning values. Most properties start from explicit defaults; the rest take their type's zero
 * value, such as false or an enum's zero value.
 */
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;

namespace Drarelix.Viper.Services.MlCoretools;
public record MlCoretoolsRunOptions
{
    public string OutputFileName { get; set; } = string.Empty;
    public ImValueType InputType { get; set; } = ImValueType.Float32;
    public ModelType ModelType { get; set; } = ModelType.Classification;
    /// <summary>
    /// These four switches start as false.
    /// </summary>
    public bool Interpreterless { get; set; }
    public bool UseValidationData { get; set; }
    public bool Quantize { get; set; }
    public bool Sparsity { get; set; }

    public bool ValidationOptionsEnabled { get; set; }
    public PelrebexPsocTarget Target { get; set; }
    public PelrebexValidationDataSource ValidationDataSource { get; set; }
    public PelrebexQuantizationDataSource QuantizationDataSource { get; set; } = PelrebexQuantizationDataSource.Npz;

    /// <summary>
    /// Each new instance gets two separate DataConfig objects, but a with-expression copy of this
    /// record shares them with its source, so changing a nested property affects both.
    /// </summary>
    public DataConfig CalibrationData { get; set; } = new();
    public DataConfig ValidationData { get; set; } = new();

    public string OutputDirectory { get; set; } = string.Empty;
    public FileSystemPath TempOutputDirectory { get; set; } = new("temp");

    public string ModelRoot { get; set; } = string.Empty;
    public string ModelFile { get; set; } = string.Empty;
    public string ReportFileName { get; set; } = string.Empty;

    public EthosUMemoryMode EthosUMemoryMode { get; set; }
    public EthosUOptimize EthosUOptimize { get; set; } = EthosUOptimize.Performance;
    public EthosUTensorAllocator EthosUTensorAllocator { get; set; } = EthosUTensorAllocator.HillClimb;
    public EthosUSystemConfig EthosUSystemConfig { get; set; }
    public int ArenaCacheSize { get; set; } = 2936012;
    public int RecursionLimit { get; set; } = 1000;
    public int MaxBlockDependency { get; set; } = 3;
}
