/*
 * Models one Python import as a code resource keyed by the text FormatPython produces, so equality
 * and hashing compare normalized statements. Parse reads an optional "from" clause and then splits
 * the names after "import" by comma. It yields one statement per name, and every statement shares
 * the same from module.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Drarelix.Natrix.ResourceManager.CodeResources
{
    /// <summary>
    /// Python import statement
    /// </summary>
    public class PythonImportStatement : ICodeResource, IEquatable<PythonImportStatement>
    {
        public string Key { get; }

        /// <summary>
        /// A collection of dependecies
        /// </summary>
        public ICollection<ICodeResource> Dependencies { get; }

        public string ImportModule { get; }

        public string AsName { get; }

        public string FromModule { get; }

        /// <summary>
        /// Create a new PythonImportStatement
        /// </summary>
        /// <param name="importModule">Module to import</param>
        /// <param name="asName">Alias name in script</param>
        /// <param name="fromModule">Module name to import from</param>
        public PythonImportStatement(string importModule, string asName, string fromModule)
        {
            ImportModule = importModule;
            AsName = asName;
            FromModule = fromModule;

            Dependencies = new HashSet<ICodeResource>();

            // Key must be set last, because FormatPython reads the three properties assigned
            // above. For example, ("numpy", "np", null) gives "import numpy as np".
            Key = FormatPython();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PythonImportStatement);
        }

        public bool Equals(PythonImportStatement other)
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

        public string FormatPython()
        {
            var builder = new StringBuilder();
            // An empty or whitespace FromModule or AsName is left out. Parse passes an empty name
            // group when no alias is given, so no " as " suffix appears.
            if (!string.IsNullOrWhiteSpace(FromModule))
            {
                builder.Append($"from {FromModule} ");
            }

            builder.Append($"import {ImportModule}");

            if (!string.IsNullOrWhiteSpace(AsName))
            {
                builder.Append($" as {AsName}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Parse is an iterator, so its exceptions surface during enumeration. Statements before a
        /// malformed name have already been yielded by then.
        /// </summary>
        public static IEnumerable<ICodeResource> Parse(string text)
        {
            text = text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }

            // The leading \s? absorbs the single space that follows a comma after Split, as in "
            // sep as s".
            var moduleRegex = new Regex(@"^\s?(?<module>[a-zA-Z0-9_.]+)(\sas\s(?<name>[a-zA-Z0-9_]+))?\s?$");
            var fromRegex = new Regex(@"^\s?from\s?(?<from>[a-zA-Z0-9_.]+)\s?");

            string fromModule = null;

            // For example, "from os import path, sep as s" gives fromModule "os" and leaves
            // "import path, sep as s". That produces "from os import path" and "from os import sep
            // as s".
            var from = fromRegex.Match(text);
            if (from.Success)
            {
                fromModule = from.Groups["from"].Value;
                text = text.Substring(from.Length).Trim();
            }

            if (text.StartsWith("import"))
            {
                text = text.Substring("import".Length).Trim();

                var statements = text.Split(',');
                foreach (var statement in statements)
                {
                    var match =  moduleRegex.Match(statement);
                    if (!match.Success)
                    {
                        throw new FormatException("Unable to parse python import '" + text + "'");
                    }
                    var module = match.Groups["module"].Value;
                    var name = match.Groups["name"].Value;
                    yield return new PythonImportStatement(module, name, fromModule);
                }
            }
            else
            {
                // Text that does not start with "import", after any from clause is removed, is
                // rejected.
                throw new FormatException("Unable to parse python import '" + text + "'");
            }
        }
    }
}
