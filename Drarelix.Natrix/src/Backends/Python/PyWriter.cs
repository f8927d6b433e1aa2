/*
 * Writes a Python module from an ObjectFile. WritePyFile emits, in order: header comments,
 * imports, module-level numpy arrays for the memory map, code fragments, the non-public functions,
 * and a class whose methods wrap the input and output functions. Output goes through Append,
 * Indent and Line, and each indent level is four spaces. A stack of the functions being written
 * lets buffer expressions resolve to parameter names. Loop counters come from a small pool of
 * reserved names and go back to the pool when their loop ends, so nested loops never share a
 * counter.
 */
using System.Diagnostics;
using System.Reflection;
using ParameterAttributes = Drarelix.Natrix.Object.Functions.ParameterAttributes;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager.CodeResources;
using Drarelix.Natrix.Utils;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Backends.Python;

public class PyWriter : IDisposable
{
    /// <summary>
    /// Owned by this writer and closed in Dispose.
    /// </summary>
    private TextWriter _writer;
    public int IndentCount { get; set; }
    /// <summary>
    /// Four spaces per level, so IndentCount 2 gives eight spaces.
    /// </summary>
    public string IndentStr => new(' ', IndentCount * 4);
    /// <summary>
    /// Names reserved as loop counters by loops that are still open.
    /// </summary>
    private HashSet<string> _identifiers;
    /// <summary>
    /// Functions whose bodies are being written. WriteExpression peeks at the top entry to map
    /// stack buffers onto parameters.
    /// </summary>
    private readonly Stack<DynamicFunction> _functionStack;
    private readonly ObjectFile _obj;
    public PyOptions Options { get; }

    public PyWriter(TextWriter writer, ObjectFile obj, PyOptions? options = null)
    {
        _obj = obj;
        Options = options ?? new PyOptions();
        _writer = writer;
        _functionStack = new Stack<DynamicFunction>();
        _identifiers = new HashSet<string>();
    }
    /// <summary>
    /// Each triple-quote delimiter and each line is written on its own line at the current indent,
    /// so it can serve as a docstring. The text is written as given.
    /// </summary>
    public void AppendMultiStringConstant(params string[] lines)
    {        
        Line("\"\"\"");
        foreach (var line in lines)
        {
            Line(line);
        }
        Line("\"\"\"");
        
    }

    public void Append(string text)
    {
        _writer.Write(text);
    }

    /// <summary>
    /// The delta is added to IndentCount before writing, so the change persists for later lines.
    /// </summary>
    public void Indent(string text = "", int delta = 0)
    {
        IndentCount += delta;
        Append(IndentStr + text);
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

    public void WriteComment(string text = "")
    {
        Line("# " + text);
    }

    /// <summary>
    /// Tries "i", then "i1" up to "i15", and reserves and returns the first one not in use. If "i"
    /// is held by an outer loop, the result is "i1". Sixteen loops open at once use up every
    /// candidate and cause a throw.
    /// </summary>
    public string GetNewIdentifier()
    {
        var identifiers = _identifiers;
        for (int i = 0; i < 16; i++)
        {
            string? candidate  = "i" + (i == 0 ? "" : i.ToString());
            if (!identifiers.Contains(candidate))
            {
                _identifiers.Add(candidate);
                return candidate;
            }
        }
        throw new InvalidOperationException("Out of name candidates.");
    }

    /// <summary>
    /// Only a reserved name may be released; any other name throws.
    /// </summary>
    public void ReleaseIdentifier(string name)
    {
        if (!_identifiers.Remove(name))
        {
            throw new ArgumentException("Identifier not found.");
        }
    }

    public void Dispose()
    {
        _writer?.Dispose();
    }

    private void WriteExpression(IExpression expression)
    {
        FunctionParameter? parameter = null;
        switch (expression)
        {
            case IArrayBuffer buffer:
                // A stack buffer has no module-level name. It is written as the current function's
                // parameter whose assignment is this buffer, or failing that, the single parameter
                // sharing its source buffer. This needs a function on the stack.
                if (buffer.Segment == MemorySegment.Stack)
                {
                    var function = _functionStack.Peek();
                    parameter = function.Parameters.SingleOrDefault(x => x.Assignment == buffer) 
                                ?? function.Parameters.Single(x => x.Assignment.SourceBuffer == buffer.SourceBuffer);

                    Append(parameter.Name);
                }
                else
                {
                    // Other segments refer to the module-level array, named by the prefix plus the
                    // source buffer's name.
                    if (buffer.Name == null)
                        throw new DrarelixException("Array not mapped.");
                    Append(Options.InternalPrefix + buffer.SourceBuffer.Name);
                }

                    
                // Views and output parameters are reshaped to the buffer's own shape, with the
                // shape's text inserted as is.
                if (buffer is ArrayBufferView || parameter != null && parameter.Attributes.HasFlag(ParameterAttributes.Output))
                    Append($".reshape({buffer.Shape})");
                break;

            case StringConstant stringConstant:
                Append('"' + stringConstant.StringValue + '"');
                break;
            
            // Other compile constants are written as their StringValue text.
            case ICompileConstant numberConstant:
                Append(numberConstant.StringValue);
                break;
            // Iterator variables carry the same prefix that the loop writer gives them when
            // assigning.
            case IteratorParameter src:
                Append(Options.InternalPrefix + src.Name);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(expression));
        }
    }

