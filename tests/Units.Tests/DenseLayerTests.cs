/*
 * Checks how a Keras Dense unit expands when it is called into a statement list function. It
 * becomes three calls: a dot product, a bias add and an activation. The output of each call feeds
 * the next, and the last call writes the tensor the call returns. OperatorUnits resolves the Dense
 * unit through KerasLayers. It stands up the three operator units as native functions whose output
 * sockets carry shape and type expressions.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Brirotra;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Unit = Drarelix.Viper.Model.Unit;

namespace Units.Tests;

public class DenseLayerTests
{
    [Fact]
    public void Builds_dot_product_bias_add_and_activation_calls_into_the_scope()
    {
        var scope = new StatementListFunction("network");
        var input = new Tensor(new Shape(3), ImValueType.Float32, MemorySegment.Buffer);
        // The kernel is 3 inputs by 2 units; the weight tensor handed to DotT below has shape (2,
        // 3), the transpose.
        float[,] kernel = { { 1, 4 }, { 2, 5 }, { 3, 6 } }; // Keras layout [inputs, units]

        // CallFunctionUnit resolves the unit id through OperatorUnits and passes the named
        // arguments as parameter values.
        var output = scope.CallFunctionUnit(new OperatorUnits(), "Drarelix.Units.TensorFlow.Layers.Dense",
            ("input", input), ("units", 2), ("weight", kernel), ("bias", new float[] { 0.5f, -0.5f }), ("activation", "relu"));

        // Cast throws if the body holds anything but function calls, so this also checks that only
        // calls were added.
        var calls = scope.Body.Cast<FunctionCall>().ToArray();
        Assert.Equal(new[] { "Drarelix.Units.Math.DotT", "Drarelix.Units.Math.Add", "Drarelix.Units.TensorFlow.Layers.Activation" }, calls.Select(c => c.Function.Name));
        // The dot product takes the weights as "a" and the original input tensor itself as "b".
        var weights = Assert.IsAssignableFrom<ITensor>(calls[0].ParserContext.Values["a"]);
        Assert.Equal(new Shape(2, 3), weights.Shape);
        Assert.Same(input, calls[0].ParserContext.Values["b"]);
        // The dot product's output tensor is the same object the add reads as "a", chaining the
        // two calls.
        Assert.Same(calls[0].ParserContext.Values["output"], calls[1].ParserContext.Values["a"]);
        // The add's "b" is the bias, a tensor of shape (2) built from the two-element array.
        Assert.Equal(new Shape(2), Assert.IsAssignableFrom<ITensor>(calls[1].ParserContext.Values["b"]).Shape);
        Assert.Equal("relu", calls[2].ParserContext.Values["activation"]);
        // The activation writes directly into the tensor CallFunctionUnit returned, so no copy
        // follows it.
        Assert.Same(output, calls[2].ParserContext.Values["output"]);
        Assert.Equal(new Shape(2), output.Shape);
        Assert.Equal(ImValueType.Float32, output.Type);
    }

    /// <summary>
    /// 011's Dense unit file, and the operator units Dense calls as native units of the math and
    /// TensorFlow libraries: tensor sockets with the output's shape and type as expressions.
    /// </summary>
    private sealed class OperatorUnits : IUnitResolver
    {
        /// <summary>
        /// Maps each known unit id to a unit and throws KeyNotFoundException for any other id. The
        /// cast to T fails if the caller asks for an incompatible unit type.
        /// </summary>
        public T GetUnit<T>(UnitId id) where T : Unit => (T)(id.Id switch
        {
            KerasLayers.Dense => new KerasLayers(null).GetUnitFromKerasName<Unit>("Dense"),
            "Drarelix.Units.Math.DotT" => Native(id, Output("System.Shape(1, a.shape.slot(0))", "a.type"), Input("a"), Input("b")),
            "Drarelix.Units.Math.Add" => Native(id, Output("a.shape", "a.type"), Input("a"), Input("b")),
            "Drarelix.Units.TensorFlow.Layers.Activation" => Native(id, Output("input.shape", "input.type"), Input("input"),
                new FunctionUnitParameter.StringOption(Info("activation"), new ParameterValueContract.String("linear", null))),
            _ => throw new KeyNotFoundException(id.Id)
        });

        /// <summary>
        /// The sockets are passed as function parameters, while the input and output parameter
        /// collections stay empty. The body is a NativeFunction named after the unit id.
        /// </summary>
        private static Unit.Function Native(UnitId id, params FunctionUnitParameter[] parameters) =>
            new(id, UnitInfo.Empty, null, parameters.ToImmutableArray(),
                GalnoZo.Embryo.Entities.EntityCollection<ParameterId, InputParameter>.Empty,
                GalnoZo.Embryo.Entities.EntityCollection<ParameterId, OutputParameter>.Empty,
                null, null, null, new NativeFunction(id.Id), null, null);

        private static FunctionUnitParameter Input(string name) => new FunctionUnitParameter.InputSocket(Info(name), false, false);

        /// <summary>
        /// Every output socket is named "output", which is the key the test reads from each call's
        /// ParserContext.
        /// </summary>
        private static FunctionUnitParameter Output(string shape, string type) =>
            new FunctionUnitParameter.OutputSocket(Info("output"), shape, type, null, null, null, null, false, null, false);

        private static FunctionUnitParameterInfo Info(string name) => new(name, name, null, null, false, default, null);

        public string ProjectDirectory => null;
        /// <summary>
        /// TryGetUnit defers to GetUnit, so an unknown id throws instead of returning null.
        /// </summary>
        public T TryGetUnit<T>(UnitId id) where T : Unit => GetUnit<T>(id);
        public T GetUnitFromKerasName<T>(string kerasName) where T : Unit => throw new NotSupportedException();
        /// <summary>
        /// The assignment yields null, so the comparison is false: no unit file path is ever found.
        /// </summary>
        public bool TryGetUnitFilePath(UnitId id, [MaybeNullWhen(false)] out string path) => (path = null) != null;
        public bool TryGetDevice(BoardId boardId, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
        public bool TryGetDevice(string boardName, DeviceId deviceId, [MaybeNullWhen(false)] out Device device) => (device = null) != null;
    }
}
