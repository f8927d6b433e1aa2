using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Drarelix.Natrix.Backends.C
{
    /// <summary>
    /// A simple C-code writer.
    /// </summary>
    public class CWriter : IDisposable
    {
        private readonly TextWriter _writer;
        private bool _inBlockComment;
        private readonly Stack<string> _includeGuards;
        private readonly HashSet<string> _identifiers;

        private int IndentCount { get; set; } = 0;

        /// <summary>
        /// Four spaces per level, plus "* " while inside a block comment so that comment lines line
        /// up.
        /// </summary>
        private string IndentStr => new string(' ', IndentCount * 4) + (_inBlockComment ? "* " : "");

        /// <summary>
        /// Initializes a new <see cref="CWriter"/> class.
        /// </summary>
        /// <param name="writer">The TextWriter used to output the source code.</param>
        public CWriter(TextWriter writer)
        {
            _writer = writer;

            _includeGuards = new Stack<string>();
            _identifiers = new HashSet<string>();
        }

        /// <summary>
        /// Gets a unique new identifier name.
        /// </summary>
        /// <param name="reserved">A list of names that may not be used to create the new identifer name.</param>
        /// <returns>A new unique identifier string.</returns>
        public string GetNewIdentifier(IEnumerable<string> reserved)
        {
            // Candidates are "i" and then "i1" to "i15"; once 16 names are in use or reserved, an
            // exception is thrown.
            var set = reserved.Union(_identifiers).ToHashSet();
            for (var i = 0; i < 16; i++)
            {
                var candidate = "i" + (i == 0 ? "" : i.ToString());
                if (!set.Contains(candidate))
                {
                    _identifiers.Add(candidate);
                    return candidate;
                }
            }

            throw new InvalidOperationException("Out of name candidates.");
        }

        /// <summary>
        /// Releases an identifier.
        /// </summary>
        /// <param name="name">The identifier to release.</param>
        public void ReleaseIdentifier(string name)
        {
            // Releasing a name that is not held is treated as an error, which catches unbalanced
            // get/release pairs.
            if (!_identifiers.Remove(name))
            {
                throw new ArgumentException("Identifier not found.");
            }
        }

        /// <summary>
        /// Starts a block comment.
        /// </summary>
        public void BlockCommentBegin()
        {
            Line("/*");
            _inBlockComment = true;
        }

        /// <summary>
        /// Ends a block comment.
        /// </summary>
        public void BlockCommentEnd()
        {
            _inBlockComment = false;
            Line("*/");
        }

        /// <summary>
        /// Outputs a comment.
        /// </summary>
        /// <param name="text">The text of the comment.</param>
        public void LineComment(string text = "")
        {
            Line("// " + text);
        }

        /// <summary>
        /// Appends an open bracket and increases the indentation.
        /// </summary>
        public void AppendBracketStart()
        {
            Append(" {");
            IndentCount += 1;
        }

        /// <summary>
        /// Decreases the indentation, indents and appends a closing bracket.
        /// </summary>
        public void AppendBracketEnd()
        {
            // The level is lowered before indenting, so the closing brace lines up with the line
            // that opened the block.
            IndentCount -= 1;
            Indent();
            Append("}");
        }


        /// <summary>
        /// Appends a new line.
        /// </summary>
        /// <param name="text">The text (default: empty).</param>
        public void Line(string text = "")
        {
            Indent(text);
            LineFeed();
        }


        /// <summary>
        /// Appends an empty new line (feed).
        /// </summary>
        public void LineFeed()
        {
            this.Append("\n");
        }

        /// <summary>
        /// Appends text possibly after changing the indentation level.
        /// </summary>
        /// <param name="text">The text to output.</param>
        /// <param name="delta">The indentation delta.</param>
        public void Indent(string text = "", int delta = 0)
        {
            IndentCount += delta;
            this.Append(IndentStr + text);
        }

        /// <summary>
        /// Appends text.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void Append(string text)
        {
            _writer.Write(text);
        }


        /// <summary>
        /// Indents, and appends a for loop iterating a given amount of times.
        /// </summary>
        /// <param name="count">The number of times to iterate.</param>
        /// <param name="index">The index name of the iterator.</param>
        public void IndentForLoop(int count, string index = "i")
        {
            // A negative count gives an endless loop, which is left only through a break such as
            // the one in the break-empty macro, and which still counts its passes in the index.
            if (count < 0)
            {
                Indent($"for(int {index} = 0; ; {index}++)");
                return;
            }

            Indent($"for(int {index} = 0; {index} < {count}; {index}++)");
        }

        /// <summary>
        /// Appends an object using a formatter.
        /// </summary>
        /// <param name="obj">The object to append.</param>
        /// <param name="format">The format string.</param>
        public void Append(object obj, string format = "{0}")
        {
            this.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, format, obj));
        }

        /// <summary>
        /// Appends an include guard start.
        /// </summary>
        /// <param name="name">The name of the include guard (letters, digits, and underscore)</param>
        public void IncludeGuardStart(string name)
        {
            // Name "my-model.v2" gives the guard "_MY_MODEL_V2_H_"; other characters are not
            // changed.
            var guard = "_" + name.ToUpper().Replace(" ", "_").Replace("-", "_").Replace(".", "_") + "_H_";
            _includeGuards.Push(guard);
            Line("#ifndef " + guard);
            Line("#define " + guard);
            Line("#ifdef _MSC_VER");
            Line("#pragma once");
            Line("#endif");
        }

        /// <summary>
        /// Appends an include guard end.
        /// </summary>
        public void IncludeGuardEnd()
        {
            var guard = _includeGuards.Pop();
            Line("#endif /* " + guard + " */");
        }

        /// <summary>
        /// Appends an include directive.
        /// </summary>
        /// <param name="item">The item to include.</param>
        /// <param name="isSystemHeader">True to use global include.</param>
        public void IncludeDirective(string item, bool isSystemHeader)
        {
            if (isSystemHeader)
            {
                Line("#include <" + item + ">");
            }
            else
            {
                Line("#include \"" + item + "\"");
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Disposing the writer also disposes the TextWriter passed in, so the caller must not
            // reuse it.
            _writer?.Dispose();
        }
    }
}
