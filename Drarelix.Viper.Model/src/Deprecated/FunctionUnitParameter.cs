using System.Collections.Immutable;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.Model.Deprecated;

#pragma warning disable IAMA01


/// <summary>
/// Represents a named parameter of a function unit.
/// </summary>
public abstract record class FunctionUnitParameter
{
    /// <summary>
    /// The constructor is private, so only the records nested in this class can derive from it.
    /// That keeps the set of parameter kinds closed, and GetParameterAttributes can map each kind
    /// by type alone. Every nested record is sealed, so the order of the switch arms does not
    /// change the result. Kinds the switch does not name get ParameterAttributes.None. These
    /// include ReturnSocket, Stream, Layer and all the option records. A Handle is the one kind
    /// that reports Handle, Input and Output together.
    /// </summary>
    private FunctionUnitParameter(FunctionUnitParameterInfo info)
    {
        // Each nested record's positional Info parameter has the same name as this inherited
        // property. The compiler therefore generates no second property, and this assignment is
        // the only place the value is stored. The value is kept as passed, with no check for null.
        // Because Info is init-only, a with expression can still give a copy a different Info
        // while the original record stays unchanged.
        Info = info;
    }

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    public FunctionUnitParameterInfo Info { get; init; }

    /// <summary>
    /// Gets the parameter attributes.
    /// </summary>
    /// <returns>The parameter attributes.</returns>
    public ParameterAttributes GetParameterAttributes() => this switch
    {
        OutputSocket => ParameterAttributes.Output,
        InputSocket => ParameterAttributes.Input,
        Handle => ParameterAttributes.Handle | ParameterAttributes.Input | ParameterAttributes.Output,
        Expression => ParameterAttributes.Input,
        _ => ParameterAttributes.None,
    };

    /// <summary>
    /// The function unit parameter that is connected to the returned value.
    /// </summary>
    public sealed record class ReturnSocket(FunctionUnitParameterInfo Info, bool IsTimestamps) : FunctionUnitParameter(Info);

    /// <summary>
    /// The function unit parameter written to or feeding an axon terminal.
    /// </summary>
    public sealed record class OutputSocket(
        FunctionUnitParameterInfo Info,
        string ShapeExpression,
        string TypeExpression,
        string RateExpression,
        string ShiftExpression,
        string ScaleExpression,
        string OffsetExpression,
        bool RateIsApproximation,
        string ConditionalExpression,
        bool IsTimestamps) : FunctionUnitParameter(Info);

    /// <summary>
    /// The function unit parameter read from or fed from an axon terminal.
    /// </summary>
    public sealed record class InputSocket(FunctionUnitParameterInfo Info, bool IsOptional, bool IsTimestamps) : FunctionUnitParameter(Info);

    /// <summary>
    /// An integer number included in model architecture and training configuration.
    /// </summary>
    public sealed record class Int32Option(FunctionUnitParameterInfo Info, ParameterValueContract.Integer Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A Boolean value included in model architecture and training configuration.
    /// </summary>
    public sealed record class BooleanOption(FunctionUnitParameterInfo Info, ParameterValueContract.Boolean Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A rational number included in model architecture and training configuration.
    /// </summary>
    public sealed record class DoubleOption(FunctionUnitParameterInfo Info, ParameterValueContract.Real Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A shape included in model architecture and training configuration.
    /// </summary>
    public sealed record class ShapeOption(FunctionUnitParameterInfo Info, ParameterValueContract.Shape Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A regularizer included in model architecture and training configuration.
    /// </summary>
    public sealed record class RegularizerOption(FunctionUnitParameterInfo Info, ParameterValueContract.Regularizer Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A value included in inference model configuration, as computed by the specified expression.
    /// </summary>
    public sealed record class Expression(FunctionUnitParameterInfo Info, string ValueExpression, string ConditionalExpression) : FunctionUnitParameter(Info);

    /// <summary>
    /// A subroutine included in inference model configuration.
    /// </summary>
    public sealed record class External(
        FunctionUnitParameterInfo Info,
        string AssemblyName,
        string ClassName,
        string Call,
        string Method,
        IImmutableList<string> Arguments,
        string ConditionalExpression) : FunctionUnitParameter(Info);

    /// <summary>
    /// An object understood by em inference host, such as a file, a directory, or a libtorch module.
    /// </summary>
    public sealed record class Handle(FunctionUnitParameterInfo Info, string SizeExpression) : FunctionUnitParameter(Info);

    /// <summary>
    /// A stream used to transfer samples between a client and an inference model.
    /// </summary>
    public sealed record class Stream(FunctionUnitParameterInfo Info, bool IsWritable) : FunctionUnitParameter(Info);

    /// <summary>
    /// A text included in inference model configuration.
    /// </summary>
    public sealed record class StringOption(FunctionUnitParameterInfo Info, ParameterValueContract.String Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A file included in inference model configuration.
    /// </summary>
    public sealed record class FileOption(FunctionUnitParameterInfo Info, ParameterValueContract.FileReference Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A directory included in inference model configuration.
    /// </summary>
    public sealed record class DirectoryOption(FunctionUnitParameterInfo Info, ParameterValueContract.DirectoryReference Contract) : FunctionUnitParameter(Info);

    /// <summary>
    /// A resource containing a convolutional kernel.
    /// </summary>
    public sealed record class Kernel(FunctionUnitParameterInfo Info, string ResourceKey, string ShapeExpression, string ConditionalExpression)
        : FunctionUnitParameter(Info);

    /// <summary>
    /// A JSON document produced by a client program using a particular set of configuration editors.
    /// </summary>
    public sealed record class SettingsOption(FunctionUnitParameterInfo Info, string SettingsEditorKey) : FunctionUnitParameter(Info);

    /// <summary>
    /// A layer grouping parameters.
    /// </summary>
    public sealed record class Layer(FunctionUnitParameterInfo Info) : FunctionUnitParameter(Info);
}