    /// <summary>
    /// Entry point; it writes the whole module in one pass and leaves IndentCount where it started.
    /// </summary>
    public void WritePyFile(string projectName)
    {
        var resources = DependencyResolver.Resolve(_obj.Calls, _obj.Functions);

        // numpy is added as "np" unless an import already uses that alias, because the generated
        // arrays and annotations reference np.
        if (resources.OfType<PythonImportStatement>().All(x => x.AsName != "np"))
            resources.Add(new PythonImportStatement("numpy", "np", null));

        WriteHeader();
        WriteImports(resources);
        Line();
        WriteMemoryBuffer(_obj, true);
        

        foreach (var code in resources.OfType<CodeFragment>())
        {
            Append(code.Code);
            Line();
            Line();
        }
        Line();
        // Non-public functions become module-level functions ahead of the class, so the class
        // methods can call them by name.
        foreach (var function in _obj.Functions.Where(x => !x.Attributes.HasFlag(FunctionAttributes.Public)))
        {
            WriteFunction(function, false);
            Line();
        }
        Line("class " + projectName.ToPascalCase() + ":");
        IndentCount ++;
        Line("def __init__(self):");
        IndentCount ++;
        // The init function's statements are inlined at the start of __init__, two levels deep.
        if (_obj.InitFunction != null)
        {
            foreach (var o in _obj.InitFunction.Body)
            {
                WriteStatement(o);
            }
        }

        // A parameter shared by the input and output functions is listed once. A parameter named
        // "X" with a flat size of 12 yields "self.x_count = 12", followed by its shape tuple.
        foreach (var p in _obj.InputFunction.Parameters.Union(_obj.OutputFunction.Parameters).Distinct())
        {
            IArrayBuffer buffer = p.Assignment;

            string name = p.Name.ToLower();
            Line($"self.{name}_count = {buffer.Shape.Flat}");
            Line("self." + name + "_shape = " + buffer.Shape.GetShapeString("(", ")", ","));
        }
        
        // A single function that does both input and output is a 'function' API. Otherwise the API
        // is 'queue', or 'queue_notime' when the input function has no "time_in" parameter.
        if (_obj.InputFunction == _obj.OutputFunction)
            Line("self.api = 'function'");
        else if (_obj.InputFunction.HasParameter("time_in"))
            Line("self.api = 'queue'");
        else
            Line("self.api = 'queue_notime'");
        
        // Closes __init__ so that the methods which follow sit at class level.
        IndentCount --;
        LineFeed();
        WriteFunction(_obj.InputFunction, true);
        if (_obj.InputFunction != _obj.OutputFunction)
        {
            WriteFunction(_obj.OutputFunction, true);
        }
        // Returns to module level after the class.
        IndentCount --;
    }
    
    /// <summary>
    /// The function stays on the stack while its body is written, and the pop must return the same
    /// function. A CanFail function ends by returning the success value, which is reached only when
    /// no call inside it returned early.
    /// </summary>
    private void WriteFunction(DynamicFunction function, bool isMethod)
    {
        _functionStack.Push(function);
        WriteDeclarationSignature(function, isMethod);
        IndentCount++;
        WriteDocumentation(function);
        foreach (var o in function.Body)
        {
            WriteStatement(o);
        }

        if (_functionStack.Pop() != function)
        {
            throw new InvalidOperationException("Stack broken");
        }
        if (function.Attributes.HasFlag(FunctionAttributes.CanFail))
        {
            Line("return " + Options.SuccessReturnValue);
        }

        IndentCount--;
        LineFeed();
    }

