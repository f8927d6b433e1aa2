/*
 * Sets DisplayName on a copy; a null name falls back to the Id name via
 * CapitalizeReplaceUnderscore.
 */
using Brirotra;

namespace Drarelix.Viper.Model.Extensions;

public static class InputParameterExtensions
{
    public static InputParameter WithName(this InputParameter source, string? name)
    {
        return source with { DisplayName = name ?? source.Id.Name.CapitalizeReplaceUnderscore() };
    }
}
