/*
 * Emits one C source file for the compiled model in Source, writing straight to the shared Code
 * writer in a fixed order. That order is includes and symbol checks, then alignment and section
 * macros, working-memory and parameter arrays, memory-map defines and return codes, resolved code
 * fragments and check-return macros, and finally every function and a reflection table. Each C
 * construct has to appear before anything that uses it, which is why WriteCFile calls the helpers
 * in this order. Function bodies flow from WriteFunction through WriteStatement to the call, loop
 * and while writers, and all of these print operands through WriteExpression. The only state
 * shared between them is _functionStack: WriteFunction pushes the function being written so that
 * WriteExpression can turn stack tensors into that function's parameter names.
 */
using System.Globalization;
using System.Text;
using Brirotra;
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CodeGen.C;

/// <summary>
/// Source, Code and _options are not declared here and come from the base class; all output goes
/// through Code.
/// </summary>
public class CFileWriter : CCodeWriterBase
{
    /// <summary>
    /// Holds the function whose body is being written. WriteExpression peeks it to resolve stack
    /// tensors, so it has one entry while a body is written and is empty otherwise.
    /// </summary>
    private readonly Stack<StatementListFunction> _functionStack;

    public CFileWriter(TextWriter writer, ObjectFile obj, COptions options = null) : base(writer, obj, options)
    {
        _functionStack = new Stack<StatementListFunction>();
    }

    /// <summary>
    /// Fragments are resolved against Source's calls and functions. The resulting list drives the
    /// includes, symbol checks and code fragments written below, in the order the resolver returns
    /// them.
    /// </summary>
    public void WriteCFile(IFragmentResolver fragments, string? headerName = null)
    {
        // Resolve and order dependencies
        IList<IFragment> resolved = DependencyResolver.Resolve(fragments, Source.Calls, Source.Functions);

        // Add dynamic fragments
        foreach (CIncludeFragment dynInclude in Source.DynamicIncludes)
        {
            // Dynamic includes join the list after resolution; their position does not matter
            // because includes are sorted when they are written.
            resolved.Add(dynInclude);
        }

        // Add when not already added
        if (!resolved.OfType<CIncludeFragment>().Any(x => x.IsGlobal && x.IncludeFile == "stdint.h"))
        {
            // The binary parameter arrays are declared as uint32_t, so stdint.h is forced in. The
            // check avoids a second copy when a fragment already asked for it as a global include.
            resolved.Add(new CIncludeFragment("stdint.h", true));
        }

        // Persistent memory targeted to model arena section?
        string? ivar = _options.StateMemorySectionName;
        // A non-blank StateMemorySectionName turns on the arena section even when
        // UseModelMemorySection is off. The name is later pasted verbatim into a CY_SECTION
        // string.
        bool useCustomSection = !String.IsNullOrWhiteSpace(ivar);

        bool useStateMemorySection = false;
        if (_options.UseModelMemorySection | useCustomSection)
        {
            // cy_utils.h is added as a quoted include whenever either section option is on.
            // useStateMemorySection then also gates the IM_ML_ARENA_MEM define and the section
            // attribute on the static state array.
            resolved.Add(new CIncludeFragment("cy_utils.h", false));
            useStateMemorySection = true;
        }

        // Add header
        if (_options.WriteHeader)
        {
            WriteHeader();
        }

        // Write global symbol checks
        List<SymbolCheckFragment> glb = resolved.OfType<SymbolCheckFragment>().Where(x => x.Global).ToList();
        // Global symbol checks go before every include and local ones after them. Each check is
        // wrapped in #ifndef, so a symbol that is already defined is left alone.
        if (glb.Count != 0)
        {
            Code.LineComment("Global symbol checks");
            WriteSymbolChecks(glb);
            Code.Line("");
        }

        // Write includes
        foreach (CIncludeFragment inc in resolved.OfType<CIncludeFragment>().OrderBy(x => !x.IsGlobal).ThenBy(x => x.IncludeFile))
        {
            // The sort puts angle-bracket includes first, because false (global) sorts before true
            // for !IsGlobal, then orders by file name within each group.
            Code.IncludeDirective(inc.IncludeFile, inc.IsGlobal);
        }

        List<SymbolCheckFragment> loc = resolved.OfType<SymbolCheckFragment>().Where(x => !x.Global).ToList();
        if (loc.Count != 0)
        {
            Code.Line("");
            Code.LineComment("Symbol checks");
            WriteSymbolChecks(loc);
        }

        Code.Line("");
        if (!String.IsNullOrWhiteSpace(headerName))
        {
            // Only the file name of headerName is used: its directory and extension are dropped
            // and ".h" is added, so "out/model.c" becomes #include "model.h".
            Code.IncludeDirective(Path.GetFileNameWithoutExtension(headerName) + ".h", false);
            Code.Line("");
        }

        // ALIGNED(x) is used by the working-memory and parameter arrays below. GCC-style compilers
        // get the attribute form and all others the __declspec form.
        Code.Line("#ifdef __GNUC__");
        Code.Line("#define ALIGNED(x) __attribute__((aligned(x)))");
        Code.Line("#else");
        Code.Line("#define ALIGNED(x) __declspec(align(x))");
        Code.Line("#endif");
        Code.Line("");

        if (_options.UseModelMemorySection)
        {
            // IM_ML_MODEL_MEM places parameter arrays flagged UseMlModelMemory into the section
            // named by CY_ML_MODEL_MEM when the build defines that macro. Otherwise it expands to
            // nothing and the arrays are plain statics.
            Code.Line("#ifdef CY_ML_MODEL_MEM");
            Code.Line(" #define IM_ML_MODEL_MEM CY_SECTION(EXPAND_AND_STRINGIFY(CY_ML_MODEL_MEM))");
            Code.Line("#else");
            Code.Line(" #define IM_ML_MODEL_MEM");
            Code.Line("#endif");
            Code.Line("");
        }

        if (useStateMemorySection)
        {
            // This is the section for the static state array. A CY_ML_ARENA_MEM define from the
            // build wins; without it a custom StateMemorySectionName is used, and if none was
            // given the macro expands to nothing.
            Code.Line("#ifdef CY_ML_ARENA_MEM");
            Code.Line(" #define IM_ML_ARENA_MEM CY_SECTION(EXPAND_AND_STRINGIFY(CY_ML_ARENA_MEM))");
            Code.Line("#else");
            if(useCustomSection)
                Code.Line(" #define IM_ML_ARENA_MEM CY_SECTION(\"" + _options.StateMemorySectionName + "\")");
            else
                Code.Line(" #define IM_ML_ARENA_MEM");
            Code.Line("#endif");
            Code.Line("");
        }

        // The arrays are emitted before the memory-map defines and the functions. Every name those
        // defines expand to is therefore declared by the time a function body uses it.
        WriteMemoryAllocation(_options.InternalPrefix, Source.MemorySegments, useStateMemorySection);
        WriteReadOnlyBuffers(Source.MemoryMap.Keys);

        WriteMemoryMap(_options.InternalPrefix, Source.MemoryMap);

        // These codes match the comparisons built into the check macros and the while conditions.
        // -1 means no data, -3 means end of stream, and any negative value counts as failure.
        Code.Line("#define IPWIN_RET_SUCCESS 0");
        Code.Line("#define IPWIN_RET_NODATA -1");
        Code.Line("#define IPWIN_RET_ERROR -2");
        Code.Line("#define IPWIN_RET_STREAMEND -3");
        Code.Line("");

        // Write fragments
        foreach (CodeFragment fn in resolved.OfType<CodeFragment>())
        {
            // Fragment code is pasted verbatim in resolved order, after the memory defines and
            // return codes, so fragments can use both.
            Code.Append(fn.Code);
            Code.Line("");
            Code.Line("");
        }

        // The check macros have to be defined before the first function body that wraps a call in
        // one of them.
        WriteCheckReturnMacro();

        // Write functions
        foreach (StatementListFunction fn in Source.Functions.OrderBy(x => x.Attributes.HasFlag(FunctionAttributes.Public)))
        {
            // OrderBy on a bool puts non-public functions first, so internal helpers are defined
            // ahead of the public entry points.
            WriteFunction(fn);
            Code.Line("");
        }

        // The reflection table comes last because it takes the address of each public function by
        // name.
        WriteApiDef();
    }

