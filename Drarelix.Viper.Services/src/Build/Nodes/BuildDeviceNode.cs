/*
 * Turns one device node into linked code. It waits until every incoming connection has a value,
 * finds the device on its board, and builds option values from overrides and connected inputs. It
 * then validates those options and configures the device through the board service while holding a
 * shared lock. Each stream of the configured device becomes a connector: sink streams feed
 * connected tensors into injected write calls in the base scope, and source streams produce output
 * tensors read in their own forked loop scope. With IPC configured, each such stream also gets an
 * endpoint and status tensor. Finally it records an interop entry and assigns a scope to every
 * outgoing connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;

namespace Drarelix.Viper.Services.Build.Nodes
{
    /// <summary>
    /// Stateless apart from the shared lock, so every device node in the process goes through the
    /// same configure gate.
    /// </summary>
    internal static class BuildDeviceNode
    {
        // To avoid racing conditions we use a lock to ensure only one device is configured at a time globally
        static object _globalDeviceLock = new();

        /// <summary>
        /// Returns false, having changed nothing, when some input is still unresolved, and true
        /// once connectors, values, scopes and the interop entry are added; every other failure is
        /// thrown as an exception.
        /// </summary>
        public static bool Build(LinkedUnit context, Node.Device node)
        {
            if (!AllInputConnectorsAreResolved(context, node)) // Make sure inputs are available before continuing
            {
                return false;
            }
            // Make sure the board server has loaded the new comms protocol
            if (context.Linker.BoardService?.LegacyDeviceNodeServiceEnabled ?? false)
            {
                // A null board service gets past this check because of the "?? false", and is
                // rejected later when the service is fetched for configuration.
                throw new Exception("This node requires protocol version 2 to be enabled. You can enable this in Tools->Options->General.");
            }

            // Find the active device
            if (!context.Linker.UnitResolver.TryGetDevice(node.BoardId, node.DeviceId, out var device))
            {
                // Falls back to looking the device up by board name when the board id lookup
                // fails; with no board name the fallback is skipped and the build throws.
                if (node.BoardName == null || !context.Linker.UnitResolver.TryGetDevice(node.BoardName, node.DeviceId, out device))
                {
                    throw new Exception("Device not found");
                }
            }

            if(device.Type == Model.HardwareDevices.Boards.DeviceType.DataLogger)
            {
                // This flag is only ever set here, never cleared, so one data logger device marks
                // the whole linker.
                context.Linker.HasRecordingNodes = true;
            }

            // Options are gathered and validated before the board is touched, so an unknown or
            // out-of-range parameter throws before any configure request is sent.
            var deviceOptions = GetDeviceOptions(context, node, device);

            // Configure device
            var service = context.Linker.BoardService;
            if (service == null) throw new Exception("No board service instantiated");
            DeviceState? configuredDevice = null;
            lock (_globalDeviceLock)
            {
                // The async configure call is awaited synchronously with .Result inside the lock,
                // so the lock is held for up to the five second timeout passed in.
                configuredDevice = service.TryConfigureAsync(node.BoardId, node.BoardName, node.DeviceId, deviceOptions, TimeSpan.FromSeconds(5)).Result;
            }

            if (configuredDevice == null)
            {
                throw new Exception("Failed to fetch board config");
            }

            // The first linked scope is the base scope; a node with no linked scopes falls back to
            // the linker's root scope.
            var linkedScopes = context.GetLinkedScopes(node).ToList();
            if (linkedScopes.Count == 0) linkedScopes.Add(context.Linker.Scope);
            var baseScope = linkedScopes.First();

            // Endpoint ids are this snapshot plus the stream index, not the running count, so with
            // EndpointCount at 4 the stream at index 2 gets id 6 even if stream 1 made no
            // endpoint.
            var endpointIdx = context.Linker.EndpointCount;

            // Maps each stream's parameter id to the scope its value lives in; the loop at the end
            // reads it to set the scope of every outgoing connection.
            Dictionary<ParameterId, LinkedScope> connectorScope = new();
            var ipcPorts = new List<IpcEndpointConfig>();

            // Once any source stream is not Float32 this stays true for the rest of the loop, so
            // later streams are also asked to force float; for a stream already Float32 that
            // changes nothing.
            bool sourceContainsFloats = false;

            var floatOptionSet = ForceFloatOptionSet(context, node);

            for (int i = 0; i < configuredDevice.Streams.Count; i++)
            {
                var stream = configuredDevice.Streams[i];
                // A stream without a name gets an empty parameter name.
                var streamId = new ParameterId(stream.Name ?? "");

                switch (stream.Direction)
                {
                    case StreamDirection.Sink:
                        {
                            // Create connector bound to the scope
                            var streamInput = InputParameter.Tensor(streamId.Name, stream.Name, "");
                            // The input connector is added for every sink stream, whether or not
                            // anything is connected to it.
                            context.AddDeviceInputConnector(node, streamInput);
                            // Get connection from stream input connector
                            foreach (var connection in context.GetConnectionsByTarget(node))
                            {
                                var targetParameterId = connection.TargetParameterId;
                                // Connections are matched to the stream by target parameter name,
                                // so each incoming connection whose name matches the stream's name
                                // is handled here.
                                if (targetParameterId.Name == stream.Name)
                                {
                                    if (context.Values.TryGetValue(connection, out var value))
                                    {
                                        // All inputs are resolved by this point, but the value may
                                        // not be a Tensor; then output is null and the stream gets
                                        // a scope but no IPC endpoint or write call.
                                        var output = value as Tensor;
                                        // A sink stream gets a scope entry only when a connection
                                        // with a value matches it.
                                        connectorScope[streamId] = baseScope;
                                        // IPC output
                                        if (context.Linker.Options.IpcConfig != null && output != null)
                                        {
                                            // The same status tensor is handed to the endpoint and
                                            // to the write call, linking the two.
                                            var statusTensor = new Tensor(new Brirotra.Shape(8), ImValueType.Int8, MemorySegment.Buffer);
                                            var ipcPort = new IpcEndpointConfig(context.Linker.Options.IpcConfig, "stream" + i, false, i + endpointIdx, context.Linker.NewIpcGuid());
                                            BuildIpcEndpoint.InjectCode(context.Linker, ipcPort, statusTensor);
                                            ipcPorts.Add(ipcPort);
                                            context.Linker.EndpointCount++;

                                            // The write call goes into the base scope, where the
                                            // connected tensor value is produced.
                                            InjectDeviceWritePipe(baseScope, context.Linker, statusTensor, stream.DataType, output);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case StreamDirection.Source:

                        // Any type other than Float32 marks the node as having outputs that can be
                        // converted, which later adds the float_convert connector.
                        if (stream.DataType != ImValueType.Float32)
                        {
                            sourceContainsFloats = true;
                        }

                        // Create connector output variable
                        var tensor = CreateOutputTensor(stream, sourceContainsFloats && floatOptionSet);
                        SetNodeOutputConnectorValue(context, node, streamId, tensor, stream.Name!);
                        // Create own scope
                        var streamScope = baseScope.ForkLoop(255, null);
                        connectorScope[streamId] = streamScope;
                        // IPC input
                        if (context.Linker.Options.IpcConfig != null)
                        {
                            var statusTensor = new Tensor(new Brirotra.Shape(8), ImValueType.Int8, MemorySegment.Buffer);
                            var ipcPort = new IpcEndpointConfig(context.Linker.Options.IpcConfig, "stream" + i, false, i + endpointIdx, context.Linker.NewIpcGuid());
                            BuildIpcEndpoint.InjectCode(context.Linker, ipcPort, statusTensor);
                            ipcPorts.Add(ipcPort);
                            context.Linker.EndpointCount++;
                            // Inject read syscall
                            InjectDeviceReadPipe(streamScope, context.Linker, statusTensor, stream.DataType, tensor);
                        }

                        break;
                }
            }

            var floatConvertParamId = new ParameterId("float_convert");

            // The float_convert connector, defaulting to true, is only offered when at least one
            // source stream is not Float32.
            if (sourceContainsFloats)
            {
                var floatConvert = InputParameter.Boolean(floatConvertParamId.Name, "Convert", "Convert outputs to float32", true);
                context.AddDeviceInputConnector(node, floatConvert);
            }

            // The interop entry carries the configuring service and the exact option list sent to
            // it, together with the IPC endpoints created above.
            var deviceOptionsDict = new Dictionary<string, object>
            {
                ["service"] = service,
                ["options"] = deviceOptions,
            };

            context.Linker.Interops.Add(new UnitInterop(node, null, deviceOptionsDict.ToImmutableDictionary(), ipcPorts.ToImmutableArray()));

            // Set the scope of output targets
            foreach (var connection in context.GetConnectionsBySource(node))
            {
                // Throws if an outgoing connection names a parameter that no stream placed in
                // connectorScope.
                var scope = connectorScope[connection.SourceConnectorId.ParameterId];
                context.Scopes.Add(connection, scope);
            }

            return true;
        }

        /// <summary>
        /// True when the node has no incoming connections at all.
        /// </summary>
        static bool AllInputConnectorsAreResolved(LinkedUnit context, Node.Device node)
        {
            return context.GetConnectionsByTarget(node)
                            .All(context.Values.ContainsKey);
        }

        /// <summary>
        /// Builds the stack tensor for a source stream, keeping the stream's shape and frequency
        /// and switching the element type to Float32 when asked.
        /// </summary>
        private static Tensor CreateOutputTensor(DeviceStream stream, bool forceFloat)
        {
            var dataType = stream.DataType;
            if (forceFloat)
            {
                dataType = ImValueType.Float32;
            }
            var tensor = new Tensor(stream.Shape, dataType, MemorySegment.Stack)
            {
                Frequency = stream.Frequency
            };

            // The switch uses the possibly forced type, so a forced Float32 tensor copies neither
            // shift nor offset and scale; signed integers take the shift, unsigned ones take
            // offset and scale, and other types neither.
            switch (dataType)
            {
                case ImValueType.Int8:
                case ImValueType.Int16:
                case ImValueType.Int32:
                    tensor.Shifted = stream.Shift;
                    break;
                case ImValueType.UInt8:
                case ImValueType.UInt16:
                case ImValueType.UInt32:
                    tensor.Offset = stream.Offset;
                    tensor.Scale = stream.Scale;
                    break;
            }

            return tensor;
        }

        /// <summary>
        /// Binds the tensor as the value of each outgoing connection from this parameter and
        /// registers an output connector for it.
        /// </summary>
        private static void SetNodeOutputConnectorValue(LinkedUnit context, Node.Device node, ParameterId key, Tensor value, string displayName)
        {
            foreach (var connection in context.GetConnectionsBySource(node))
            {
                if (connection.SourceConnectorId.ParameterId == key)
                {
                    context.Values.Add(connection, value);
                }
            }
            var connector = new OutputParameter(key, displayName, "", ParameterValueType.Tensor);
            context.AddDeviceOutputConnector(node, connector);
        }

        /// <summary>
        /// Starts at true and can only be switched off: an override of false or a connected value
        /// of false both disable it, so override false with connection true still gives false.
        /// </summary>
        private static bool ForceFloatOptionSet(LinkedUnit context, Node.Device node)
        {
            bool floatOptionSet = true;
            var floatConvertParamId = new ParameterId("float_convert");

            if (node.ParameterValueOverrides.TryGet(floatConvertParamId, out var fltOvrValue) && fltOvrValue is bool and false)
            {
                floatOptionSet = false;
            }

            var floatOption = context.GetConnectionsByTarget(node).FirstOrDefault(x => x.TargetConnectorId.ParameterId == floatConvertParamId);
            if (floatOption != null)
            {
                // Indexing directly relies on Build having confirmed every incoming connection has
                // a value.
                if(context.Values[floatOption] is bool and false)
                {
                    floatOptionSet = false;
                }
            }

            return floatOptionSet;
        }

        /// <summary>
        /// Connected values replace overrides of the same name; the merged values are validated and
        /// then turned into typed options for each device input.
        /// </summary>
        static List<OptionValue> GetDeviceOptions(LinkedUnit context, Node.Device node, Device device)
        {
            // Build lookup
            var values = node.ParameterValueOverrides.Entities.ToDictionary(x => x.Key.Name, x => x.Value);

            foreach (var connection in context.GetConnectionsByTarget(node))
            {
                values[connection.TargetConnectorId.ParameterId.Name] = context.Values[connection];
            }

            List<OptionValue> options = new();

            // Validation runs on the merged values before conversion, so a name that is not a
            // device input throws here.
            ValidateParameterValues(values, device.Inputs);

            foreach (var input in device.Inputs.Entities.Values)
            {
                // The numeric option id comes from the last underscore-separated part of the input
                // name, e.g. "gain_12" gives 12 and "a__7" gives 7; an input whose name has no
                // trailing number is left out entirely.
                if (int.TryParse(input.Id.Name.Split("_", StringSplitOptions.RemoveEmptyEntries).LastOrDefault(), out var parameterId))
                {
                    if (!values.TryGetValue(input.Id.Name, out var value))
                    {
                        // Inputs with no override or connection send their contract's default
                        // value.
                        value = input.ValueContract.GetDefaultValue();
                    }

                    // A value whose runtime type does not fit its contract yields null and is
                    // dropped silently; an integer input with an options list becomes a one-of
                    // option.
                    OptionValue? optionValue = input.ValueContract switch
                    {
                        ParameterValueContract.Boolean when value is bool boolValue => new OptionValueBool(parameterId, boolValue),
                        ParameterValueContract.Integer intParam => (intParam.Options != null) switch
                        {
                            true when value is int i => new OptionValueOneOf(parameterId, i),
                            false when value is int i => new OptionValueInt(parameterId, i),
                            _ => null
                        },
                        ParameterValueContract.Real when value is float floatValue => new OptionValueFloat(parameterId, floatValue),
                        ParameterValueContract.Real when value is double doubleValue => new OptionValueFloat(parameterId, (float)doubleValue),
                        ParameterValueContract.FileReference when value is string path => ReadBlob(context, node, parameterId, path),
                        ParameterValueContract.String strParam => strParam.IsPassword switch
                        {
                            true when value is string password => new OptionValuePassword(parameterId, password),
                            false when value is string str => new OptionValueString(parameterId, str),
                            _ => null,
                        },
                        _ => null
                    };
                    if (optionValue != null)
                    {
                        options.Add(optionValue);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Throws on unknown parameter names and on values outside an input's allowed options or
        /// range; values of an unexpected runtime type are skipped with continue, which moves on to
        /// the next value.
        /// </summary>
        private static void ValidateParameterValues(Dictionary<string, object> values, EntityCollection<ParameterId, InputParameter> deviceInputs)
        {
            foreach (var (paramName, value) in values)
            {
                if (paramName == "float_convert")
                {
                    continue;
                }

                // Get name from param
                if (!deviceInputs.TryGet(new ParameterId(paramName), out var node))
                {
                    throw new Exception("Unknown parameter " + paramName);
                }

                switch (node.ValueContract)
                {
                    case ParameterValueContract.Integer param:
                        if (value is not int intValue)
                        {
                            continue;
                        }
                        // The default value is always accepted even if it is not in the options
                        // list; e.g. with options {1, 2} and default 0, 0 passes and 3 throws.
                        if (intValue != param.DefaultValue && param.Options != null && param.Options.Options.All(vo => vo.Value != intValue))
                        {
                            throw new ArgumentException($"Invalid value {intValue} for parameter {node.DisplayName}");
                        }
                        // The range check also applies to values already accepted by the options
                        // check.
                        if (intValue < param.MinValue || intValue > param.MaxValue)
                        {
                            throw new ArgumentException($"Value needs to be >= {param.MinValue} and <= {param.MaxValue} for parameter {node.DisplayName}");
                        }
                        break;
                    case ParameterValueContract.Boolean param:
                        if (value is not bool boolValue)
                        {
                            continue;
                        }
                        if (boolValue != param.DefaultValue && param.Options != null && param.Options.Options.All(vo => vo.Value != boolValue))
                        {
                            throw new ArgumentException($"Invalid value {boolValue} for parameter {node.DisplayName}");
                        }
                        break;
                    case ParameterValueContract.Real param:
                        // Only double is checked here, while GetDeviceOptions emits real options
                        // for both float and double values.
                        if (value is not double realValue)
                        {
                            continue;
                        }
                        if (realValue != param.DefaultValue && param.Options != null && param.Options.Options.All(vo => vo.Value != realValue))
                        {
                            throw new ArgumentException($"Invalid value {realValue} for parameter {node.DisplayName}");
                        }
                        if (realValue < param.MinValue || realValue > param.MaxValue)
                        {
                            throw new ArgumentException($"Value needs to be >= {param.MinValue} and <= {param.MaxValue} for parameter {node.DisplayName}");
                        }
                        break;
                    // A null or non-string value passes without any check.
                    case ParameterValueContract.String param:
                        var strValue = value as string;

                        if (strValue != null && strValue != param.DefaultValue && param.Options != null && param.Options.Options.All(vo => vo.Value != strValue))
                        {
                            throw new ArgumentException($"Invalid value {strValue} for parameter {node.DisplayName}");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Loads a file option relative to the directory of the file of the unit that owns the
        /// node; a rooted path is used as given by Path.Combine, and a missing file makes
        /// File.ReadAllBytes throw.
        /// </summary>
        static OptionValueBlob ReadBlob(LinkedUnit context, Node.Device node, int id, string path)
        {
            if (context.Linker.UnitResolver.TryGetUnitFilePath(node.Info.OwnerUnitId, out var unitPath))
            {
                var blobPath = Path.Combine(Path.GetDirectoryName(unitPath) ?? "", path);
                return new OptionValueBlob(id, File.ReadAllBytes(blobPath));
            }
            // When the owning unit has no file path, an empty blob is sent instead.
            return new OptionValueBlob(id, new byte[0]);
        }

        private static void InjectDeviceReadPipe(LinkedScope scope, LinkedGraph graph, Tensor pipe, ImValueType pipeDataType, Tensor output)
        {
            var parser = new ImunitExpressionParser();

            // The handle and the two-element timestamp tensor are created per call; the timestamps
            // are also set on the scope.
            var handle = new Tensor(new Brirotra.Shape(16), ImValueType.Int8, MemorySegment.Buffer);

            var timestamps = new Tensor(new Brirotra.Shape(2), ImValueType.Float32, MemorySegment.Stack);
            scope.Timestamps = timestamps;

            FunctionCall call;
            // Force float loggers to read as floats if float mode is set
            if (pipeDataType != output.Type)
            {
                call = CallHelper.CreateCall(parser, "device_read_convert_gen_time", "Drarelix.Units.Base.Device", "device.h:device_read_convert_gen_time",
                    ("handle", ParameterAttributes.Input, handle),
                    ("data_pipe", ParameterAttributes.Input, pipe),
                    ("data", ParameterAttributes.Output, output),
                    ("data_count", ParameterAttributes.Input, new Int32Constant(output.Shape.Flat)),
                    ("time", ParameterAttributes.Output, timestamps),
                    ("time_count", ParameterAttributes.Input, new Int32Constant(timestamps.Shape.Flat)),
                    ("period", ParameterAttributes.Input, new DoubleConstant(1.0 / output.Frequency)),
                    ("ft", ParameterAttributes.Input, new Int32Constant((int)pipeDataType)),
                    ("tt", ParameterAttributes.Input, new Int32Constant((int)output.Type)),
                    ("rescale", ParameterAttributes.Input, new BoolConstant(true))
                    );
            }
            else
            {
                call = CallHelper.CreateCall(parser, "device_read_gen_time", "Drarelix.Units.Base.Device", "device.h:device_read_gen_time",
                    ("handle", ParameterAttributes.Input, handle),
                    ("data_pipe", ParameterAttributes.Input, pipe),
                    ("data", ParameterAttributes.Output, output),
                    ("data_size", ParameterAttributes.Input, new Int32Constant(output.ByteSize)),
                    ("time", ParameterAttributes.Output, timestamps),
                    ("time_count", ParameterAttributes.Input, new Int32Constant(timestamps.Shape.Flat)),
                    ("period", ParameterAttributes.Input, new DoubleConstant(1.0 / output.Frequency))
                    );
            }

            // Both flags are set on each read call, whichever variant was chosen.
            call.Function.Attributes |= FunctionAttributes.ImplementationOptional;
            call.ReturnBehaviour = CallReturnBehaviour.BreakError;

            scope.Function.Body.Add(call);

            // The availability check uses the same pipe and output byte size as the read and is
            // added to the graph as a conditional, not to the scope body.
            var breakCall = CallHelper.CreateCall(parser, "device_can_read", "Drarelix.Units.Base.Device", "device.h:device_can_read",
                    ("data_pipe", ParameterAttributes.Input, pipe),
                    ("data_size", ParameterAttributes.Input, new Int32Constant(output.ByteSize))
                    );
            graph.AddConditional(breakCall);
        }

        /// <summary>
        /// Adds a single copy call that sends the connected tensor's elements into the stream's
        /// status pipe within the given scope.
        /// </summary>
        private static void InjectDeviceWritePipe(LinkedScope scope, LinkedGraph graph, Tensor pipe, ImValueType pipeDataType, Tensor input)
        {
            var parser = new ImunitExpressionParser();

            var call = CallHelper.CreateCall(parser, "device_write_copy", "Drarelix.Units.Base.Device", "device.h:device_write_copy",
                ("data_pipe", ParameterAttributes.Input, pipe),
                ("data", ParameterAttributes.Output, input),
                ("data_count", ParameterAttributes.Input, new Int32Constant(input.Shape.Flat))
                );

            // Uses the same optional-implementation and break-on-error settings as the read call.
            call.Function.Attributes |= FunctionAttributes.ImplementationOptional;
            call.ReturnBehaviour = CallReturnBehaviour.BreakError;
            scope.Function.Body.Add(call);
        }
    }
}
