/*
 * Keeps type definitions, such as the nested types of a TypeDefinition, in a synchronized list
 * that can also be searched by type name. Create copies the given sequence, marks the copy
 * read-only and returns it; when the sequence is null or has no items it returns the shared Empty
 * collection instead. Name lookups go through a dictionary that is built from the current items on
 * first use and reused afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal;

internal class TypeDefinitionCollection : SimpleSynchronizedCollection<ITypeDefinition>, ITypeDefinitionCollection, IObservableCollection<ITypeDefinition>, IList<ITypeDefinition>, ICollection<ITypeDefinition>, IEnumerable<ITypeDefinition>, IEnumerable
{
    private IDictionary<string, ITypeDefinition> nameLookup;

    public static readonly ITypeDefinitionCollection Empty;

    private bool isReadOnly;

    /// <summary>
    /// Any and the foreach loop each enumerate the items, so a lazily produced sequence runs twice.
    /// </summary>
    internal static ITypeDefinitionCollection Create(IEnumerable<ITypeDefinition> items)
    {
        if (items != null && items.Any())
        {
            TypeDefinitionCollection collection = new TypeDefinitionCollection();
            foreach (ITypeDefinition item in items)
            {
                collection.Add(item);
            }
            collection.SetReadOnly(value: true);
            return collection;
        }
        return Empty;
    }

    /// <summary>
    /// Entries with a null name are left out. With duplicate names the last one enumerated wins, so
    /// items A, B, A give the second A when looking up "A".
    /// </summary>
    private IDictionary<string, ITypeDefinition> GetNameLookup()
    {
        IDictionary<string, ITypeDefinition> dictionary = nameLookup;
        if (dictionary == null)
        {
            dictionary = new Dictionary<string, ITypeDefinition>();
            using IEnumerator<ITypeDefinition> enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                ITypeDefinition current = enumerator.Current;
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
    /// Rejects a null name with ArgumentNullException and returns null for names that are not in
    /// the index.
    /// </summary>
    public ITypeDefinition this[string name]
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

    public TypeDefinitionCollection()
    {
    }

    static TypeDefinitionCollection()
    {
        TypeDefinitionCollection collection = new TypeDefinitionCollection();
        collection.SetReadOnly(value: true);
        Empty = collection;
    }
}
