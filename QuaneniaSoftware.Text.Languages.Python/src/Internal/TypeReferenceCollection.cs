/*
 * Stores references to types, for example the base types of a TypeDefinition, in a synchronized
 * list with an extra lookup by name. Create produces a read-only copy of a non-empty sequence and
 * falls back to the shared read-only Empty otherwise. The indexer searches a name dictionary that
 * is filled from the list on the first call and then kept in a field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal;

internal class TypeReferenceCollection : SimpleSynchronizedCollection<ITypeReference>, ITypeReferenceCollection, IObservableCollection<ITypeReference>, IList<ITypeReference>, ICollection<ITypeReference>, IEnumerable<ITypeReference>, IEnumerable
{
    private IDictionary<string, ITypeReference> nameLookup;

    public static readonly ITypeReferenceCollection Empty;

    private bool isReadOnly;

    /// <summary>
    /// Both the Any check and the copy loop enumerate the input, and IsReadOnly reports true only
    /// after the loop has added every item.
    /// </summary>
    internal static ITypeReferenceCollection Create(IEnumerable<ITypeReference> items)
    {
        if (items != null && items.Any())
        {
            TypeReferenceCollection collection = new TypeReferenceCollection();
            foreach (ITypeReference item in items)
            {
                collection.Add(item);
            }
            collection.SetReadOnly(value: true);
            return collection;
        }
        return Empty;
    }

    /// <summary>
    /// References whose Name is null are not indexed, and a repeated name maps to the last
    /// reference that has it.
    /// </summary>
    private IDictionary<string, ITypeReference> GetNameLookup()
    {
        IDictionary<string, ITypeReference> dictionary = nameLookup;
        if (dictionary == null)
        {
            dictionary = new Dictionary<string, ITypeReference>();
            using IEnumerator<ITypeReference> enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                ITypeReference current = enumerator.Current;
                if (current.Name != null)
                {
                    dictionary[current.Name] = current;
                }
            }
            nameLookup = dictionary;
        }
        return dictionary;
    }

    internal bool GetReadOnly()
    {
        return isReadOnly;
    }

    internal void SetReadOnly(bool value)
    {
        isReadOnly = value;
    }

    public override bool IsReadOnly => GetReadOnly();

    /// <summary>
    /// A null name throws ArgumentNullException, and a name that is not in the index yields null.
    /// </summary>
    public ITypeReference this[string name]
    {
        get
        {
            if (name == null)
            {
                throw new ArgumentNullException(ResourceCipher.ReadString(3980));
            }
            if (GetNameLookup().TryGetValue(name, out var value))
            {
                return value;
            }
            return null;
        }
    }

    public TypeReferenceCollection()
    {
    }

    /// <summary>
    /// Empty holds no items and is read-only from the start, so every empty result of Create shares
    /// this one instance.
    /// </summary>
    static TypeReferenceCollection()
    {
        TypeReferenceCollection collection = new TypeReferenceCollection();
        collection.SetReadOnly(value: true);
        Empty = collection;
    }
}
