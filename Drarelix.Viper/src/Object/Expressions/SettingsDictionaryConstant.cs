/*
 * Holds string settings as an expression, copying the given dictionary so later changes to the
 * caller's dictionary are not seen.
 */
namespace Drarelix.Viper.Object.Expressions;

public class SettingsDictionaryConstant : IExpression
{
    public IReadOnlyDictionary<string, string> Value { get; }

    public SettingsDictionaryConstant(IDictionary<string, string> value)
    {
        Value = value.ToDictionary();
    }
}
