namespace Drarelix.Viper.Services.MlCoretools;

/// <summary>
/// The microcontroller a model is exported for.
/// </summary>
public enum PelrebexPsocTarget
{
    Psoc6,
    PsocEdgeM55U55,
    PsocEdgeM33NNLite,
    XMC7200,
    XMC7100,
    XMC7100_2
}

/// <summary>
/// Where the data for validating the exported model comes from.
/// </summary>
public enum PelrebexValidationDataSource
{
    None,
    Npz,
    Csv,
    RecursiveDirectorySearch,
    RecursiveDirectorySearchJpeg,
    ProjectFile
}

/// <summary>
/// Where the calibration data for quantizing the model comes from.
/// </summary>
public enum PelrebexQuantizationDataSource
{
    ProjectDirectory,
    Npz,
    Csv,
    RecursiveDirectorySearch,
    RecursiveDirectorySearchJpeg,
    ProjectFile
}

/// <summary>
/// The task the model was trained for.
/// </summary>
public enum ModelType
{
    Classification,
    Regression
}
