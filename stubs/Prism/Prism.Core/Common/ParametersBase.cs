// Stand-in for Prism.Common.ParametersBase (Prism.Core package).
using System.Collections;
using System.Globalization;

namespace Prism.Common
{
    /// <summary>
    /// An ordered list of named values, read back with type conversion.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Entries are only ever added one at a time through Add. Prism's ParametersBase can also
        /// be built from a query string, which this stub cannot do.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get => _entries.FirstOrDefault(e => e.Key == key).Value;
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>
        /// The first value under the key converted to <typeparamref name="T"/>, or default when the
        /// key is missing.
        /// </summary>
        public T GetValue<T>(string key)
        {
            foreach (var entry in _entries)
                if (entry.Key == key)
                    return (T)Convert(entry.Value, typeof(T));
            return default;
        }

        public IEnumerable<T> GetValues<T>(string key)
            => _entries.Where(e => e.Key == key).Select(e => (T)Convert(e.Value, typeof(T))).ToList();

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key)
                    continue;
                if (entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
                try
                {
                    value = (T)Convert(entry.Value, typeof(T));
                    return true;
                }
                catch (Exception)
                {
                    break;
                }
            }
            value = default;
            return false;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
