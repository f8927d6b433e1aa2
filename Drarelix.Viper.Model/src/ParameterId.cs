namespace Drarelix.Viper.Model;

/// <summary>
/// This identifier string is available within models and is given to the inference
/// code when ran.
/// The identifiers must be kept constant as these values are given to copies of
/// this model during inference, but we can change their <em>display names</em>
/// without affecting anything.
/// </summary>
/// <seealso cref="OutputParameter.DisplayName"/>
public readonly record struct ParameterId(string Name)
{
    /// <inheritdoc />
    public override string ToString() => Name;
}
