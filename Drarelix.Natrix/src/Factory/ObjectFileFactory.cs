/*
 * Builds a program as three dynamic functions that share one Variables table and one id source:
 * init, compute as the input scope, and an output scope that starts as the same object as compute.
 * AdvanceScope splits the output into a separate dequeue function, which makes the program
 * asynchronous. Compile first closes the program: it declares _in and _out parameters for pipes
 * that the added code changed, and it renames the functions to enqueue and dequeue when they were
 * split. It then passes all three functions to Compiler.
 */
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager;
using System;
using System.Linq;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Factory
{
    public class ObjectFileFactory : IFactoryScope, IGlobalScope, IObjectFileFactory
    {
        /// <summary>
        /// Set by the first Compile, so ports and names are not declared again on later calls.
        /// </summary>
        private bool _closed;

        private readonly DynamicFunction _initScope;
        private readonly DynamicFunction _inputScope;
        /// <summary>
        /// The same object as _inputScope until AdvanceScope runs; code here compares the two by
        /// reference to tell a synchronous program.
        /// </summary>
        private DynamicFunction _outputScope;

        public const string SynchronousMainFunctionName = "compute";
        public const string AsynchronousEnqueueFunctionName = "enqueue";
        public const string AsynchronousDequeueFunctionName = "dequeue";
        public const string InitFunctionName = "init";

        public Guid ModelId { get; set; }

        public Variables Variables { get; }

        public IIdFactory IdFactory { get; }

        public ICodeResourceManager Resources { get; }

        public DynamicFunction InitScope => _initScope;
        public DynamicFunction InputScope => _inputScope;
        public DynamicFunction OutputScope => _outputScope;

        /// <summary>
        ///  A scope that can be declared in specific machine language and serialized to object file.
        /// </summary>
        public ObjectFileFactory(ICodeResourceManager resources, bool timestamps = true, Guid modelId = default)
        {
            Resources = resources;
            IdFactory = new IdFactory(0);
            Variables = new Variables();
            ModelId = modelId;

            _initScope = new DynamicFunction(InitFunctionName, Variables, resources, IdFactory);
            _initScope.Description = "Initializes buffers to initial state. This function also works as a reset function.";
            _initScope.Attributes |= FunctionAttributes.Public | FunctionAttributes.Init;

            _inputScope = new DynamicFunction(SynchronousMainFunctionName, Variables, resources, IdFactory);
            _inputScope.Attributes |= FunctionAttributes.Public;
            _inputScope.Description = "Compute a forward pass";

            _outputScope = _inputScope;

            // Registers a "time" pipe of shape [1] in the input scope.
            if (timestamps)
                this.CreateTimePipe();
        }

        public IArrayBuffer CreatePipe(Shape inputShape, ValueType inputType, string pipe = "data")
        {
            // if loaded buffer is not found create new buffer
            if (!Variables.TryGetValue(pipe, out var input, first: false) || input == null)
            {
                // A missing or null entry gets a new buffer, declared in the input scope and
                // stored as the pipe.
                var data = _inputScope.DeclareBuffer(shape: inputShape, type: inputType);
                Variables[pipe] = data;
                return data;
            }

            if (input is IArrayBuffer buffer)
            {
                // Only the shape is compared; a different value type is accepted.
                if (inputShape != buffer.Shape)
                    throw new DrarelixException($"Layer list requires input {inputShape} {inputType}. But current ({pipe}) pipe is {buffer.Shape} {buffer.Type}");

                return buffer;
            }

            // An existing entry that is not a buffer yields null.
            return null;
        }

        public ObjectFile Compile(Language language, Optimizations optimizations = Optimizations.Default, IQParamDict quantization = null, string[] extraFragments = null)
        {
            // Generate input and output ports for global variables
            if (!_closed)
            {
                // Ordered by name so that parameters come out in a stable order.
                foreach (var item in Variables.OrderBy(x => x.Item1))
                {
                    var input = item.Item2 as IArrayBuffer;
                    var output = item.Item3 as IArrayBuffer;

                    // A pipe whose output still has the input's source buffer was not changed and
                    // gets no ports. Example: when a layer chain writes "data" into a new buffer,
                    // the input function gets data_in and the output function gets data_out.
                    if (input.SourceBuffer != output.SourceBuffer)
                    {
                        _inputScope.DeclareInputParameter(item.Item1 + "_in", (IArrayBuffer)item.Item2);
                        _outputScope.DeclareOutputParameter(item.Item1 + "_out", (IArrayBuffer)item.Item3);
                    }
                }

                // Different objects mean AdvanceScope ran, so the pair is renamed to enqueue and
                // dequeue.
                if (_inputScope != _outputScope)
                {
                    _inputScope.Name = AsynchronousEnqueueFunctionName;
                    _inputScope.Description = "Enqueue features. Returns SUCCESS (0) on success, else RET_NOMEM (-2) when low on memory.";
                    _outputScope.Name = AsynchronousDequeueFunctionName;
                    _outputScope.Description =
                        "Dequeue features. RET_SUCCESS (0) on success, RET_NODATA (-1) if no data is available, RET_NOMEM (-2) on internal memory error";
                }

                _closed = true;
            }

            if (extraFragments != null)
            {
                // Each named fragment is looked up in Resources and becomes a dependency of init.
                foreach (var item in extraFragments)
                    this._initScope.Dependencies.Add(Resources.Fragments[item]);
            }

            // This is a hack
            if (!_inputScope.Body.Any() && _inputScope == _outputScope)
            {
                // With an empty synchronous compute, only the "data" pipe is exposed, and it is
                // copied from input to output, which gives a pass-through function.
                foreach (var item in Variables.OrderBy(x => x.Item1))
                {
                    if (item.Item1 == "data")
                    {
                        var input = (IArrayBuffer)item.Item2;
                        var output = (IArrayBuffer)item.Item3;

                        _inputScope.DeclareInputParameter(item.Item1 + "_in", input);

                        if (input == output)
                            output = new ArrayBuffer(IdFactory.NextId(), output.Shape, output.Type, MemorySegment.Buffer);

                        _outputScope.DeclareOutputParameter(item.Item1 + "_out", output);

                        Drarelix.Natrix.BaseUnits.Copy.CSharpBinding.Copy(_inputScope, input, output);
                    }
                }
            }

            var compiler = new Compiler();
            return compiler.Compile(ModelId, language, optimizations, quantization, _initScope, _inputScope, _outputScope);
        }

        /// <summary>
        /// Advance output scope to next function in a asynchronous scope
        /// </summary>
        public void AdvanceScope()
        {
            // The first call creates the dequeue function with compute's Variables; Compile sets
            // its name and description again.
            if (_outputScope == _inputScope)
            {
                _outputScope = new DynamicFunction(AsynchronousDequeueFunctionName, _inputScope.Variables, Resources, IdFactory);
                _outputScope.Attributes |= FunctionAttributes.Public;
            }
            else
            {
                // Fix previous dequeue so that if we got more features then we dequeue them until no more features.
                var statements = _outputScope.Body.ToList();
                _outputScope.Body.Clear();

                var loop = new LoopStatement(-1);
                foreach (var subitem in statements)
                {
                    if (subitem is FunctionCall fc)
                        fc.CallAttributes |= FunctionCallAttributes.BreakEmpty;
                    loop.AddBody(subitem);
                }
                OutputScope.Body.Add(loop);
            }
        }
    }
}
