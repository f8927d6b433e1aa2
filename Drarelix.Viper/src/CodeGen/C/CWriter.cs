/*
 * Writes C source text to a TextWriter, tracking indentation depth, whether output is inside a
 * block comment, a stack of open include guard names and a set of loop index names in use. All
 * output passes through Append, while Line and Indent prefix the current indentation.
 * AppendBracketStart and AppendBracketEnd change the depth, so they must be called in pairs. In
 * the same way, each IncludeGuardStart needs a matching IncludeGuardEnd, and each name from
 * GetNewIdentifier should be released in order.
 */
using Drarelix.Viper.Object.Functions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.CodeGen.C
{
    public class CWriter : IDisposable
    {
        private readonly System.IO.TextWriter _writer;
        private bool _disposeWriter = true;
        public int IndentCount { get; set; }
        private bool _inBlockComment = false;
        /// <summary>
        /// Each level is four spaces, plus "* " while inside a block comment; for example,
        /// IndentCount 2 inside a comment gives eight spaces followed by "* ".
        /// </summary>
        private string IndentStr => new string(' ', IndentCount * 4) + (_inBlockComment ? "* " : "");
        private readonly Stack<string> _includeGuards;

        private readonly HashSet<string> _identifiers;
        

        public CWriter(System.IO.TextWriter writer)
        {
            // The only constructor clears _disposeWriter, so Dispose leaves the passed writer open
            // for its caller to close.
            _disposeWriter = false;
            _writer = writer;
            _includeGuards = new Stack<string>();
            _identifiers = new HashSet<string>();
        }

        /// <summary>
        /// Tries "i", "i1" … "i15" and returns the first name that is neither reserved nor already
        /// handed out, recording it as in use. For example, with reserved {"i"} and nothing held,
        /// the result is "i1". It throws once all 16 names are taken.
        /// </summary>
        public string GetNewIdentifier(IEnumerable<string> reserved)
        {
            var res = reserved.Union(_identifiers).ToHashSet();

            for (var i = 0; i < 16; i++)
            {
                var candidate = "i" + (i == 0 ? "" : i.ToString());
                if(!res.Contains(candidate))
                {
                    _identifiers.Add(candidate);
                    return candidate;
                }
            }

            throw new InvalidOperationException("Out of name candidates.");
        }

        public void ReleaseIdentifier(string name)
        {
            // Throws ArgumentException for a name that is not currently held, including a second
            // release of the same name.
            if(!_identifiers.Remove(name))
            {
                throw new ArgumentException("Identifier not found.");
            }
        }

        public void BlockCommentBegin()
        {
            Line("/*");
            _inBlockComment = true;
        }

        public void BlockCommentEnd()
        {
            _inBlockComment = false;
            Line("*/");
        }

        public void LineComment(string text = "")
        {
            Line("// " + text);
        }
        public void AppendBracketStart()
        {
            // Appends the brace to the current line and then deepens indentation for the block
            // body.
            Append(" {");
            IndentCount++;
        }

        public void AppendBracketEnd()
        {
            // The depth is lowered before indenting, so the closing brace lines up with the line
            // that opened the block.
            IndentCount--;
            Indent();
            Append("}");
        }

        public void Line(string text = "")
        {
            Indent(text);
            LineFeed();
        }

        public void LineFeed()
        {
            Append("\n");
        }


        public void Indent(string text = "", int delta = 0)
        {
            // The delta changes IndentCount permanently, not just for this one write.
            IndentCount+=delta;
            Append(IndentStr + text);
        }

        public void Append(string text)
        {
            _writer.Write(text);
        }

        public void IndentForLoop(int count, string index = "i")
        {
            // A negative count gives an endless while(1) and 1 gives a single do, and 0 throws.
            // Any other count gives a counted for loop; e.g. count 3 with index "j" gives "for(int
            // j = 0; j < 3; j++)". Only the loop header is written; the caller supplies the body.
            switch (count)
            {
                case (< 0):
                    Indent("while(1)");
                    break;
                case 0:
                    throw new ArgumentException();
                case 1:
                    Indent("do");
                    break;
                default:
                    Indent($"for(int {index} = 0; {index} < {count}; {index}++)");
                    break;
            }
        }

        public void Append(object obj, string format = "{0}")
        {
            // Formats with the invariant culture, so numbers always print with a dot as the
            // decimal separator.
            Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, obj));
        }

        public void IncludeGuardStart(string name)
        {
            // The name is upper-cased and its spaces, hyphens and dots become underscores; e.g.
            // "IMAI_my-proj" becomes "_IMAI_MY_PROJ_H_".
            var includeGuardName = "_" + name.ToUpper().Replace(" ", "_").Replace("-", "_").Replace(".", "_") + "_H_";
            // The guard is pushed so that IncludeGuardEnd can write the matching name; guards must
            // be closed in reverse order of opening.
            _includeGuards.Push(includeGuardName);

            Line("#ifndef " + includeGuardName);
            Line("#define " + includeGuardName);

            Line("#ifdef _MSC_VER");
            Line("#pragma once");
            Line("#endif");
        }
        public void IncludeGuardEnd()
        {
            // Stack.Pop throws InvalidOperationException if no guard is open.
            var name = _includeGuards.Pop();
            Line("#endif /* " + name + " */");
        }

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

        public void Dispose()
        {
            if (_disposeWriter)
            {
                _writer?.Dispose();
            }
        }
    }
}
