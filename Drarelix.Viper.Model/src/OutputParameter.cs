using Drarelix.Viper.Model;

namespace Drarelix.Viper.Model;

/// <summary>
/// Represents the definition of an output parameter, which is a variable emitted by this model.
/// </summary>
/// <param name="Id">Unique identifier for the parameter within the model.</param>
/// <param name="DisplayName">A user-facing name for this parameter.</param>
/// <param name="Description">Optional description of the parameter.</param>
/// <param name="ValueType">The type of value this parameter represents</param>
public record OutputParameter(ParameterId Id, string DisplayName, string Description, ParameterValueType ValueType)
{
    /// <summary>
    /// Create an output parameter of any type using the <see cref="ParameterId"/> for its Id.
    /// </summary>
    public static OutputParameter Create(ParameterValueType type, string name, string displayName, string description = null)
        => new(new ParameterId(name), displayName, description, type);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Tensor(string name, string displayName, string description = null)
        => Create(ParameterValueType.Tensor, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Integer(string name, string displayName, string description = null)
        => Create(ParameterValueType.Integer, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Real(string name, string displayName, string description = null)
        => Create(ParameterValueType.Real, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Boolean(string name, string displayName, string description = null)
        => Create(ParameterValueType.Boolean, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Shape(string name, string displayName, string description = null)
        => Create(ParameterValueType.Shape, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter FileReference(string name, string displayName, string description = null)
        => Create(ParameterValueType.FileReference, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter DirectoryReference(string name, string displayName, string description = null)
        => Create(ParameterValueType.DirectoryReference, name, displayName, description);

    /// <inheritdoc cref="Create"/>
    public static OutputParameter Regularizer(string name, string displayName, string description = null)
        => Create(ParameterValueType.Regularizer, name, displayName, description);

    /// <inheritdoc />
    public override string ToString() => $"[{Id}] {ValueType}";
}
