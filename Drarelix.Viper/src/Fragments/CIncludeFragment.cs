/*
 * Models one C or C++ include directive as a fragment whose identity is its rendered target, so
 * the angle and quote forms of the same file are distinct fragments. Parse turns a single source
 * line into at most one fragment, and FormatSource renders it back as a directive line.
 */
using System;
using System.Collections.Generic;

namespace Drarelix.Viper.Fragments
{
    /// <summary>
    /// Represents a <c>#include</c> text macro for including C libraries.
    /// </summary>
    public class CIncludeFragment : IFragment, IEquatable<CIncludeFragment>
    {
        public string Key { get; }
        public ICollection<IFragment> Dependencies { get; }
        public string IncludeFile { get; }
        public bool IsGlobal { get; }

        /// <summary>
        /// Constructs a new <see cref="CIncludeFragment"/>.
        /// </summary>
        /// <param name="includeFile">Filepath to included file</param>
        /// <param name="global">Boolean to represent global inclusion.</param>
        public CIncludeFragment(string includeFile, bool global)
        {
            // Key also drives Equals and GetHashCode, so "<a.h>" and "\"a.h\"" count as two
            // different fragments.
            Key = global ? $"<{includeFile}>" : $"\"{includeFile}\"";
            IsGlobal = global;
            IncludeFile = includeFile;
            Dependencies = new HashSet<IFragment>();
        }

        public override bool Equals(object obj) => Equals(obj as CIncludeFragment);

        public bool Equals(CIncludeFragment other) => Key == other?.Key;

        public override int GetHashCode() => Key.GetHashCode();

        public override string ToString() => Key;

        public string FormatSource()
        {
            return !IsGlobal
                ? "#include \"" + IncludeFile + "\""
                : "#include <" + IncludeFile + ">";
        }

        public static IEnumerable<CIncludeFragment> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                yield break;
            }

            text = text.Trim();
            if (!text.StartsWith("#include"))
            {
                yield break;
            }

            // Example: "  #include <stdio.h> " trims to "#include <stdio.h>", so filePath is
            // "<stdio.h>"; trimming quote and angle characters gives "stdio.h", and the leading
            // '<' makes it global.
            var filePath = text["#include".Length..].Trim();
            if (!string.IsNullOrEmpty(filePath))
            {
                yield return new CIncludeFragment(filePath.Trim('\"', '<', '>'), filePath[0] == '<');
            }
        }
    }
}
