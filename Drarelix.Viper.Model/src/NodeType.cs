/*
 * Enumerates node kinds without explicit values, so ApiInput is 0 and each following member counts
 * up by one.
 */
namespace Drarelix.Viper.Model;

#pragma warning disable SA1602
public enum NodeType
{
#pragma warning disable SA1602 // Enumeration items should be documented
    ApiInput,
    ApiOutput,
    Expression,
    Assert,
    Kernel,
    Recurrent,
    Layer,
    Unit,
    DotNet,
    ParameterInput,
    ParameterOutput,
    LabelList,
    ImageCollection,
    Constant,
    /// <summary>
    /// Device is 14, and inserting or reordering members shifts later numbers.
    /// </summary>
    Device,
#pragma warning restore SA1602 // Enumeration items should be documented
}
#pragma warning restore SA1602
