/*
 * Describes a Python class by extending TypeReference with base types, a docstring, fields,
 * methods, nested types and a source range. Each collection property falls back to its shared
 * empty collection when the backing field is null, so readers get an empty list rather than null.
 * ToString builds a short summary from the name and the member counts that are above zero.
 */
using System.Linq;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

namespace QuaneniaSoftware.Internal;

internal class TypeDefinition : TypeReference, ITypeDefinition, ITypeReference, IReflectionDefinition
{
    internal ITypeReferenceCollection baseTypeCollection;

    internal string docstringText;

    internal IFieldDefinitionCollection fieldCollection;

    internal IFunctionDefinitionCollection methodCollection;

    internal ITypeDefinitionCollection nestedTypeCollection;

    internal TextRange sourceRange;

    public ITypeReferenceCollection BaseTypes => baseTypeCollection ?? TypeReferenceCollection.Empty;

    public string Docstring => docstringText;

    public IFieldDefinitionCollection Fields => fieldCollection ?? FieldDefinitionCollection.EmptyCollection;

    /// <summary>
    /// Whether the type is public is decided from the name alone, by NameRules.
    /// </summary>
    public bool IsPublic => NameRules.IsPublicName(typeName);

    public virtual IFunctionDefinitionCollection Methods => methodCollection ?? FunctionCollection.Empty;

    public ITypeDefinitionCollection NestedTypes => nestedTypeCollection ?? TypeDefinitionCollection.Empty;

    public TextRange TextRange => sourceRange;

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceCipher.ReadString(67564));
        stringBuilder.Append(Name);
        // Each of the three counts is added only when it is above zero, each with the same leading
        // separator. For example, with no nested types, 2 fields and 3 methods, the output is
        // prefix, name, separator, 2, field label, separator, 3, method label, then the closing
        // text.
        if (NestedTypes.Count > 0)
        {
            stringBuilder.Append(ResourceCipher.ReadString(66590));
            stringBuilder.Append(NestedTypes.Count);
            stringBuilder.Append(ResourceCipher.ReadString(67608));
        }
        if (Fields.Count > 0)
        {
            stringBuilder.Append(ResourceCipher.ReadString(66590));
            stringBuilder.Append(Fields.Count);
            stringBuilder.Append(ResourceCipher.ReadString(67638));
        }
        if (Methods.Count > 0)
        {
            stringBuilder.Append(ResourceCipher.ReadString(66590));
            stringBuilder.Append(Methods.Count);
            stringBuilder.Append(ResourceCipher.ReadString(67656));
        }
        stringBuilder.Append(ResourceCipher.ReadString(234));
        return stringBuilder.ToString();
    }

    public TypeDefinition()
    {
        sourceRange = TextRange.Deleted;
    }
}
