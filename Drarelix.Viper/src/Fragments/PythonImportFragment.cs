/*
 * Represents one Python import as a fragment whose Key is the rendered import line, and turns
 * import lines into such fragments. Equality and hashing use only that Key, so two fragments that
 * render the same line are treated as one. Parse splits off an optional from-module prefix,
 * requires import, and yields one fragment per comma-separated module.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Brirotra.Io;

namespace Drarelix.Viper.Fragments
{
    public class PythonImportFragment : IFragment, IEquatable<PythonImportFragment>

    {
        public PythonImportFragment(string importModule, string asName, string fromModule)
        {
            ImportModule = importModule;
            AsName = asName;
            FromModule = fromModule;
            Dependencies = new HashSet<IFragment>();
            Key = FormatSource();

        }

        public string Key { get; }

        public ICollection<IFragment> Dependencies { get; }

        public string ImportModule { get; }
        public string AsName { get; }
        public string FromModule { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as PythonImportFragment);
        }

        public bool Equals(PythonImportFragment other)
        {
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

        /// <summary>
        /// Missing or blank from and as parts are left out: module c, as-name d and from-module a.b
        /// render as from a.b import c as d, while module os alone renders as import os.
        /// </summary>
        public string FormatSource()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(FromModule))
                sb.Append($"from {FromModule} ");
            
            sb.Append($"import {ImportModule}");
            
            if (!string.IsNullOrWhiteSpace(AsName))
                sb.Append($" as {AsName}");

            return sb.ToString();
        }


        /// <summary>
        /// Lazy iterator, so a FormatException for a bad module surfaces during enumeration, after
        /// the earlier modules have already been yielded.
        /// </summary>
        public static IEnumerable<IFragment> Parse(string text)
        {
            text = text.Trim();

            // Empty file or line is valid
            if (string.IsNullOrEmpty(text))
                yield break;

            var moduleRegex = new Regex(@"^\s?(?<module>[a-zA-Z0-9_.]+)(\sas\s(?<name>[a-zA-Z0-9_]+))?\s?$");

            // Get module
            var fromRegex = new Regex(@"^\s?from\s?(?<from>[a-zA-Z0-9_.]+)\s?");

            string fromModule = null;
            var match = fromRegex.Match(text);
            if (match.Success)
            {
                fromModule = match.Groups["from"].Value;
                text = text.Substring(match.Length).Trim();
            }



            if (text.StartsWith("import"))
            {
                text = text.Substring("import".Length).Trim();

                // Every module shares the one from-module. Example: from a.b import c as d, e
                // gives from a.b import c as d and from a.b import e. Each piece allows at most
                // one space before the module and exactly one on each side of as.
                var modules = text.Split(',');
                foreach (var modText in modules)
                {
                    var m = moduleRegex.Match(modText);
                    if (!m.Success)
                        throw new FormatException("Unable to parse python import '" + text + "'");

                    var importModule = m.Groups["module"].Value;
                    // When there is no as-clause this is an empty string, which FormatSource then
                    // leaves out.
                    var asName = m.Groups["name"].Value;
                    yield return new PythonImportFragment(importModule, asName, fromModule);
                }
                
            }
            else
            {
                throw new FormatException("Unable to parse python import '" + text + "'");
            }
        }


    }
}
