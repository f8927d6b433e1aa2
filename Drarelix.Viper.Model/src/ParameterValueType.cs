using System;

namespace Drarelix.Viper.Model;

/// <summary>
/// The types of parameter values that can be stored in the graph. The Tensor value is an N-dimensional
/// tensor used only for persistency. When deploying the graph the compiler will transform this to a
/// FunctionParameter.
/// </summary>
#pragma warning disable SA1602
public enum ParameterValueType
{
#pragma warning disable SA1602 // Enumeration items should be documented
    /// <summary>
    /// Tensor has value 0, so a default or unassigned value reads as Tensor, not Unknown.
    /// </summary>
    Tensor,
    Integer,
    Real,
    Boolean,
    Shape,
    String,
    FileReference,
    DirectoryReference,
    /// <summary>
    /// Unknown follows with value 9; inserting members before it changes that number.
    /// </summary>
    Regularizer,

    /// <summary>
    /// This is a special type used by the migration code for parameters where the value did not have a type. It is important that the
    /// values are converted in this case.
    /// </summary>
    Unknown
#pragma warning restore SA1602 // Enumeration items should be documented
}
#pragma warning restore SA1602
