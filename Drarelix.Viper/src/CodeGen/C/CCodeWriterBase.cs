/*
 * Writes the shared front matter of generated C sources: a block comment with build details,
 * memory use, metadata, exported functions and notes, each exported function shown with its C
 * prototype. Derived writers are built from a TextWriter, an ObjectFile and options, call
 * WriteHeader before emitting code, and can reuse AppendSignature for function definitions.
 * WriteHeader calls AppendParameterDescription, AppendSignature and FormatLines in turn, and all
 * of them append through the one CWriter held in Code. Disposing the instance disposes that
 * CWriter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ParameterAttributes = Drarelix.Viper.Object.Functions.ParameterAttributes;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.CodeGen.C
{
    public abstract class CCodeWriterBase : IDisposable
    {
        protected readonly COptions _options;
        protected readonly CWriter Code;
        protected readonly ObjectFile Source;

        protected CCodeWriterBase(TextWriter writer, ObjectFile obj, COptions options)
        {
            // A null options argument is replaced by defaults, so later members read _options
            // without a null check.
            _options = options ?? new COptions();
            Code = new CWriter(writer);
            Source = obj;
        }

        public void Dispose()
        {
            Code?.Dispose();
        }

        protected void WriteHeader()
        {
            Code.BlockCommentBegin();
            FileVersionInfo fv = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Code.Line(fv.ProductName + " " + fv.ProductVersion);
            Code.Line(fv.LegalCopyright ?? "");
            Code.Line("");
            Code.Line($"Generated at {DateTime.Now.ToUniversalTime()} UTC. Any changes will be lost.");
            Code.Line("");
            // An object file whose ModelId is Guid.Empty gets no Model ID line.
            if (Source.ModelId != Guid.Empty)
            {
                Code.Line($"Model ID  {Source.ModelId}");
                Code.Line("");
            }

            // The stack segment is left out of the table; if the stack is the only segment, the
            // whole memory table and its trailing blank line are skipped.
            var memory = Source.MemorySegments.Where(x => x.Key != MemorySegment.Stack).ToList();
            if (memory.Any())
            {
                // The size column is left-aligned in 25 characters and efficiency uses P0, so a
                // value of 0.5 prints as a whole percentage (50 %, spacing set by the current
                // culture).
                Code.Line($"Memory    {"Size",-25} Efficiency");
                foreach (var segment in memory)
                {
                    switch (segment.Key)
                    {
                        case MemorySegment.Buffer:
                            Code.Line($"Buffers   {$"{segment.Value.Size} bytes (RAM)",-25} {segment.Value.Efficiency:P0}");
                            break;

                        case MemorySegment.Static:
                            Code.Line($"State     {$"{segment.Value.Size} bytes (RAM)",-25} {segment.Value.Efficiency:P0}");
                            break;

                        case MemorySegment.ReadOnly:
                            Code.Line($"Readonly  {$"{segment.Value.Size} bytes (Flash)",-25} {segment.Value.Efficiency:P0}");
                            break;

                        case MemorySegment.Stack:
                            break;

                        default:
                            // A segment kind other than the four listed throws, so a new enum
                            // member needs its own row here.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                Code.Line("");
            }

            MetaData metaData = Source.GetMergedMetaData();
            if (metaData.Objects.Any())
            {
                foreach (KeyValuePair<string, object> o in metaData.Objects)
                {
                    // Only string-valued entries are printed in this pass, with the key padded to
                    // 20 characters; other value types are skipped.
                    if (o.Value is string s)
                    {
                        Code.Line(o.Key.PadRight(20) + " " + s);
                    }
                }
                Code.Line("");

                // A Symbol Map entry holding a sequence of strings becomes a table numbering each
                // symbol from 0 in order; a plain string is not IEnumerable<string>, so it shows
                // only among the key lines above.
                if (metaData.Objects.TryGetValue("Symbol Map", out object mapObject))
                {
                    if (mapObject is IEnumerable<string> map)
                    {
                        Code.Line("Class Index | Symbol Label");
                        int index = 0;
                        foreach (string symbol in map)
                        {
                            Code.Line($"{index++,-11} | {symbol}");
                        }
                        Code.Line("");
                    }
                }
            }

            Code.Line("Exported functions:");
            Code.Line("");
            // Only functions flagged Public are listed, each with its description lines, one line
            // per parameter, a fixed return-code note if it can fail, and its prototype.
            foreach (StatementListFunction fn in Source.Functions.Where(x => x.Attributes.HasFlag(FunctionAttributes.Public)))
            {
                if (!string.IsNullOrEmpty(fn.Description))
                {
                    // The description is trimmed and split on newlines, so each of its lines gets
                    // its own @description prefix.
                    foreach (string s in fn.Description.Trim().Split('\n'))
                    {
                        Code.Line(" @description: " + s);
                    }
                }

                foreach (FunctionParameter p in fn.Parameters)
                {
                    AppendParameterDescription(p);
                }

                if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
                {
                    Code.Line(" @return IPWIN_RET_SUCCESS (0) or IPWIN_RET_NODATA (-1), IPWIN_RET_ERROR (-2), IPWIN_RET_STREAMEND (-3)");
                }

                Code.Indent("", 0);
                Code.Append(" ");
                // restrict is turned off here so the listed prototype shows plain pointers, and
                // the appended semicolon makes it a declaration.
                AppendSignature(fn, restrict: false);
                Code.Append(";");
                Code.LineFeed();
                Code.Line("");
            }

            Code.Line("");
            Code.Line("Disclaimer:");
            Code.Line("  The generated code relies on the optimizations done by the C compiler.");
            Code.Line("  For example many for-loops of length 1 must be removed by the optimizer.");
            Code.Line("  This can only be done if the functions are inlined and simplified.");
            Code.Line("  Check disassembly if unsure.");
            Code.Line("  tl;dr Compile using gcc with -O3 or -Ofast");

            // Notes are reflowed by FormatLines and each resulting line is indented with a tab.
            if (_options.Notes.Any())
            {
                Code.Line("");
                Code.Line("Notes:");
                foreach (string part in FormatLines(_options.Notes))
                {
                    Code.Line("\t" + part);
                }
            }

            Code.BlockCommentEnd();
            Code.Line("");
        }

        protected void AppendParameterDescription(FunctionParameter param)
        {
            string desc = param.Description ?? string.Empty;
            desc = desc.Trim();
            if (desc.Length > 0 && !desc.EndsWith("."))
            {
                desc += ".";
            }

            if (param.Assignment is ITensor tensor)
            {
                Code.Line($" @param {param.Name} {desc} {param.Attributes} {tensor.Type.GetCType()}{tensor.Shape.GetShapeString("[", "]", ",")}.");
            }
            else
            {
                Code.Line($" @param {param.Name} {desc} {param.Attributes} ({param.Assignment?.GetType().Name ?? "null"}).");
            }
        }

        /// <summary>
        /// Appends a C prototype with no terminator. Non-public functions become static inline; the
        /// return type is int for CanFail and void otherwise; public functions other than main get
        /// the ExternalPrefix option before their name. A function with no parameters gets (void),
        /// the C form of an empty parameter list.
        /// </summary>
        protected void AppendSignature(Function fn, bool restrict = true)
        {
            if (!fn.Attributes.HasFlag(FunctionAttributes.Public))
            {
                Code.Append("static inline ");
            }

            if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
            {
                Code.Append("int ");
            }
            else
            {
                Code.Append("void ");
            }
            if ((fn.Attributes.HasFlag(FunctionAttributes.Public)) && (fn.Name != "main"))
            {
                Code.Append(_options.ExternalPrefix ?? "");
            }
            Code.Append(fn.Name + "(");

            FunctionParameter last = fn.Parameters.LastOrDefault();
            if (!fn.Parameters.Any())
            {
                Code.Append("void");
            }
            else
            {
                foreach (FunctionParameter param in fn.Parameters)
                {
                    // Every parameter not flagged Output is declared const.
                    if (!param.Attributes.HasFlag(ParameterAttributes.Output))
                    {
                        Code.Append("const ");
                    }

                    // A tensor is passed as a pointer to its element's C type, with restrict when
                    // requested, e.g. float *restrict x for an element whose C name is float.
                    if (param.Assignment is ITensor t)
                    {
                        ImValueType valueType = t.Type;
                        if (restrict)
                        {
                            Code.Append(valueType.GetCType() + " *restrict " + param.Name);
                        }
                        else
                        {
                            Code.Append(valueType.GetCType() + " *" + param.Name);
                        }

                    }
                    else if (param.Assignment is InteropParameter p)
                    {
                        Type type = p.CliType;
                        string typeName = null;
                        // When the CLI type has an element type, such as an array, the element
                        // type is converted and a pointer is emitted; other types map directly.
                        if (type.HasElementType)
                        {
                            type = type.GetElementType();
                            typeName = type.ConvertToValueType().GetCType() + "*";
                        }
                        else
                        {
                            typeName = type.ConvertToValueType().GetCType();
                        }
                        Code.Append(typeName + " " + param.Name);
                    }
                    else
                    {
                        // Any other assignment kind throws, so each parameter must be bound to a
                        // tensor or an interop parameter.
                        throw new NotImplementedException();
                    }

                    // Separators are placed by reference comparison with the last parameter, so no
                    // comma follows the final one.
                    if (!ReferenceEquals(param, last))
                    {
                        Code.Append(", ");
                    }
                }
            }
            Code.Append(")");
        }

        /// <summary>
        /// Reflows a list of lines using smart space-breaking logic.
        /// </summary>
        public static List<string> FormatLines(IEnumerable<string> inputLines)
        {
            // Each input string is split on newlines first, and each piece is wrapped to at most
            // 80 characters plus its prefix.
            var finalOutput = new List<string>();

            foreach (String rawInput in inputLines.SelectMany(rawInput => rawInput.Split('\n')).ToList())
            {
                string indentPrefix = "";
                string currentInput = rawInput.TrimEnd('\r');

                // Only one leading tab is recognized; it is removed and added back in front of
                // every chunk of that line, so wrapped continuations keep the indent.
                if (currentInput.StartsWith('\t'))
                {
                    indentPrefix = "\t";
                    currentInput = currentInput.Substring(1);
                }

                // An empty line, or one holding just a tab, is kept as an empty or tab-only output
                // line instead of being dropped.
                if (string.IsNullOrEmpty(currentInput))
                {
                    finalOutput.Add(indentPrefix);
                    continue;
                }

                int position = 0;
                while (position < currentInput.Length)
                {
                    int remaining = currentInput.Length - position;
                    int chunkLen = Math.Min(80, remaining);

                    // We initialize nextStart to the hard wrap limit (position + 80)
                    int nextStart = position + chunkLen;

                    if (chunkLen < remaining)
                    {
                        // Look backwards within the 80-char window for a space
                        int lastSpace = currentInput.LastIndexOf(' ', nextStart - 1, chunkLen);

                        // Requiring the space to lie past position avoids a zero-length chunk.
                        // Example: for 100 characters whose last space in the window is at index
                        // 75, the first chunk is 75 characters, the space is skipped, and the
                        // remaining 24 characters fit in one chunk. With no usable space, the cut
                        // falls hard at 80.
                        if (lastSpace > position)
                        {
                            // FOUND SMART BREAK: 
                            // Set nextStart to the space index, then recalculate chunkLen
                            nextStart = lastSpace;
                            chunkLen = nextStart - position;
                        }
                    }

                    // Substring now always starts exactly at 'position'
                    finalOutput.Add(indentPrefix + currentInput.Substring(position, chunkLen).TrimEnd());

                    // Advance position to the wrap point (space or hard limit)
                    position = nextStart;

                    // OUTPUT SYNC: Skip any space/s so the next chunk starts clean
                    while (position < currentInput.Length && currentInput[position] == ' ')
                    {
                        position++;
                    }
                }
            }
            return finalOutput;
        }
    }
}
