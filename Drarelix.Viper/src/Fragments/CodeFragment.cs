/*
 * Holds one named block of source text with its own dependency, package and test collections.
 * Equality, hashing and therefore set membership depend only on Key, and FormatSource returns the
 * code text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.Fragments
{
    /// <summary>
    /// Represents a piece of code.
    /// </summary>
    public class CodeFragment : IEquatable<CodeFragment>, IFragment
    {
        public string Key { get; }
        /// <summary>
        /// Takes the text after the last ':' in Key, so "lib/a.c:init" gives "init"; a key with no
        /// ':' comes back whole because LastIndexOf returns -1.
        /// </summary>
        public string Name => Key[(Key.LastIndexOf(':') + 1) ..];
        /// <summary>
        /// Stays null until code is assigned.
        /// </summary>
        public string Code { get; set; }
        public ICollection<IFragment> Dependencies { get; }
        public ICollection<string> CodePackages { get; }
        public ICollection<IFragment> Tests { get; }

        /// <summary>
        /// Constructs a new <see cref="CodeFragment"/>.
        /// </summary>
        /// <param name="key">Key of this fragment.</param>
        public CodeFragment(string key)
        {
            Key = key;
            Dependencies = new HashSet<IFragment>();
            CodePackages = new HashSet<string>();
            Tests = new List<IFragment>();
        }

        /// <summary>
        /// The copy gets its own collections holding the same elements, so adding to one fragment's
        /// sets leaves the other's unchanged.
        /// </summary>
        private CodeFragment(CodeFragment other)
        {
            Key = other.Key;
            Dependencies = other.Dependencies.ToHashSet();
            CodePackages = new HashSet<string>(other.CodePackages);
            Tests = new List<IFragment>(other.Tests);
            Code = other.Code;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CodeFragment);
        }

        public bool Equals(CodeFragment other)
        {
            return Key == other?.Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public string FormatSource()
        {
            return Code;
        }

        public override string ToString()
        {
            return $"CodeFragment {Key} : {Tests.Count} tests, depends on {string.Join(", ", Dependencies.Select(x => x.ToString()))}";
        }
    }
}