    /// <summary>
    /// Writes one function: a block comment built from the description, the parameter descriptions
    /// and, for CanFail functions, the return-code line, followed by the signature and the body.
    /// </summary>
    private void WriteFunction(StatementListFunction fn)
    {
        Code.Indent("");
        Code.BlockCommentBegin();
        if (!String.IsNullOrWhiteSpace(fn.Description))
        {
            // Each description line is trimmed, which also strips the trailing carriage return
            // left when CRLF text is split on '\n'.
            string[] lines = fn.Description.Trim().Split('\n');
            foreach (string x in lines)
            {
                Code.Line(x.Trim());
            }

            Code.Line("");
        }

        foreach (FunctionParameter p in fn.Parameters)
        {
            AppendParameterDescription(p);
        }

        if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
        {
            Code.Line(" @return IPWIN_RET_SUCCESS (0) or IPWIN_RET_NODATA (-1), IPWIN_RET_ERROR (-2), IPWIN_RET_STREAMEND (-3)");
        }

        Code.BlockCommentEnd();

        AppendSignature(fn, true);
        Code.AppendBracketStart();
        Code.Line("");
        // The function is pushed before the body so WriteExpression can map stack tensors to this
        // function's parameters. The pop below checks that the nested writers left the stack
        // balanced.
        _functionStack.Push(fn);
        foreach (IStatement s in fn.Body)
        {
            WriteStatement(s);
        }

        if (_functionStack.Pop() != fn)
        {
            throw new InvalidOperationException("Stack broken");
        }

        if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
        {
            // A CanFail function that runs off the end of its body returns 0, which is
            // IPWIN_RET_SUCCESS. Early exits come from the check macros wrapped around its calls.
            Code.Line("return 0;");
        }

        Code.AppendBracketEnd();
        Code.Line("");
    }

