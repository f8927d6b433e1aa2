/*
 * Sets DisplayName on a copy; a null name falls back to the raw Id name.
 */
namespace Drarelix.Viper.Model.Extensions;

public static class OutputParameterExtensions
{
    public static OutputParameter WithName(this OutputParameter source, string? name)
    {
        return source with { DisplayName = name ?? source.Id.Name };
    }
}
