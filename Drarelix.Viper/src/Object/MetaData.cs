/*
 * A string-keyed bag of arbitrary objects that can take in another bag's entries.
 */
using System.Collections.Generic;

namespace Drarelix.Viper.Object
{
    public class MetaData
    {
        public Dictionary<string, object> Objects { get; }

        public MetaData()
        {
            Objects = new Dictionary<string, object>();
        }

        /// <summary>
        /// For a key present in both bags, the value from other replaces the one held here.
        /// </summary>
        public void UnionWith(MetaData other)
        {
            foreach(var o in other.Objects)
            {
                Objects[o.Key] = o.Value;
            }
        }
    }
}
