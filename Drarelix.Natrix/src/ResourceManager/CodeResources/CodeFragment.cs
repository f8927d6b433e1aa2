using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.ResourceManager.CodeResources
{
    /// <summary>
    /// Represents a block of code that matches a given key
    /// </summary>
    public class CodeFragment : IEquatable<CodeFragment>, ICodeResource
    {
        /// <summary>
        /// Key
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Code fragment
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// A collection of dependecies
        /// </summary>
        public ICollection<ICodeResource> Dependencies { get; }
        /// <summary>
        /// Tests
        /// </summary>
        public ICollection<ICodeResource> Tests { get; }

        /// <summary>
        /// Create a new code fragment
        /// </summary>
        /// <param name="key"></param>
        public CodeFragment(string key)
        {
            Key = key;
            Dependencies = new HashSet<ICodeResource>();
            Tests = new List<ICodeResource>();
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="other"></param>
        private CodeFragment(CodeFragment other)
        {
            // The dependency and test collections are copied into new collections, so a copy can
            // gain or lose entries without touching the source.
            Key = other.Key;
            Code = other.Code;
            Dependencies = other.Dependencies.ToHashSet();
            Tests = other.Tests.ToList();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CodeFragment);
        }

        /// <summary>
        /// Identity is the Key alone; Code, tests and dependencies are ignored when comparing.
        /// </summary>
        public bool Equals(CodeFragment other)
        {
            return Key == other?.Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public CodeFragment Copy()
        {
            return new CodeFragment(this);
        }

        public override string ToString()
        {
            return $"CodeFragment {Key} : {Tests.Count} tests, depends on {string.Join(", ", Dependencies.Select(x => x.ToString()))}";
        }
    }
}