    /// <summary>
    /// Only calls, loops and while statements are supported. Any other statement type throws, which
    /// aborts writing of the whole file.
    /// </summary>
    private void WriteStatement(IStatement statement)
    {
        switch (statement)
        {
            case FunctionCall call:
                // Write call statement
                WriteFunctionCallStatement(call);
                break;
            case LoopStatement loop:
                // Write loop statement
                WriteLoopStatement(loop);
                break;
            case WhileStatement whileStatement:
                // Write while statement
                WriteWhileAnyStatement(whileStatement);
                break;
            default:
                throw new ArgumentOutOfRangeException("statement");
        }
    }

    /// <summary>
    /// Emits one call as its own statement. For a CanFail callee the call is wrapped in the macro
    /// for its ReturnBehaviour; for example, ReturnError gives __RETURN_ERROR(foo(x));. Callees
    /// that cannot fail, and IgnoreReturn, get the bare call, so the result is discarded.
    /// </summary>
    private void WriteFunctionCallStatement(FunctionCall call)
    {
        Code.Indent("");
        // Return state & break/continue
        bool braket = false;
        if (call.Function.Attributes.HasFlag(FunctionAttributes.CanFail))
        {
            switch (call.ReturnBehaviour)
            {
                case CallReturnBehaviour.IgnoreReturn:
                    break;
                case CallReturnBehaviour.ReturnError:
                    Code.Append(ReturnErrorMacro + "(");
                    braket = true;
                    break;
                case CallReturnBehaviour.BreakEmpty:
                    Code.Append(BreakEmptyMacro + "(");
                    braket = true;
                    break;
                case CallReturnBehaviour.BreakEmptyEnd:
                    Code.Append(BreakEmptyEndMacro + "(");
                    braket = true;
                    break;
                case CallReturnBehaviour.ReturnEmpty:
                    Code.Append(ReturnEmptyMacro + "(");
                    braket = true;
                    break;
                case CallReturnBehaviour.BreakError:
                    Code.Append(BreakErrorMacro + "(");
                    braket = true;
                    break;
                case CallReturnBehaviour.AlwaysReturn:
                    Code.Append(ReturnAlwaysMacro + "(");
                    braket = true;
                    break;
                default:
                    // An unknown return behaviour throws instead of writing the call without any
                    // check.
                    throw new ArgumentOutOfRangeException();
            }
        }

        WritePlainCallStatement(call);
        if (braket)
        {
            // This closes the macro's argument list. The semicolon appended after it is an empty
            // statement for the brace-only macros and is required by the do-while form.
            Code.Append(")");
        }

        Code.Append(";");
        Code.LineFeed();
    }

    /// <summary>
    /// Writes a call expression with no trailing semicolon, so the same output serves as a
    /// statement and inside a while condition.
    /// </summary>
    private void WritePlainCallStatement(FunctionCall call)
    {
        // A native function with an entry in Source.Calls is emitted under its implementation's
        // name. Arguments follow the implementation's parameter order and are looked up by the
        // abstract parameter's name, and a non-blank Alias is written as "alias = " before the
        // value.
        if (call.Function is NativeFunction && Source.Calls.TryGetValue(call, out FunctionImplementation imp))
        {
            Code.Append(imp.FunctionName + "(");
            ImplementationParameter last = imp.Parameters.LastOrDefault();
            foreach (ImplementationParameter p in imp.Parameters)
            {
                if (!String.IsNullOrWhiteSpace(p.Alias))
                {
                    Code.Append(p.Alias + " = ");
                }

                IExpression exp = call.GetArgument(p.Parameter.Name).Value;
                WriteExpression(exp);
                if (p != last)
                {
                    Code.Append(", ");
                }
            }
        }
        else
        {
            // Any other function is called under its own name, with arguments in call order.
            Code.Append(call.Function.Name + "(");
            CallArgument last = call.Arguments.LastOrDefault();
            foreach (CallArgument arg in call.Arguments)
            {
                WriteExpression(arg.Value);
                if (arg != last)
                {
                    Code.Append(", ");
                }
            }
        }

        Code.Append(")");
    }

    /// <summary>
    /// Builds while(cond), where each condition call counts as true while its result is &gt;= -1,
    /// i.e. success, no data or a positive value; -2 and -3 end the loop. With All the tests are
    /// joined by &amp;&amp;, otherwise by ||, and C short-circuiting skips later calls once the
    /// outcome is known.
    /// </summary>
    private void WriteWhileAnyStatement(WhileStatement whileStatement)
    {
        Code.Indent("while(");

        List<FunctionCall> conditionals = whileStatement.Conditionals;
        for (int i = 0; i < conditionals.Count; i++)
        {
            WritePlainCallStatement(conditionals[i]);
            Code.Append(" >= -1");
            if (i != conditionals.Count - 1)
            {
                Code.Append(whileStatement.ConditionalsOperator == WhileOperator.All ? " && " : " || ");
            }
        }

        if (conditionals.Count == 0)
        {
            // With no conditions the result is while(1). That loop ends only through a break or
            // return emitted by the check macros in its body.
            Code.Append("1");
        }

        Code.Append(")");

        Code.AppendBracketStart();
        Code.LineFeed();

        foreach (IStatement s in whileStatement.Body)
        {
            WriteStatement(s);
        }

        Code.AppendBracketEnd();
        Code.LineFeed();
    }

