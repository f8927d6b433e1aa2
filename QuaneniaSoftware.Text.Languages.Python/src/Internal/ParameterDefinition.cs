/*
 * Describes one parameter of a Python callable by its name and kind, together with a type and the
 * source range of its type expression. The kind drives the IsDictionary, IsOptional and IsTuple
 * flags, and ToString turns those flags into markers around the name. The static constructor
 * builds three shared instances once, one each for the tuple, dictionary and normal kinds.
 */
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal;

internal class ParameterDefinition : IParameterDefinition, IReflectionDefinition
{
    private ParameterDefinitionKind parameterKind;

    private string parameterName;

    internal ITypeDefinition type;

    internal TextRange typeExpressionRange;

    public static readonly ParameterDefinition TupleParameter;

    public static readonly ParameterDefinition DictionaryParameter;

    public static readonly ParameterDefinition PlainParameter;

    public ParameterDefinition(string name, ParameterDefinitionKind kind = ParameterDefinitionKind.Normal)
    {
        // The type expression range starts as TextRange.Deleted and the type stays null; both keep
        // these values unless the internal fields are assigned.
        typeExpressionRange = TextRange.Deleted;
        parameterName = name;
        parameterKind = kind;
    }

    /// <summary>
    /// Each flag compares against a single kind, so at most one of the three is true, and the
    /// Normal kind makes all three false.
    /// </summary>
    public bool IsDictionary => parameterKind == ParameterDefinitionKind.Dictionary;

    public bool IsOptional => parameterKind == ParameterDefinitionKind.OptionalNormal;

    public bool IsTuple => parameterKind == ParameterDefinitionKind.Tuple;

    public string Name => parameterName;

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceCipher.ReadString(67474));
        // Dictionary is tested before tuple, and both of those markers go before the name, while
        // the optional marker goes after it.
        if (IsDictionary)
        {
            stringBuilder.Append(ResourceCipher.ReadString(67528));
        }
        else if (IsTuple)
        {
            stringBuilder.Append(ResourceCipher.ReadString(1406));
        }
        stringBuilder.Append(Name);
        if (IsOptional)
        {
            stringBuilder.Append(ResourceCipher.ReadString(67060));
        }
        stringBuilder.Append(ResourceCipher.ReadString(234));
        return stringBuilder.ToString();
    }

    public ITypeDefinition Type => type;

    public TextRange TypeExpressionTextRange => typeExpressionRange;

    static ParameterDefinition()
    {
        TupleParameter = new ParameterDefinition(ResourceCipher.ReadString(2848), ParameterDefinitionKind.Tuple);
        DictionaryParameter = new ParameterDefinition(ResourceCipher.ReadString(67536), ParameterDefinitionKind.Dictionary);
        PlainParameter = new ParameterDefinition(ResourceCipher.ReadString(67552), ParameterDefinitionKind.Normal);
    }
}