    /// <summary>
    /// Every parameter is annotated as np.array, and methods get "self" in front.
    /// </summary>
    private void WriteDeclarationSignature(DynamicFunction function, bool isMethod)
    {
        List<string> parameters = new();
        foreach (var x in function.Parameters)
        {
            parameters.Add(x.Name + " : np.array");
        }

        if (isMethod)
        {
            parameters.Insert(0, "self");
        }
        Line($"def {function.Name}({string.Join(", ", parameters)}):");
    }

    /// <summary>
    /// A docstring is written only when a description exists. It lists each parameter with its C
    /// type, flat size and shape, or "Unknown" when the parameter has no assignment.
    /// </summary>
    private void WriteDocumentation(Function function)
    {
        if (string.IsNullOrWhiteSpace(function.Description))
            return;
        List<string> lines = new(function.Description.Split('\n'));
        lines.Add("");
        lines.Add("Parameters:");
        foreach (var x in function.Parameters)
        {
            if(x.Assignment is { } assignment)
                lines.Add($" {x.Name}({assignment.Type.GetCType()}[{assignment.Shape.Flat}]): DESCRIPTION. {assignment.Shape}");
            else
                lines.Add(" " + x.Name + " : Unknown");
        }
        
        AppendMultiStringConstant(lines.ToArray());

        Line("");
    }

    public void WriteHeader()
    {
        var ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        WriteComment(ver.ProductName + " " + ver.ProductVersion);
        WriteComment(ver.LegalCopyright ?? "");
        WriteComment();
        WriteComment($"Generated at {DateTime.Now.ToUniversalTime()} UTC. Any changes will be lost.");
        WriteComment();

        
        // Only metadata entries with string values are listed, with keys padded to 20 characters.
        MetaData md = _obj.GetMergedMetaData();
        if (md.Objects.Any())
        {
            foreach (var obj in md.Objects)
            {
                if (obj.Value is string s)
                    WriteComment(obj.Key.PadRight(20) + " " + s);
            }
            WriteComment();
        }
        
        // The layer table appears only if some function has layers. It shows each layer's unit,
        // output shape and type, and the function that owns it.
        var hasLayers =_obj.Functions.SelectMany(x => x.Meta.Layers.Select(y => (y, x))) is { } lay && lay.Any();
        if (hasLayers)
        {
            WriteComment(string.Format("{0,-30} {1,-15} {2,-10} Function", "Layer", "Shape", "Type"));
            foreach (var layer in _obj.Functions.SelectMany(x => x.Meta.Layers.Select(y => (y, x))))
            {
                WriteComment(string.Format("{0,-30} {1,-15} {2,-10} {3}", layer.y.Unit.DisplayName, layer.y.Output.Shape, layer.y.Output.Type.GetCType(), layer.x.Name));
            }
            WriteComment();
        }
        Line();
    }

    private void WriteImports(IEnumerable<ICodeResource> resources)
    {
        foreach (var stmt in resources.OfType<PythonImportStatement>())
        {
            Line(stmt.FormatPython());
        }
    }