    /// <summary>
    /// Emits a counted loop in which each iterator pointer is recomputed from a fresh index
    /// identifier on every pass.
    /// </summary>
    private void WriteLoopStatement(LoopStatement loop)
    {
        string memPrefix = _options.InternalPrefix;
        // The identifier stays reserved until the body has been written, so a loop nested in the
        // body draws a different index name.
        string iteratorIdentifiers = Code.GetNewIdentifier([]);

        Code.IndentForLoop(loop.Count, iteratorIdentifiers);
        Code.AppendBracketStart();
        Code.LineFeed();

        foreach (IteratorParameter it in loop.Iterators)
        {
            Code.Indent("");
            if (it.IsReadonly)
            {
                Code.Append("const ");
            }

            // Each iterator becomes a local pointer "prefix+name = source + index * step",
            // declared const when read-only. WriteExpression prints IteratorParameter references
            // with the same prefix.
            Code.Append(it.Source.Type.GetCType() + " *" + memPrefix + it.Name + " = ");
            WriteExpression(it.Source);
            string index = iteratorIdentifiers;
            if (it.Reversed)
            {
                // Reversed iterators walk from the end. With Count 4 and step 3, the first pass
                // uses (3 - i) = 3 and points 9 elements past the source.
                index = String.Format("({0} - {1})", loop.Count - 1, iteratorIdentifiers);
            }

            // A step of zero or less leaves the pointer at the source on every pass.
            if (it.Step > 0)
            {
                Code.Append($" + {index} * {it.Step};");
            }
            else if (it.Step == 1)
            {
                Code.Append(" + " + index + ";");
            }
            else
            {
                Code.Append(";");
            }

            Code.LineFeed();
        }

        foreach (IStatement statement in loop.Body)
        {
            WriteStatement(statement);
        }

        Code.ReleaseIdentifier(iteratorIdentifiers);

        Code.AppendBracketEnd();
        // A single-pass loop gets while(0); after its closing brace, the tail of a run-once
        // do-while. Break statements from the check macros therefore still have a loop to leave.
        if (loop.Count == 1)
        {
            Code.Append(" while(0);");
        }

        Code.LineFeed();
    }

    /// <summary>
    /// Writes one operand, and case order matters here. Stack tensors are matched first, then named
    /// tensors; any other tensor throws because there is no name to print.
    /// </summary>
    private void WriteExpression(IExpression expression)
    {
        switch (expression)
        {
            case ITensor tensor when tensor.Segment == MemorySegment.Stack:
                // Starting with working memory
                StatementListFunction f = _functionStack.Peek();
                FunctionParameter p = f.Parameters.FirstOrDefault(x => x.Assignment == expression);
                // look for aliased
                p ??= f.Parameters.Single(x => x.Assignment is ITensor t && t.SourceBuffer == tensor.SourceBuffer);
                Code.Append(p.Name);
                break;
            case ITensor buffer when buffer.Name != null:
                // Named buffers print as the internal prefix plus the upper-cased source buffer
                // name, the same upper-cased form WriteMemoryMap uses for its #define names.
                Code.Append(_options.InternalPrefix + buffer.SourceBuffer.Name?.ToUpper());
                break;
            case ITensor:
                throw new DrarelixException("Array not mapped.");
            case BoolConstant bc:
                Code.Append(bc.Value ? "true" : "false");
                break;
            case StringConstant sc:
                Code.Append("\"" + sc.StringValue.Replace("\\", "\\\\") + "\"");
                break;
            case ICompileConstant cc:
                switch (cc)
                {
                    case NullConstant:
                        // A null constant becomes the C NULL macro. Every other compile-time
                        // constant is printed from its StringValue unchanged.
                        Code.Append("NULL");
                        break;
                    default:
                        Code.Append(cc.StringValue);
                        break;
                }

                break;
            case IteratorParameter it:
                Code.Append(_options.InternalPrefix + it.Name);
                break;
            case InteropParameter intp:
                Code.Append(intp.Name);
                break;
            default:
                throw new ArgumentOutOfRangeException("expression");
        }
    }

