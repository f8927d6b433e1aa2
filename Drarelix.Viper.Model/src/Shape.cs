using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public abstract partial record ParameterValueContract
{
    /// <summary>
    /// A parameter value which holds a <see cref="Brirotra.Shape"/> value.
    /// </summary>
    public sealed record Shape(Brirotra.Shape DefaultValue, ValueOptions<Brirotra.Shape>? Options) :
        ParameterValueContract(ParameterValueType.Shape)
    {
        /// <summary>
        /// The default contract for shape values.
        /// </summary>
        public static readonly Shape Default = new((Brirotra.Shape)"[1,2,3]", Options: null);
    }
}
