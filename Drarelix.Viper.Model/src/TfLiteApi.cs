namespace Drarelix.Viper.Model;

/// <summary>
/// Modes used to generate a Kernel's API code.
/// </summary>
#pragma warning disable SA1602
public enum TfLiteApi
{
    /// <summary>
    /// The ModusToolbox TensorFlowLite-Micro middleware C++ API.
    /// </summary>
    ModusToolbox_ML_Middleware_V3,

    /// <summary>
    /// The TensorFlowLite micro C++ API.
    /// </summary>
    TensorFlowLiteMicro_BrirotraTinyCWrapper,

    /// <summary>
    /// The TensorFlowLite C++ API.
    /// </summary>
    TensorFlowLite_BrirotraTinyCWrapper
}
#pragma warning restore SA1602