    /// <summary>
    /// Writes one #define per non-stack tensor, casting either an address inside the working-memory
    /// arrays or the parameter array itself to the tensor's element pointer type. Entries are
    /// ordered by segment, highest enum value first, then by name. memPrefix names the arrays and
    /// iPrefix the defines; the only caller passes the internal prefix for both.
    /// </summary>
    private void WriteMemoryMap(string memPrefix, IReadOnlyDictionary<ITensor, long> map2)
    {
        string iPrefix = _options.InternalPrefix;
        // Write memory offsets
        KeyValuePair<ITensor, long>[] memMap = map2.Where(x => x.Key.Segment != MemorySegment.Stack).OrderByDescending(x => x.Key.Segment).ThenBy(x => x.Key.Name).ToArray();
        if (!memMap.Any())
        {
            return;
        }

        Code.LineComment("Memory mapped buffers");
        // Second pass - write memory mapping
        foreach (KeyValuePair<ITensor, long> buffer in memMap)
        {
            ITensor tensor = buffer.Key;
            var sb = new StringBuilder($"#define {iPrefix}{tensor.Name.ToUpper(),-15} (({tensor.Type.GetCType()} *)");
            // Align gives the padding up to the tensor's alignment, which is added to the stored
            // offset. For example, an offset of 6 with alignment 4 yields 6 + 2 = 8 (0x00000008).
            int offs = MemoryUtils.Align((int)buffer.Value, tensor.ByteAlignment);
            // Buffer and Static tensors become offsets into the matching byte array, written as
            // eight hex digits. ReadOnly tensors point at their own array, and any other segment
            // is skipped without writing a line.
            switch (tensor.Segment)
            {
                case MemorySegment.Stack:
                    continue;
                case MemorySegment.Buffer:
                    sb.Append($"({memPrefix + _options.BufferMemory} + 0x{(buffer.Value + offs):x8})");
                    break;
                case MemorySegment.Static:
                    sb.Append($"({memPrefix + _options.StateMemory} + 0x{(buffer.Value + offs):x8})");
                    break;
                case MemorySegment.ReadOnly:
                    sb.Append(iPrefix + tensor.Name);
                    break;
                default:
                    continue;
            }

            sb.Append(")");
            // The define is padded to 60 columns and followed by a comment giving the short type
            // name, the shape and the byte size.
            Code.Line($"{sb,-60} // {tensor.Type.GetShortName()}{tensor.Shape} ({tensor.ByteSize} bytes)");
        }

        Code.Line("");
    }

    /// <summary>
    /// Declares the two working-memory arrays as 16-byte aligned static byte arrays, sized from the
    /// segment table. A missing or zero-sized segment produces no array.
    /// </summary>
    private void WriteMemoryAllocation(string iPrefix, IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> segments, bool useStateMemorySection)
    {
        Code.LineComment("Working memory");
        int bufferSegmentSize = segments.ContainsKey(MemorySegment.Buffer) ? segments[MemorySegment.Buffer].Size : 0;
        int staticSegmentSize = segments.ContainsKey(MemorySegment.Static) ? segments[MemorySegment.Static].Size : 0;
        if (bufferSegmentSize > 0)
        {
            Code.Line($"static ALIGNED(16) {ImValueType.Int8.GetCType()} {iPrefix + _options.BufferMemory}[{bufferSegmentSize}];");
        }

        if (staticSegmentSize > 0)
        {
            // Only the static segment can go into the arena section; the buffer array always stays
            // in default storage.
            string? stateMemorySection = useStateMemorySection ? "IM_ML_ARENA_MEM " : "";
            Code.Line($"static {stateMemorySection}ALIGNED(16) {ImValueType.Int8.GetCType()} {iPrefix + _options.StateMemory}[{staticSegmentSize}];");
        }

        Code.Line("");
    }

    /// <summary>
    /// Writes one initialized array for each read-only tensor among the memory-map keys, in the
    /// dictionary's enumeration order.
    /// </summary>
    private void WriteReadOnlyBuffers(IEnumerable<ITensor> buffers)
    {
        List<ITensor> buffers2 = buffers.Where(x => x.Segment == MemorySegment.ReadOnly).ToList();
        if (buffers2.Any())
        {
            Code.LineComment("Parameters");
            foreach (ITensor buffer in buffers2)
            {
                // Only Float32 buffers that prefer decimal output go through the decimal writer.
                // Every other buffer, including Float64, is written as binary words.
                switch (buffer.Attributes.HasFlag(TensorAttributes.PreferDecimalRepresentation) && buffer.Type == ImValueType.Float32)
                {
                    case true:
                        WriteReadOnlyBufferDecimal(buffer);
                        break;
                    default:
                        WriteReadOnlyBufferBinary(buffer);
                        break;
                }

                Code.Line("");
            }
        }
    }