    /// <summary>
    /// The QDyn types map to plain integers of the same width. None maps to null, and callers must
    /// handle that.
    /// </summary>
    private string? GetPythonType(ValueType type)
    {
        return type switch
        {
            ValueType.None => null,
            ValueType.Float32 => "np.float32",
            ValueType.Float64 => "np.float64",
            ValueType.Int8 => "np.int8",
            ValueType.Int16 => "np.int16",
            ValueType.Int32 => "np.int32",
            ValueType.Int64 => "np.int64",
            ValueType.QDyn8 => "np.int8",
            ValueType.QDyn16 => "np.int16",
            ValueType.QDyn32 => "np.int32",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
    /// <summary>
    /// Static arrays are always declared. Writable Buffer arrays are declared only when
    /// includeWritable is set, and every other segment is skipped here. Read-only arrays follow in
    /// a second pass because they carry initial values.
    /// </summary>
    private void WriteMemoryBuffer(ObjectFile linked, bool includeWritable)
    {
        foreach (var key in linked.MemoryMap.Keys)
        {
            Shape arrayShape = key.Shape;
            string? t = GetPythonType(key.Type);
            switch (key.Segment)
            {
                case MemorySegment.Buffer:
                    if (!includeWritable)
                        continue;
                    break;
                case MemorySegment.Static:
                    break;
                default:
                    continue;
            }
            
            Append(Options.InternalPrefix + key.Name);
            // Declared as uninitialised arrays with a trailing comment giving the long type name.
            Append($" = np.empty({arrayShape.GetShapeString("(", ")", ",")}, dtype={t})\t# {key.Type.GetLongName()} ");
            LineFeed();
        }
        
        LineFeed();
        
        foreach (IArrayBuffer buffer in linked.MemoryMap.Keys.Where(x => x.Segment == MemorySegment.ReadOnly))
        {
            WriteReadOnlyBuffer(buffer);
        }
        
        LineFeed();
    }

    private void WriteReadOnlyBuffer(IArrayBuffer buffer)
    {
        Shape arrayShape = buffer.Shape;
        // Constants are written out as float32 in E20 notation with invariant culture. The decimal
        // point never depends on the locale, and the array is given the dtype of the buffer's
        // type.
        Array values = buffer.InitValues.CastToFloat();
        Append(Options.InternalPrefix + buffer.Name);
        Append(" = np.array([");
        foreach (var v in values)
        {
            // Every value, including the last, is followed by ", ", which Python accepts inside a
            // list literal.
            Append(((float)v).ToString("E20", System.Globalization.CultureInfo.InvariantCulture) + ", ");
        }
        // A missing dtype is written as None so that the expression stays valid.
        Append($"], dtype={GetPythonType(buffer.Type) ?? "None"})");
        Append(".reshape(" + arrayShape.GetShapeString("(", ")", ",") + ")");
        LineFeed();
    }
    
    /// <summary>
    /// Only function calls and loops can appear in a body; anything else throws.
    /// </summary>
    private void WriteStatement(IStatement statement)
    {
        switch (statement)
        {
            case FunctionCall functionCall:
                WriteStatement(functionCall);
                break;

            case LoopStatement loopStatement:
                WriteStatement(loopStatement);
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(statement));
        }
    }

    /// <summary>
    /// A negative Count is written as an endless while loop, and any other Count as a for loop over
    /// range(Count). The counter is reserved for the whole body, so inner loops pick other names.
    /// </summary>
    private void WriteStatement(LoopStatement loop)
    {
        string prefix = Options.InternalPrefix;
        string? counter = GetNewIdentifier();
        if (loop.Count < 0)
        {
            // The endless form counts its passes in the counter too, so iterators can index
            // with it.
            Line($"{counter} = 0");
            Line("while True:");
        }
        else
            Line($"for {counter} in range({loop.Count}):");
        
        IndentCount++;
        
        // Each iterator is rebound at the top of every pass to its slice of the source array for
        // this pass.
        foreach (var it in loop.Iterators)
        {
            Indent();
            Append(prefix + it.Name + " = ");
            WriteExpression(it.Source);

            string idx = counter;
            if (it.Reversed)
            {
                // A reversed iterator counts down from the end. With Count 10 the index is (9 -
                // i).
                idx = $"({loop.Count - 1} - {counter})";
            }
            // Element access drops a dimension. A step of 1 keeps it as a one-long slice, and a
            // step of 3 with counter i takes [i * 3:(i + 1) * 3].
            if (it.Element)
            {
                Append("[" + idx + "]");
            }
            else if (it.Step == 1)
            {
                Append($"[{idx}:{idx} + 1]");
            }
            else
            {
                Append($"[{idx} * {it.Step}:({idx} + 1) * {it.Step}]");
            }
            LineFeed();
        }

        foreach (IStatement statement in loop.Body)
        {
            WriteStatement(statement);
        }
        if (loop.Count < 0)
            Line($"{counter} += 1");
        
        // Released after the body, so a sibling loop that follows can reuse the same name.
        ReleaseIdentifier(counter);
        IndentCount--;
        LineFeed();
    }

    /// <summary>
    /// The indent is written once at the start, since every form of call below is a single line
    /// followed by status checks.
    /// </summary>
    private void WriteStatement(FunctionCall call)
    {
        Indent();
        
        // Special case for external handle
        if (call.Function is ExternalFunction extFunction && call.Function.Attributes.HasFlag(FunctionAttributes.Init))
        {
            // Init on an external function creates an instance of the implementation class and
            // stores it on self under the handle's name. Later calls use that instance as their
            // receiver. The handle itself is not passed to the constructor.
            var handleParameter = extFunction.Parameters.Single(x => x.Attributes == ParameterAttributes.Handle);
            var handle = call.GetArgument(handleParameter.Name).Value as IArrayBuffer;
            
            if (!_obj.Calls.TryGetValue(call, out FunctionImplementation? impl))
            {
                throw new Exception("No class implementation found.");
            }
            
            Append($"self.{Options.InternalPrefix}{handle.Name} = {impl.ClassName}(");
            WriteCallArguments(call);
            Append(")");
            LineFeed();
            return;
        }
        
        
        
        // Normal functions
        var first = call.Function.Parameters.SingleOrDefault(x => x.Attributes == ParameterAttributes.Handle);
        // For an ordinary call, the handle argument, if any, names the object on self whose method
        // is called.
        IArrayBuffer firstExp = first is null ? null : call.GetArgument(first.Name).Value as IArrayBuffer;

        bool returnsStatus = call.Function.Attributes.HasFlag(FunctionAttributes.CanFail);
        
        //write return value
        if (returnsStatus)
        {
            Append("return_status = ");
        }

        
        // An external function with an implementation is called by the implementation's function
        // name, as a method of the handle object when there is one. Every other call uses the
        // function's own name.
        if (call.Function is ExternalFunction && _obj.Calls.TryGetValue(call, out FunctionImplementation? impl2))
        {
            if (firstExp is not null)
            {
                Append("self." + Options.InternalPrefix + firstExp.Name + ".");
            }
            Append(impl2.FunctionName + "(");
            
        }
        else
        {
            Append(call.Function.Name + "(");
        }

        WriteCallArguments(call);
        Append(")");
        LineFeed();
        
        
        // Return if the function can fail
        if (returnsStatus)
        {
            // With BreakEmpty, a no-data status leaves the enclosing loop instead of failing. Any
            // other status apart from success is returned at once, which passes failures up
            // through every generated function.
            if (call.CallAttributes.HasFlag(FunctionCallAttributes.BreakEmpty))
            {
                Line("if return_status == " + Options.NoDataReturnValue + ":");
                IndentCount ++;
                Line("break");
                IndentCount --;
                
            }
            Line("if return_status != " + Options.SuccessReturnValue + ":");
            IndentCount ++;
            Line("return return_status");
            IndentCount --;
            Line("");
        }
    }

    private void WriteCallArguments(FunctionCall call)
    {
        // External calls follow the implementation's parameter order, skip the handle, and pass
        // arguments by keyword when an alias is given.
        if (call.Function is ExternalFunction external && _obj.Calls.TryGetValue(call, out FunctionImplementation impl)) //External function
        {
            int count = impl.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                ImplementationParameter par = impl.Parameters[i];
                
                if (par.Parameter.Attributes == ParameterAttributes.Handle)
                    continue;

                if (!string.IsNullOrWhiteSpace(par.Alias))
                {
                    Append(par.Alias + "=");
                }

                var argument = call.GetArgument(par.Parameter.Name);
                WriteExpression(argument.Value);
                if (i != count - 1)
                    Append(", ");
            }
            return;
        }
        
        // Ordinary calls pass every argument by its own name in call order, skipping the handle.
        // An argument with no matching parameter throws.
        for (int i = call.Arguments.Count, index = 0; index < i; index++)
        {
            CallArgument callArguments = call.Arguments[index];
            if (!call.Function.TryGetParameter(callArguments.Name, out FunctionParameter? parameter))
            {
                throw new InvalidOperationException();
            }
            if (parameter.Attributes == ParameterAttributes.Handle)
            {
                continue;
            }
            Append(callArguments.Name + " = ");
            WriteExpression(callArguments.Value);
            if (index != i - 1)
            {
                Append(", ");
            }
        }
    }
}
