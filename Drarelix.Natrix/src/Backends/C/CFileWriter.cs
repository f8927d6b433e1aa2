/*
 * Generates one C source file from an ObjectFile by writing, in a fixed order: include directives
 * (adding stdint.h if absent), optional header and statistics table, static working memory,
 * read-only parameter arrays, #define mappings for buffers, resolved code fragments,
 * error-checking macros, and then every function. Function bodies are written by recursive
 * dispatch over statements and expressions. A stack of the function being written lets
 * stack-segment buffers resolve to that function's parameter names. Calls to functions that can
 * fail are wrapped in one of two macros, so the macros must be emitted before any function.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.ResourceManager.CodeResources;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Backends.C
{
    /// <summary>
    /// This class writes C-files and header files using the CWriter class. It ensures that settings in the COptions clas get a proper impact on
    /// the generated code.
    /// </summary>
    public class CFileWriter : CCodeWriterBase
    {
        /// <summary>
        /// Names of the C macros that WriteCheckReturnMacro defines; WriteStatement wraps failing
        /// calls in them, so both places must keep using these constants.
        /// </summary>
        private const string ReturnErrorMacro = "__RETURN_ERROR";
        private const string BreakEmptyMacro = "__RETURN_ERROR_BREAK_EMPTY";
        /// <summary>
        /// Holds the function whose body is being written; WriteExpression peeks at the top to map
        /// stack-segment buffers to parameter names, so it must be non-empty while statements are
        /// written.
        /// </summary>
        private readonly Stack<DynamicFunction> _functionStack;

        /// <summary>
        /// Initializes a new <see cref="CFileWriter"/> class.
        /// </summary>
        /// <param name="writer">TextWriter to write to.</param>
        /// <param name="obj">An <see cref="ObjectFile"/> object that is the target of the code-generation.</param>
        /// <param name="options"><see cref="COptions"/> object that control the code-generation.</param>
        public CFileWriter(TextWriter writer, ObjectFile obj, COptions? options = null)
            : base(writer, obj, options)
        {
            _functionStack = new Stack<DynamicFunction>();
        }

        /// <summary>
        /// Writes the C file for a given project.
        /// </summary>
        /// <param name="projectFileName">The file name of the project, used to generate the include style command.</param>
        public void WriteCFile(string projectFileName)
        {
            // The resolved resources feed both the include list and the code fragments written
            // further down.
            var codeResources = CompilerService.DependencyResolver.Resolve(Source.Calls, Source.Functions);

            // stdint.h is added only when no global include of it exists already, so it is never
            // included twice; the binary read-only arrays are declared as uint32_t.
            if (!codeResources.OfType<CIncludeDirective>().Any(x => x.IsGlobal && x.IncludeFile == "stdint.h"))
            {
                codeResources.Add(new CIncludeDirective("stdint.h", true));
            }

            if (_options.WriteHeader)
            {
                WriteHeader();
            }

            if (_options.WriteStatsHeader)
            {
                // The statistics table is written only when a confusion matrix with this name is
                // found.
                var cMat = GetConfusionMatrix("Tensorflow Test Set");
                if (cMat is not null)
                {
                    WriteStatsTable(cMat, "Tensorflow Test Set");
                }
            }

            // Ordering by !IsGlobal puts global (angle-bracket) includes first, since false sorts
            // before true, and then sorts by file name.
            foreach (var header in codeResources.OfType<CIncludeDirective>().OrderBy(x => !x.IsGlobal).ThenBy(x => x.IncludeFile))
            {
                Code.IncludeDirective(header.IncludeFile, header.IsGlobal);
            }

            Code.Line("");
            // Includes the project's own header, so "model.prj" gives #include "model.h".
            Code.IncludeDirective(Path.GetFileNameWithoutExtension(projectFileName) + ".h", false);
            Code.Line("");

            // Static working arrays are emitted only in non-object-oriented mode; in
            // object-oriented mode WriteMemoryMap throws once any non-stack buffer exists.
            if (!_options.ObjectOriented)
            {
                WriteMemoryAllocation(_options.InternalPrefix, Source.MemorySegments);
            }

            // Emits the const arrays that the ReadOnly defines of the memory map point to.
            WriteReadOnlyBuffers(Source.MemoryMap.Keys);

            WriteMemoryMap(_options.InternalPrefix, Source.MemoryMap);
            
            foreach (var fragment in codeResources.OfType<CodeFragment>())
            {
                Code.Append(fragment.Code);
                Code.Line("");
                Code.Line("");
            }

            // The macros must be defined before the first function body that expands them.
            WriteCheckReturnMacro();

            // Ordering by the Public flag writes non-public functions first (false sorts before
            // true), so they are defined before the public ones.
            foreach (var fn in Source.Functions.OrderBy(x => x.Attributes.HasFlag(FunctionAttributes.Public)))
            {
                WriteFunction(fn);
                Code.Line("");
            }
        }

        /// <summary>
        /// Writes the signature, opens the body, and writes each statement while fn is on the
        /// stack. Functions flagged CanFail end with "return 0;", so success is zero while errors
        /// are negative, which is what the macros test.
        /// </summary>
        private void WriteFunction(DynamicFunction fn)
        {
            Code.Indent("");
            AppendSignature(fn);

            Code.AppendBracketStart();
            Code.Line("");

            _functionStack.Push(fn);

            foreach (var s in fn.Body)
            {
                WriteStatement(s);
            }

            // Nested writes must leave the stack balanced; if the popped function is not fn, the
            // stack was corrupted and writing stops with an exception.
            if (_functionStack.Pop() != fn)
            {
                throw new InvalidOperationException("Stack broken");
            }

            if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
            {
                Code.Line("return 0;");
            }

            Code.AppendBracketEnd();
            Code.Line("");
        }


        /// <summary>
        /// Only calls and loops are supported; any other statement type throws.
        /// </summary>
        private void WriteStatement(IStatement statement)
        {
            switch (statement)
            {
                case FunctionCall call:
                    WriteStatement(call);
                    break;
                case LoopStatement loop:
                    WriteStatement(loop);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(statement));
            }
        }

        /// <summary>
        /// Writes one call on its own line. A call that can fail comes out as, for example,
        /// __RETURN_ERROR(f(a, b)); the extra ")" that closes the macro is added after the argument
        /// list.
        /// </summary>
        private void WriteStatement(FunctionCall call)
        {
            Code.Indent("");

            var canFail = call.Function.Attributes.HasFlag(FunctionAttributes.CanFail);

            if (canFail)
            {
                // The break-empty macro leaves the enclosing loop when the call returns -1, so
                // this attribute is only meaningful on calls inside a loop.
                if (call.CallAttributes.HasFlag(FunctionCallAttributes.BreakEmpty))
                {
                    Code.Append(BreakEmptyMacro + "(");
                }
                else
                {
                    Code.Append(ReturnErrorMacro + "(");
                }
            }
            
            var documentation = new StringBuilder();
            // For an external function with an implementation in Source.Calls, the C name and
            // parameter order come from the implementation, and each argument is looked up by
            // parameter name rather than by its position in the call.
            if (call.Function is ExternalFunction && Source.Calls.TryGetValue(call, out var implementation))
            {
                Code.Append(implementation.FunctionName + "(");
                var lastParam = implementation.Parameters.LastOrDefault();
                foreach (var param in implementation.Parameters)
                {
                    if (!string.IsNullOrWhiteSpace(param.Alias))
                    {
                        // An alias puts an assignment such as "x = " inside the argument list,
                        // before the argument value.
                        Code.Append(param.Alias + " = ");
                    }

                    // GetArgument is looked up by the implementation's parameter name, so the call
                    // must provide an argument with that name.
                    var arg = call.GetArgument(param.Parameter.Name).Value;

                    WriteExpression(arg);
                    if (param != lastParam)
                    {
                        Code.Append(", ");
                    }

                    // Quantization details of buffer arguments are gathered for the optional
                    // trailing debug comment.
                    if (arg is ArrayBuffer buffer)
                    {
                        if (buffer.Quantized?.IsDefined ?? false)
                        {
                            documentation.Append($"{buffer.Name}(s={buffer.Quantized.Scale}, z={buffer.Quantized.Offset}, min={buffer.Quantized.Min}, max={buffer.Quantized.Max}) ");
                        }
                    }

                }
            }
            else
            {
                // Other functions are called by their own name, with arguments in call order.
                Code.Append(call.Function.Name + "(");
                var lastArg = call.Arguments.LastOrDefault();
                foreach (var arg in call.Arguments)
                {
                    WriteExpression(arg.Value);
                    if (arg != lastArg)
                    {
                        Code.Append(", ");
                    }
                }
            }


            // Closes the macro parenthesis opened above.
            if (canFail)
            {
                Code.Append(")");
            }

            Code.Append(");");

            if (_options.WriteDebugComments && documentation.Length > 0)
            {
                // The comment is appended after the semicolon only when debug comments are enabled
                // and at least one quantized buffer was found.
                Code.Append("// " + documentation.ToString().Trim());
            }

            Code.LineFeed();
        }

        /// <summary>
        /// Writes a for loop with a fresh index name and, for each iterator, a pointer set to its
        /// source plus an index-based offset. For Count 10, Step 4 and Reversed, the offset is (9 -
        /// i) * 4, so the pointer runs from the last element back to the first.
        /// </summary>
        private void WriteStatement(LoopStatement loop)
        {
            var pfx = _options.InternalPrefix;
            // The name stays reserved until it is released, so a loop nested in this body gets the
            // next candidate ("i1", "i2", ...), with up to 16 names in use at once.
            var hiIterVar = Code.GetNewIdentifier(Enumerable.Empty<string>());
            Code.IndentForLoop(loop.Count, hiIterVar);
            Code.AppendBracketStart();
            Code.LineFeed();
            foreach (var parameter in loop.Iterators)
            {
                Code.Indent("");
                if (parameter.IsReadonly)
                {
                    Code.Append("const ");
                }

                // The pointer gets the iterator's C type and the internal prefix;
                // IteratorParameter expressions in the body refer to it by that same prefixed
                // name.
                Code.Append($"{parameter.Source.Type.GetCType()} *{pfx}{parameter.Name} = ");
                WriteExpression(parameter.Source);
                var step = hiIterVar;
                if (parameter.Reversed)
                {
                    step = $"({loop.Count - 1} - {hiIterVar})";
                }

                // A positive step scales the index by that step.
                if (parameter.Step > 0)
                {
                    Code.Append($" + {step} * {parameter.Step};");
                }
                else if(parameter.Step == 1)
                {
                    Code.Append(" + " + step + ";");
                }
                else
                {
                    // With a zero or negative step the pointer stays at the source start on every
                    // pass.
                    Code.Append(";");
                }

                Code.LineFeed();
            }

            foreach (var statement in loop.Body)
            {
                WriteStatement(statement);
            }

            // Released only after the body is written, so nested loops never reuse the name; later
            // sibling loops can take it again.
            Code.ReleaseIdentifier(hiIterVar);
            Code.AppendBracketEnd();
            Code.LineFeed();
        }


        /// <summary>
        /// Renders one expression as C text.
        /// </summary>
        private void WriteExpression(IExpression expression)
        {
            switch (expression)
            {
                case IArrayBuffer amp:
                    // Stack buffers are the function's parameters. The lookup first matches the
                    // exact assignment and otherwise a shared source buffer; Single throws when
                    // none or several match.
                    if (amp.Segment == MemorySegment.Stack)
                    {
                        var fn = _functionStack.Peek();
                        var fnParameter = fn.Parameters.SingleOrDefault(x => x.Assignment == amp) ?? fn.Parameters.Single(x => x.Assignment.SourceBuffer == amp.SourceBuffer);
                        Code.Append(fnParameter.Name);
                    }
                    else
                    {
                        if (amp.Name == null)
                        {
                            throw new DrarelixException("Array not mapped.");
                        }

                        // Non-stack buffers refer to the define written by WriteMemoryMap, which
                        // is the prefix plus the upper-cased source buffer name, e.g. "_" +
                        // "CONV1".
                        Code.Append(_options.InternalPrefix + amp.SourceBuffer.Name?.ToUpper());
                    }

                    break;
                case BoolConstant boolConst:
                    Code.Append(boolConst.Value ? "true" : "false");
                    break;
                case StringConstant stringConstant:
                    // The value is wrapped in double quotes exactly as stored.
                    Code.Append("\"" + stringConstant.StringValue + "\"");
                    break;
                case ICompileConstant compileTimeConstant:
                    Code.Append(compileTimeConstant.StringValue);
                    break;
                case IteratorParameter iteratorParameter:
                    // Matches the prefixed pointer name that the loop declares.
                    Code.Append(_options.InternalPrefix + iteratorParameter.Name);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(expression));
            }
        }


        /// <summary>
        /// Writes one cast-pointer #define for each non-stack buffer. With the default options, a
        /// Buffer-segment entry at offset 64 becomes ((T *)(_buffer + 0x00000040)), where T is its
        /// C type; Static uses the state array instead, and ReadOnly points at its const array.
        /// </summary>
        private void WriteMemoryMap(string memPrefix, IReadOnlyDictionary<IArrayBuffer, long> map2)
        {
            var pfx = _options.InternalPrefix;
            // Sorted by segment in descending enum order and then by name, so the output is stable
            // from run to run.
            var buffers = map2.Where(x => x.Key.Segment != MemorySegment.Stack)
                              .OrderByDescending(x => x.Key.Segment)
                              .ThenBy(x => x.Key.Name)
                              .ToArray();

            // With no mapped buffers, not even the heading comment is written.
            if (!buffers.Any())
            {
                return;
            }

            Code.LineComment("Memory mapped buffers");

            foreach (var item in buffers)
            {
                var buffer = item.Key;

                // The ,-15 pads the upper-cased name to 15 characters so the defines line up.
                var def = new StringBuilder($"#define {pfx}{buffer.Name.ToUpper(),-15} (({buffer.Type.GetCType()} *)");

                if (_options.ObjectOriented)
                {
                    throw new NotSupportedException();
                }
                else
                {
                    switch (buffer.Segment)
                    {
                        case MemorySegment.Stack:
                            // Stack buffers are filtered out above; both this case and unknown
                            // segments skip the buffer without writing a define.
                            continue;
                        case MemorySegment.Buffer:
                            // The arrays from WriteMemoryAllocation have one-byte elements, so the
                            // offset added to them counts bytes.
                            def.Append($"({memPrefix + _options.BufferMemory} + 0x{item.Value:x8})");
                            break;
                        case MemorySegment.Static:
                            def.Append($"({memPrefix + _options.StateMemory} + 0x{item.Value:x8})");
                            break;
                        case MemorySegment.ReadOnly:
                            // Uses the prefix plus the name as written by WriteReadOnlyBuffers,
                            // without upper-casing.
                            def.Append(pfx + buffer.Name);
                            break;
                        default:
                            continue;
                    }
                }

                def.Append(")");

                var quantized = "";
                if(_options.WriteDebugComments && buffer != null && buffer.Quantized?.IsDefined == true)
                {
                    var q = buffer.Quantized;
                    quantized = $"scale={q.Scale} offset={q.Offset} min={q.Min} max={q.Max}";
                }

                // The define is padded to 60 characters and followed by a comment giving type,
                // shape, byte size and, in debug mode, the quantization.
                Code.Line($"{def,-60} // {buffer.Type.GetShortName()}{buffer.Shape} ({buffer.ByteSize} bytes) {quantized}");
            }

            Code.Line("");
        }

        /// <summary>
        /// Declares static byte arrays for the Buffer and Static segments. A segment that is
        /// missing or has size zero gets no array, so a define that refers to it would not compile.
        /// </summary>
        private void WriteMemoryAllocation(string iPrefix, IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> segments)
        {
            Code.LineComment("Working memory");

            var bufferSize = segments.ContainsKey(MemorySegment.Buffer) ? segments[MemorySegment.Buffer].Size : 0;
            var stateSize = segments.ContainsKey(MemorySegment.Static) ? segments[MemorySegment.Static].Size : 0;

            if (bufferSize > 0)
            {
                Code.Line($"static {ValueType.Int8.GetCType()} {iPrefix + _options.BufferMemory}[{bufferSize}];");
            }

            if (stateSize > 0)
            {
                Code.Line($"static {ValueType.Int8.GetCType()} {iPrefix + _options.StateMemory}[{stateSize}];");
            }

            Code.Line("");
        }

        private void WriteReadOnlyBuffers(IEnumerable<IArrayBuffer> buffers)
        {
            // Only ReadOnly buffers are emitted here, each as its own const array.
            var rbufs = buffers.Where(x => x.Segment == MemorySegment.ReadOnly).ToList();
            if (rbufs.Any())
            {
                Code.LineComment("Parameters");
                foreach (var buffer in rbufs)
                {
                    // The attribute selects float literals over packed hex words.
                    if (buffer.Attributes.HasFlag(ArrayBufferAttributes.PreferDecimalRepresentation))
                    {
                        WriteReadOnlyBufferDecimal(buffer);
                    }
                    else
                    {
                        WriteReadOnlyBufferBinary(buffer);
                    }

                    Code.Line("");
                }
            }
        }

        /// <summary>
        /// Writes float literals in the invariant culture so the decimal separator is always '.',
        /// eight per line. Cast&lt;float&gt; needs the values to be boxed floats and throws
        /// otherwise.
        /// </summary>
        private void WriteReadOnlyBufferDecimal(IArrayBuffer buffer)
        {
            Code.Indent("static const " + "float " + _options.InternalPrefix + buffer.Name + "[] =");
            Code.AppendBracketStart();
            Code.LineFeed();
            Code.Indent("");
            var len = buffer.InitValues.Length;
            var values = buffer.InitValues.Cast<float>().ToArray();
            for (var i = 0; i < len; ++i)
            {
                Code.Append(values[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                // No comma follows the last value; a line break comes after every eighth value.
                if (i != len - 1)
                {
                    Code.Append(", ");
                    if ((i + 1) % 8 == 0)
                    {
                        Code.LineFeed();
                        Code.Indent("");
                    }
                }
            }
            Code.LineFeed();
            Code.AppendBracketEnd();
            Code.Append(";");
            Code.Line("");
        }


        /// <summary>
        /// Serializes every value to bytes according to the buffer type, pads with zeros to a
        /// multiple of four, and writes 32-bit hex words. For example, six Int8 values give 6
        /// bytes, 6 % 4 = 2, so 2 zero bytes are added, giving two words.
        /// </summary>
        private void WriteReadOnlyBufferBinary(IArrayBuffer buffer)
        {
            Code.Indent("static const " + "uint32_t " + _options.InternalPrefix + buffer.Name + "[] =");
            Code.AppendBracketStart();
            Code.LineFeed();
            Code.Indent("");

            var bytes = new List<byte>();
            foreach (var val in buffer.InitValues)
            {
                switch (buffer.Type)
                {
                    case ValueType.Float32:
                        bytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(val)));
                        break;
                    case ValueType.Float64:
                        bytes.AddRange(BitConverter.GetBytes(Convert.ToDouble(val)));
                        break;
                    case ValueType.Int8:
                    case ValueType.QDyn8:
                        // Int8 values count only when they are byte or sbyte; an sbyte keeps its
                        // two's-complement bit pattern.
                        if (val is byte bu)
                        {
                            bytes.Add(bu);
                        }
                        else if (val is sbyte bs)
                        {
                            bytes.Add((byte)bs);
                        }

                        break;
                    case ValueType.Int16:
                    case ValueType.QDyn16: 
                        bytes.AddRange(BitConverter.GetBytes(Convert.ToInt16(val)));
                        break;
                    case ValueType.Int32:
                    case ValueType.QDyn32:
                        if (val is int i)
                        {
                            bytes.AddRange(BitConverter.GetBytes(i));
                        }
                        else if (val is uint u)
                        {
                            bytes.AddRange(BitConverter.GetBytes(u));
                        }
                        break;
                    case ValueType.Int64:
                        if (val is long l64)
                        {
                            bytes.AddRange(BitConverter.GetBytes(l64));
                        }
                        else if (val is ulong u64)
                        {
                            bytes.AddRange(BitConverter.GetBytes(u64));
                        }
                        break;
                    // Values of type None add no bytes.
                    case ValueType.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Computes how many zero bytes complete the last 32-bit word; it stays 0 when the
            // count is already a multiple of four.
            var padding = bytes.Count % 4;

            if (padding > 0)
            {
                padding = 4 - padding;
            }

            for (var i = 0; i < padding; i++)
            {
                bytes.Add(0);
            }

            var nwords = bytes.Count / 4;
            var data = bytes.ToArray();

            for (var i = 0; i < nwords; ++i)
            {
                // BitConverter packs and unpacks with the same host byte order, so each word keeps
                // the serialized bytes in their memory order; x8 gives eight hex digits.
                Code.Append($"0x{BitConverter.ToUInt32(data, i * 4):x8}");
                if (i != nwords - 1)
                {
                    Code.Append(", ");
                    if ((i + 1) % 8 == 0)
                    {
                        Code.LineFeed();
                        Code.Indent("");
                    }
                }
            }

            Code.LineFeed();
            Code.AppendBracketEnd();
            Code.Append(";");
            Code.Line("");
        }


        /// <summary>
        /// __RETURN_ERROR returns any negative result from the enclosing function. The break-empty
        /// form breaks the enclosing loop on -1 and returns other negatives. It has no do/while(0)
        /// wrapper, because in C a break inside that wrapper would only leave the wrapper.
        /// </summary>
        private void WriteCheckReturnMacro()
        {
            Code.Line($"#define {ReturnErrorMacro}(_exp) do {{ int __ret = (_exp); if(__ret < 0) return __ret; }} while(0)");
            Code.Line($"#define {BreakEmptyMacro}(_exp) {{  int __ret = (_exp); if(__ret == -1) break; if(__ret < 0) return __ret;  }} ");
            Code.Line("");

        }
    }
}