    /// <summary>
    /// Writes a Float32 parameter array as decimal literals, eight per line; for example, 20 values
    /// give lines of 8, 8 and 4.
    /// </summary>
    private void WriteReadOnlyBufferDecimal(ITensor buffer)
    {
        string target = String.Empty;
        // When the model section is on, an array flagged UseMlModelMemory gets the IM_ML_MODEL_MEM
        // section macro instead of const. All other arrays are const.
        if(buffer.Attributes.HasFlag(TensorAttributes.UseMlModelMemory) && _options.UseModelMemorySection)
        {
            target += "IM_ML_MODEL_MEM ";
        }
        else
        {
            target += "const ";
        }
        
        // ALIGNED is emitted only for alignments larger than one byte.
        target += buffer.ByteAlignment > 1 ? $"ALIGNED({buffer.ByteAlignment}) " : "";
        Code.Indent($"static {target}float {_options.InternalPrefix + buffer.Name}[] =");
        Code.AppendBracketStart();
        Code.LineFeed();
        Code.Indent("");
        int count = buffer.InitValues.Length;
        // Cast<float> unboxes rather than converts, so every init value has to be a boxed float
        // already; a boxed double or int would throw here.
        var data = buffer.InitValues.Cast<float>().ToArray();
        for (int i = 0; i < count; i++)
        {
            // Invariant culture keeps '.' as the decimal separator regardless of the locale the
            // generator runs under.
            Code.Append(data[i].ToString(CultureInfo.InvariantCulture));
            if (i != count - 1)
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
    /// Writes any other parameter array as 32-bit hex words. Values become bytes in BitConverter's
    /// host order and are regrouped into words with the same order, so when the generator and the
    /// target share endianness the array's bytes come out as laid down here.
    /// </summary>
    private void WriteReadOnlyBufferBinary(ITensor buffer)
    {
        string target = String.Empty;
        // The section-or-const choice follows the same rule as in the decimal writer.
        if(buffer.Attributes.HasFlag(TensorAttributes.UseMlModelMemory) && _options.UseModelMemorySection)
        {
            target += "IM_ML_MODEL_MEM ";
        }
        else
        {
            target += "const ";
        }
        
        target += buffer.ByteAlignment > 1 ? $"ALIGNED({buffer.ByteAlignment}) " : "";
        Code.Indent($"static {target}uint32_t {_options.InternalPrefix + buffer.Name}[] =");
        Code.AppendBracketStart();
        Code.LineFeed();
        Code.Indent("");

        var list = new List<byte>();

        foreach (object val in buffer.InitValues)
        {
            switch (buffer.Type)
            {
                case ImValueType.Float32:
                    list.AddRange(BitConverter.GetBytes(Convert.ToSingle(val)));
                    break;
                case ImValueType.Float64:
                    list.AddRange(BitConverter.GetBytes(Convert.ToDouble(val)));
                    break;
                // The 8-bit signed kinds accept only boxed byte or sbyte values; anything else
                // throws ArgumentException instead of being converted.
                case ImValueType.Int8 or ImValueType.Q7 or ImValueType.D8:
                    switch (val)
                    {
                        case byte b:
                            list.Add(b);
                            break;
                        case sbyte sb:
                            list.Add((byte)sb);
                            break;
                        default:
                            throw new ArgumentException();
                    }

                    break;
                case ImValueType.UInt8:
                    list.Add(Convert.ToByte(val));
                    break;
                case ImValueType.Int16 or ImValueType.Q15 or ImValueType.D16:
                    list.AddRange(BitConverter.GetBytes(Convert.ToInt16(val)));
                    break;
                case ImValueType.UInt16:
                    list.AddRange(BitConverter.GetBytes(Convert.ToUInt16(val)));
                    break;
                // The 32-bit signed kinds accept only int or uint, keeping the raw bit pattern of
                // either.
                case ImValueType.Int32 or ImValueType.Q31 or ImValueType.D32:
                    switch (val)
                    {
                        case int i:
                            list.AddRange(BitConverter.GetBytes(i));
                            break;
                        case uint i:
                            list.AddRange(BitConverter.GetBytes(i));
                            break;
                        default:
                            throw new ArgumentException();
                    }

                    break;
                case ImValueType.UInt32:
                    list.AddRange(BitConverter.GetBytes(Convert.ToUInt32(val)));
                    break;
                case ImValueType.Int64:
                    list.AddRange(BitConverter.GetBytes(Convert.ToInt64(val)));
                    break;
                case ImValueType.UInt64:
                    list.AddRange(BitConverter.GetBytes(Convert.ToUInt64(val)));
                    break;
                // None contributes no bytes at all.
                case ImValueType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Make number of entries dividable with 4
        int padCount = list.Count % 4;
        // Pads with zero bytes up to a whole number of words. For example, 5 Int8 values give 5 %
        // 4 = 1, so 3 pad bytes are added and 2 words are written.
        if (padCount > 0)
        {
            padCount = 4 - padCount;
        }

        for (int i = 0; i < padCount; i++)
        {
            list.Add((byte)0);
        }

        int count = list.Count / 4;
        var data = list.ToArray();
        for (var i = 0; i < count; i++)
        {
            // Each word is printed as 0x plus eight hex digits, eight words per line. An empty
            // tensor yields an empty initializer.
            Code.Append($"0x{BitConverter.ToUInt32(data, i * 4):x8}");
            if (i != count - 1)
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
    /// Writes, under #ifdef PREFIX REFLECTION, a static descriptor of the model and its public
    /// functions plus an accessor that returns its address. Fields use the "name: value"
    /// initializer form. The struct, enum and type names are built from the upper-cased external
    /// prefix, so they have to match the declarations the C build provides.
    /// </summary>
    private void WriteApiDef()
    {
        string GetTypeDefine(ImValueType type)
        {
            // Type ids are the value type's enum name upper-cased; for example, Float32 gives
            // DRARELIX_TYPES_FLOAT32.
            return $"DRARELIX_TYPES_{type.ToString().ToUpper()}";
        }

        string prefix = _options.ExternalPrefix.ToUpper();
        // Maps the model's edge API kind to the name of the API-type enum value; an unknown kind
        // throws.
        string GetApiTypeEnumValue()
        {
            switch (Source.EdgeApi)
            {
                case EdgeApi.Undefined:
                    return prefix + "API_TYPE_UNDEFINED";
                case EdgeApi.Synchronous:
                    return prefix + "API_TYPE_FUNCTION";
                case EdgeApi.AsynchronousNoTime:
                    return prefix + "API_TYPE_QUEUE";
                case EdgeApi.AsynchronousTime:
                    return prefix + "API_TYPE_QUEUE_TIME";
                case EdgeApi.UserDefined:
                    return prefix + "API_TYPE_USER_DEFINED";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // A segment absent from Source reports size 0 and peak usage 0 instead of throwing.
        MemorySegmentInfo GetSegmentOrDefault(MemorySegment segment)
        {
            if (Source.MemorySegments.TryGetValue(segment, out MemorySegmentInfo seg))
            {
                return seg;
            }

            return new MemorySegmentInfo(0, 0);
        }

        // Only a value equal to one of the four cases gets a specific name. Anything else,
        // including combined flags, becomes PARAM_UNDEFINED.
        string GetParamTypeEnumValue(ParameterAttributes attrib)
        {
            switch (attrib)
            {
                case ParameterAttributes.Input:
                    return $"{prefix}PARAM_INPUT";
                case ParameterAttributes.Output:
                    return $"{prefix}PARAM_OUTPUT";
                case ParameterAttributes.Reference:
                    return $"{prefix}PARAM_REFERENCE";
                case ParameterAttributes.Handle:
                    return $"{prefix}PARAM_HANDLE";
                default:
                    break;
            }

            return $"{prefix}PARAM_UNDEFINED";
        }

        // Only public functions appear in the table, in Source order.
        StatementListFunction[] funcs = Source.Functions.Where(x => x.Attributes.HasFlag(FunctionAttributes.Public)).ToArray();
        Code.Line("#ifdef " + prefix + "REFLECTION");
        Code.Line("");
        Code.Line($"static {prefix}api_def _{prefix}api_def = {{");
        Code.IndentCount++;
        Code.Line($"api_ver: 1,");
        // The model id is written as an array of its bytes, each as a two-digit hex value.
        Code.Line("id: {" + String.Join(", ", Source.ModelId.ToByteArray().Select(x => $"0x{x:x2}")) + "},");
        Code.Line($"api_type: {GetApiTypeEnumValue()},");
        Code.Line($"prefix: \"{prefix}\",");
        Code.Line($"buffer_mem: {{");
        Code.IndentCount++;
        Code.Line($"size: {GetSegmentOrDefault(MemorySegment.Buffer).Size},");
        Code.Line($"peak_usage: {GetSegmentOrDefault(MemorySegment.Buffer).PeakUsage},");
        Code.IndentCount--;
        Code.Line("},");
        Code.Line($"static_mem: {{");
        Code.IndentCount++;
        Code.Line($"size: {GetSegmentOrDefault(MemorySegment.Static).Size},");
        Code.Line($"peak_usage: {GetSegmentOrDefault(MemorySegment.Static).PeakUsage},");
        Code.IndentCount--;
        Code.Line("},");
        Code.Line($"readonly_mem: {{");
        Code.IndentCount++;
        Code.Line($"size: {GetSegmentOrDefault(MemorySegment.ReadOnly).Size},");
        Code.Line($"peak_usage: {GetSegmentOrDefault(MemorySegment.ReadOnly).PeakUsage},");
        Code.IndentCount--;
        Code.Line("},");
        Code.Line($"func_count: {funcs.Length},");
        Code.Line("func_list: (" + prefix + "func_def[]) {");
        Code.IndentCount++;
        foreach (StatementListFunction func in funcs)
        {
            Code.Line("{");
            Code.IndentCount++;
            Code.Line($"name: \"{prefix + func.Name}\",");
            // Backslashes, quotes and newlines are escaped for the C string literal.
            Code.Line($"description: \"{func.Description?.Trim().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n")}\",");
            Code.Line($"fn_ptr: {prefix + func.Name},");
            // attrib carries the raw numeric value of the function's attribute flags.
            Code.Line($"attrib: {(int)func.Attributes},");
            Code.Line($"param_count: {func.Parameters.Count(x => x.Assignment is ITensor)},");
            Code.Line("param_list: (" + prefix + "param_def[]) {");
            Code.IndentCount++;
            foreach (FunctionParameter p in func.Parameters)
            {
                // Parameters not bound to a tensor are skipped, and param_count above counts only
                // the bound ones.
                if (p.Assignment is ITensor tensor)
                {
                    Code.Line("{");
                    Code.IndentCount++;
                    Code.Line($"name: \"{p.Name}\",");
                    Code.Line($"attrib: {GetParamTypeEnumValue(p.Attributes)},");
                    Code.Line($"rank: {tensor.Shape.Count},");
                    Code.Line("shape: (" + prefix + "shape_dim[]) {");
                    Code.IndentCount++;
                    foreach (Dimension x in tensor.Shape)
                    {
                        Code.Line("{");
                        Code.IndentCount++;
                        Code.Line($"name: \"{x.Name}\",");
                        Code.Line($"size: {x.Size},");
                        // labels is written only for dimensions that have index names; for the
                        // others the field is left to the initializer's zero default.
                        if (x.IndexNames != null)
                        {
                            IEnumerable<string> names = x.IndexNames.Select(y => "\"" + y + "\"");
                            Code.Line("labels: (label_text_t[]) { " + String.Join(",", names) + " },");
                        }

                        Code.IndentCount--;
                        Code.Line("},");
                    }

                    Code.IndentCount--;
                    Code.Line("},");
                    // count is the flat element count of the shape, written alongside rank and the
                    // per-dimension list.
                    Code.Line($"count: {tensor.Shape.Flat},");
                    Code.Line($"type_id: {GetTypeDefine(tensor.Type)},");
                    Code.Line($"frequency: {tensor.Frequency.ToString(CultureInfo.InvariantCulture)},");
                    Code.Line($"shift: {tensor.Shifted.GetValueOrDefault()},");
                    // Scale defaults to 1 when unset and is formatted with invariant culture so
                    // the C literal uses '.'. Shift and offset default to 0.
                    Code.Line(FormattableString.Invariant($"scale: {(tensor.Scale.HasValue ? tensor.Scale.GetValueOrDefault() : 1)},"));
                    Code.Line($"offset: {tensor.Offset.GetValueOrDefault()},");
                    Code.IndentCount--;
                    Code.Line("},");
                }
            }

            Code.IndentCount--;
            Code.Line("},");
            Code.IndentCount--;
            Code.Line("},");
        }

        Code.IndentCount--;
        Code.Line("},");
        Code.IndentCount--;
        Code.Line("};");
        Code.Line("");

        // The accessor returns the address of the single static descriptor, so every caller sees
        // the same table.
        Code.Line($"{prefix}api_def *{prefix}api(void) {{");
        Code.IndentCount++;
        Code.Line($"return &_{prefix}api_def;");
        Code.IndentCount--;
        Code.Line("}");
        Code.Line("");
        Code.Line("#endif /* " + prefix + "REFLECTION */");
        Code.Line("");
    }

    #region Write UTILS

    /// <summary>
    /// These macro names are used both when defining the check macros and when wrapping calls,
    /// which keeps the two in step.
    /// </summary>
    private const string ReturnAlwaysMacro = "__RETURN_ALWAYS";
    private const string ReturnErrorMacro = "__RETURN_ERROR";
    private const string BreakEmptyMacro = "__RETURN_ERROR_BREAK_EMPTY";
    private const string BreakEmptyEndMacro = "__RETURN_ERROR_BREAK_EMPTY_END";
    private const string ReturnEmptyMacro = "__RETURN_ERROR_CANCEL_EMPTY";
    private const string BreakErrorMacro = "__BREAK_ERROR";

    /// <summary>
    /// Defines the wrappers for calls that can fail. __RETURN_ERROR returns any negative result.
    /// The BREAK_EMPTY forms break on -1, and also on -3 for _END, and return other negatives.
    /// CANCEL_EMPTY returns 0 on -1, and __BREAK_ERROR breaks on any negative. Only the error
    /// wrapper uses do-while(0); the others use bare braces so their break leaves the caller's loop
    /// rather than a wrapper loop.
    /// </summary>
    private void WriteCheckReturnMacro()
    {
        Code.Line($"#define {ReturnErrorMacro}(_exp) do {{ int __ret = (_exp); if(__ret < 0) return __ret; }} while(0)");
        Code.Line($"#define {ReturnAlwaysMacro}(_exp) return (_exp)");
        Code.Line($"#define {BreakEmptyMacro}(_exp) {{  int __ret = (_exp); if(__ret == -1) break; if(__ret < 0) return __ret; }}");
        Code.Line($"#define {BreakEmptyEndMacro}(_exp) {{  int __ret = (_exp); if(__ret == -1 || __ret == -3) break; if(__ret < 0) return __ret; }}");
        Code.Line($"#define {ReturnEmptyMacro}(_exp) {{  int __ret = (_exp); if(__ret == -1) return 0; if(__ret < 0) return __ret; }}");
        Code.Line($"#define {BreakErrorMacro}(_exp) {{  int __ret = (_exp); if(__ret < 0) break; }}");
        Code.Line("");
    }

    /// <summary>
    /// Emits each symbol check as #ifndef Key, then its formatted source tab-indented, then #endif.
    /// Every source line except the last ends with a backslash, so a multi-line body stays one
    /// logical preprocessor line.
    /// </summary>
    private void WriteSymbolChecks(List<SymbolCheckFragment> symbols)
    {
        foreach (SymbolCheckFragment symbol in symbols)
        {
            Code.Line("#ifndef " + symbol.Key);
            string src = symbol.FormatSource();
            string[] lines = CCodeWriterBase.FormatLines(new[] { src }).Select(x => "\t" + x).ToList().ToArray();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i >= lines.Length - 1)
                {
                    Code.Line(lines[i]);
                }
                else
                {
                    Code.Line(lines[i] + "\\");
                }
            }

            Code.Line("#endif");
        }
    }

    #endregion
}
