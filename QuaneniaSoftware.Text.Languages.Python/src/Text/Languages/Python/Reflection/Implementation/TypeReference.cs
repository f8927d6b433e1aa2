/*
 * Names a Python type and, optionally, the module that declares it, with the module given as a
 * file path.
 */
using System;
using System.Text;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

public class TypeReference : ITypeReference, IReflectionDefinition
{
    internal IModuleReference moduleReference;

    internal string typeName;

    /// <summary>
    /// Leaves the name and module unset, for derived types such as TypeDefinition that fill the
    /// fields directly.
    /// </summary>
    internal TypeReference()
    {
    }

    public TypeReference(string modulePath, string typeName)
        : this()
    {
        // An empty name is also rejected with ArgumentNullException, and a null or empty module
        // path leaves DeclaringModule null.
        if (typeName == null || typeName.Length == 0)
        {
            throw new ArgumentNullException(ResourceCipher.ReadString(67676));
        }
        if (modulePath != null && modulePath.Length > 0)
        {
            moduleReference = new FileModuleReference(modulePath);
        }
        this.typeName = typeName;
    }

    public IModuleReference DeclaringModule => moduleReference;

    public string Name => typeName;

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceCipher.ReadString(67696));
        stringBuilder.Append(Name);
        return stringBuilder.ToString();
    }
}
