/*
 * Holds the parameters of a callable in a synchronized list that can be searched by name as well
 * as by position. Create copies a sequence into a new collection and then makes it read-only; for
 * null or empty input it returns the shared read-only Empty instance instead. The name index is
 * built from the list contents on the first string lookup and kept for later lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal;

internal class ParameterDefinitionCollection : SimpleSynchronizedCollection<IParameterDefinition>, IParameterDefinitionCollection, IObservableCollection<IParameterDefinition>, IList<IParameterDefinition>, ICollection<IParameterDefinition>, IEnumerable<IParameterDefinition>, IEnumerable
{
    private IDictionary<string, IParameterDefinition> nameLookup;

    public static readonly IParameterDefinitionCollection Empty;

    private bool isReadOnly;

    /// <summary>
    /// The input is enumerated twice, once by Any and once by the copy loop.
    /// </summary>
    internal static IParameterDefinitionCollection Create(IEnumerable<IParameterDefinition> items)
    {
        if (items != null && items.Any())
        {
            ParameterDefinitionCollection collection = new ParameterDefinitionCollection();
            foreach (IParameterDefinition item in items)
            {
                collection.Add(item);
            }
            // The read-only flag is set only after every item has been added.
            collection.SetReadOnly(value: true);
            return collection;
        }
        return Empty;
    }

    /// <summary>
    /// Builds the index lazily. Items with a null name are skipped, and when two items share a name
    /// the later one replaces the earlier, so looking up "x" over x, y, x returns the second x.
    /// </summary>
    private IDictionary<string, IParameterDefinition> GetNameLookup()
    {
        IDictionary<string, IParameterDefinition> dictionary = nameLookup;
        if (dictionary == null)
        {
            dictionary = new Dictionary<string, IParameterDefinition>();
            using IEnumerator<IParameterDefinition> enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                IParameterDefinition current = enumerator.Current;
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
    /// A null name throws ArgumentNullException, while an unknown name returns null instead of
    /// throwing.
    /// </summary>
    public IParameterDefinition this[string name]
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

    public ParameterDefinitionCollection()
    {
    }

    static ParameterDefinitionCollection()
    {
        ParameterDefinitionCollection collection = new ParameterDefinitionCollection();
        collection.SetReadOnly(value: true);
        Empty = collection;
    }
}
