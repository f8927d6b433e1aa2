/*
 * Extension methods that grow a factory's program: they create or fetch named pipes, call library
 * units by name and load layer lists from HDF5 files. CallUnit resolves a unit and dispatches on
 * its kind. Composite units run their stacked sub-units through CallUnit in turn. Queue units add
 * an init call, add an enqueue call, advance the scope and then add a dequeue call. Each method
 * returns the buffer produced last.
 */
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Factory
{
    public static class FactoryExtensions
    {
        public static IArrayBuffer CreateTimePipe(this IFactoryScope factory, string pipe = "time")
        {
            // Shape [1] and Float32; if a pipe with this name already exists with another shape,
            // CreatePipe throws.
            return factory.CreatePipe((Shape)"[1]", ValueType.Float32, pipe);
        }

        public static IArrayBuffer GetPipe(this IFactoryScope factory, string pipe = "data", bool input = false)
        {
            // The input lookup reads InputScope with first: true; otherwise OutputScope is read
            // with first: false.
            if (input)
            {
                factory.InputScope.Variables.TryGetValue(pipe, out IExpression quantized_input, first: true);
                return (IArrayBuffer)quantized_input;
            }
            else
            {
                factory.OutputScope.Variables.TryGetValue(pipe, out IExpression quantized_input, first: false);
                return (IArrayBuffer)quantized_input;
            }
        }

        public static IArrayBuffer CallUnit(this IFactoryScope factory, string unit, params (string, object)[] args)
        {
            // Adds no meta layer and runs no parser hook.
            return CallUnit(factory, unit, false, null, args);
        }

        public static IArrayBuffer CallUnit(this IFactoryScope factory, string unit, bool addMeta, Action<IExpressionParser> parser, params (string, object)[] args)
        {
            // ToDictionary throws on duplicate argument names.
            return CallUnit(factory, unit, addMeta, args.ToDictionary(x => x.Item1, x => x.Item2), parser);
        }

        public static IArrayBuffer CallUnit(this IFactoryScope factory, string unit, bool addMeta, IDictionary<string, object> args, Action<IExpressionParser> parser = null)
        {
            var model = factory.Resources.UnitLibrary.ResolveUnit<LibraryUnit>(unit);

            IArrayBuffer outBuffer = model switch
            {
                QueueUnit queue => CallQueueUnit(factory, queue, args, parser),
                FunctionUnit function => factory.OutputScope.CallFunction(function.Function, function.Parameters, function.Contracts, args, parser),
                CompositeUnit composite => CallCompositeUnit(factory, composite, args, parser),
                _ => throw new ArgumentException("Unknown unit type"),
            };

            // Meta records the resolved unit, its output buffer and its arguments as one layer.
            if (addMeta)
                factory.OutputScope.Meta.AddLayer(model, outBuffer, args);

            return outBuffer;
        }

        static IArrayBuffer CallCompositeUnit(this IFactoryScope scope, CompositeUnit unit, IDictionary<string, object> args, Action<IExpressionParser> postParse = null)
        {
            var parser = new ImunitExpressionParser(scope.IdFactory);
            parser.SetValues(args);

            // Resolve binds the parameters against the output scope's variables; this buffer is
            // returned unchanged when the unit has no stacked entries.
            IArrayBuffer outBuffer = parser.Resolve(unit.Parameters, scope.OutputScope.Variables);

            if (postParse != null)
                postParse(parser);

            parser.CheckContracts(unit.Contracts);

            foreach (var stack in unit.Stacked)
            {
                try
                {
                    var evaluatedArgs = new Dictionary<string, object>();

                    // Argument expressions are evaluated in the composite's parser, so they can
                    // refer to its parameters.
                    foreach (var arg in stack.ArgumentExpressions)
                        evaluatedArgs.Add(arg.Key, parser.Evaluate(arg.Value));

                    // Each sub-unit's output replaces outBuffer, so the composite returns the last
                    // one's result; every sub-unit gets a meta layer.
                    outBuffer = scope.CallUnit(stack.UnitName, true, evaluatedArgs);
                }
                catch (Exception e)
                {
                    // Wraps any failure with the sub-unit's display name, or with its raw name
                    // when the library lookup fails.
                    var unitName = scope.Resources.UnitLibrary.TryGetValue(stack.UnitName, out Unit u) ? u.DisplayName : stack.UnitName;
                    throw new AssertException($"Sub-component {unitName}: {e.Message}", e);
                }
            }

            return outBuffer;
        }

        static IArrayBuffer CallQueueUnit(this IFactoryScope scope, QueueUnit unit, IDictionary<string, object> args, Action<IExpressionParser> postParse = null)
        {
            var parser = new ImunitExpressionParser(scope.IdFactory);
            parser.SetValues(args);

            var outBuffer = parser.Resolve(unit.Parameters, scope.OutputScope.Variables);

            if (postParse != null)
                postParse(parser);

            parser.CheckContracts(unit.Contracts);

            // Init, enqueue and dequeue are bound to the same parser values, so they share
            // buffers.
            var init = new FunctionCall(unit.Init, parser);
            init.BindArguments(parser.Values);

            scope.InitScope.Body.Add(init);

            var enqueue = new FunctionCall(unit.Enqueue, parser);
            enqueue.BindArguments(parser.Values);

            scope.OutputScope.Body.Add(enqueue);

            // The enqueue call must be added before the split and the dequeue call after it. On a
            // fresh factory, enqueue lands in compute and dequeue in a new dequeue function. For a
            // second queue unit, enqueue joins that dequeue function, AdvanceScope wraps it in a
            // loop, and the new dequeue call follows the loop.
            scope.AdvanceScope();

            var dequeue = new FunctionCall(unit.Dequeue, parser);
            dequeue.BindArguments(parser.Values);

            scope.OutputScope.Body.Add(dequeue);

            return outBuffer;
        }

        public static IArrayBuffer AppendHdf5File(this IFactoryScope factory, string filePath, string pipe = "data", int maxLayerCount = int.MaxValue)
        {
            using var file = TensorFlowFile.OpenH5File(filePath);
            // Reuses an existing pipe of the same shape, or declares a new one.
            var data = factory.CreatePipe(file.InputShape, file.InputType, pipe);

            foreach (var item in file.MetaData)
                factory.OutputScope.Meta.Objects.Add(item.Key, item.Value);

            var scope = factory.OutputScope;

            var layers = file.ParseLayers(factory.Resources.UnitLibrary);

            for (int layer_index = 0; layer_index < layers.Length; layer_index++)
            {
                // maxLayerCount caps how many layers are added; with 0 layers, or none in the
                // file, the pipe buffer itself is returned.
                if (layer_index >= maxLayerCount)
                    break;

                var layer = layers[layer_index];
                data = scope.CallFunction(layer.Unit.Function, layer.Unit.Parameters, layer.Unit.Contracts, layer.Arguments);
                scope.Meta.AddLayer(layer.Unit, data, layer.Arguments);
            }

            return data;
        }
    }
}
