/*
 * Read-only lookup of TextResource by string key, enumerable over the resources, with views of its
 * keys and values.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager;

public interface ITextResourceDictionary : IEnumerable<TextResource>
{
    bool ContainsKey(string key);

    bool TryGetValue(string key, out TextResource value);

    TextResource this[string key] { get; }

    IEnumerable<string> Keys { get; }

    IEnumerable<TextResource> Values { get; }
}
