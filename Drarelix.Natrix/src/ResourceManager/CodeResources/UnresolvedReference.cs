/*
 * Stands in for a name met while parsing code. Its identity is the key alone, so repeated
 * references to one name collapse into a single entry in sets and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager.CodeResources
{
    /// <summary>
    /// Represents an unresolved reference detected as code is parsed
    /// </summary>
    public class UnresolvedReference : IEquatable<UnresolvedReference>, ICodeResource
    {
        public string Key { get; }

        /// <summary>
        /// A collection of dependecies
        /// </summary>
        public ICollection<ICodeResource> Dependencies { get; }

        public UnresolvedReference(string key)
        {
            Key = key;
            Dependencies = new List<ICodeResource>();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UnresolvedReference);
        }

        public bool Equals(UnresolvedReference other)
        {
            return Key == other?.Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            // The trailing "?" marks the reference as unresolved in printed output. For example,
            // key "foo" prints as "foo?".
            return Key + "?";
        }
    }
}
