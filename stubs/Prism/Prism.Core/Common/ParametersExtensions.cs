// Stand-in for Prism.Common.ParametersExtensions (Prism.Core package): reading a value from key/value pairs.
using System.Collections.Generic;

namespace Prism.Common
{
    public static class ParametersExtensions
    {
        /// <summary>
        /// The first value under the key cast to <typeparamref name="T"/>, or default when the key
        /// is missing.
        /// </summary>
        public static T GetValue<T>(this IEnumerable<KeyValuePair<string, object>> parameters, string key)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Key == key)
                    return (T)parameter.Value;
            }

            return default;
        }
    }
}
