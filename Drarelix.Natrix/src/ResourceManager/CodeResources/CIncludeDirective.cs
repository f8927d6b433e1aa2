/*
 * Models a C #include line as a code resource whose identity is its Key, so equality and hashing
 * treat two directives for the same file and bracket style as duplicates. Parse turns one line of
 * text into at most one directive, and FormatC writes it back as an include line.
 */
using System;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager.CodeResources
{
    /// <summary>
    /// C include directive
    /// </summary>
    public class CIncludeDirective : ICodeResource, IEquatable<CIncludeDirective>
    {
        public string Key { get; }

        /// <summary>
        /// A collection of dependecies
        /// </summary>
        public ICollection<ICodeResource> Dependencies { get; }

        public string IncludeFile { get; }

        public bool IsGlobal { get; }

        /// <summary>
        /// Create a new CIncludeDirective
        /// </summary>
        /// <param name="includeFile">File path to include</param>
        /// <param name="global">Is a global include when true, local when false</param>
        public CIncludeDirective(string includeFile, bool global)
        {
            // Global wraps the file in angle brackets and local in quotes. For example, "stdio.h"
            // with global true gives "<stdio.h>", so the same file included both ways yields two
            // distinct keys.
            Key = global ? "<" + includeFile + ">" : "\"" + includeFile + "\"";
            IsGlobal = global;
            IncludeFile = includeFile;

            Dependencies = new HashSet<ICodeResource>();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CIncludeDirective);
        }

        public bool Equals(CIncludeDirective other)
        {
            // A null other compares false, because Key is always built by concatenation and so is
            // never null.
            return Key == other?.Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }

        public string FormatC()
        {
            if (IsGlobal)
            {
                return "#include <" + IncludeFile + ">";
            }
            else
            {
                return "#include \"" + IncludeFile + "\"";
            }
        }

        public static IEnumerable<CIncludeDirective> Parse(string text)
        {
            //#include <this>
            //#include "that.h"

            if (string.IsNullOrWhiteSpace(text))
            {
                yield break;
            }

            text = text.Trim();

            if (text.StartsWith("#include"))
            {
                var file = text.Substring("#include".Length).Trim();
                if (!string.IsNullOrEmpty(file))
                {
                    // Trim strips quote and angle characters from both ends, and the first
                    // character decides the style. For example, "#include <math.h>" gives file
                    // "<math.h>", IncludeFile "math.h" and global true.
                    yield return new CIncludeDirective(file.Trim('"', '<', '>'), file[0] == '<');
                }
            }

            // Text that does not start with "#include" after trimming yields an empty sequence.
            yield break;
        }
    }
}
