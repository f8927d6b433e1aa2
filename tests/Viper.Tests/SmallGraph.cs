using Drarelix.Viper;
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Viper.Tests;

/// <summary>
/// A model of two calls to a native add unit: tmp = input + bias; output = tmp + tmp.
/// </summary>
internal static class SmallGraph
{
    private const string AddSource = """
        #pragma DRARELIX_INCLUDES_BEGIN
        #include <stdint.h>
        #pragma DRARELIX_INCLUDES_END
        #pragma DRARELIX_FRAGMENT_BEGIN add_f32
        static void add_f32(const float* a, const float* b, float* out, int n)
        {
            for (int i = 0; i < n; i++) out[i] = a[i] + b[i];
        }
        #pragma DRARELIX_FRAGMENT_END
        """;

    public static NativeFunction AddUnit()
    {
        var add = new NativeFunction("add");
        // Parameters are declared in the order a, b, out, n, the same order as the C function's
        // arguments.
        var a = add.DeclareParameter("a", ParameterAttributes.Input, "");
        var b = add.DeclareParameter("b", ParameterAttributes.Input, "");
        var output = add.DeclareParameter("out", ParameterAttributes.Output, "");
        var n = add.DeclareParameter("n", ParameterAttributes.Input, "");
        // Single requires the source to yield exactly one fragment.
        var code = FragmentParser.ParsePragmaFragments("/units/add.c", AddSource, "Math.Add").Single();
        add.Add(new FunctionImplementation(code, "add_f32", Language.C, a, b, output, n));
        return add;
    }

    public static FunctionCall Call(Function function, params (string Name, IExpression Value)[] args)
    {
        var call = new FunctionCall(function, null);
        foreach (var (name, value) in args)
        {
            call.BindArgument(name, value);
        }
        return call;
    }

    public static ObjectFile Compile()
    {
        var add = AddUnit();
        var model = new StatementListFunction("model") { Attributes = FunctionAttributes.Public };
        var input = new Tensor(new Brirotra.Shape(4), ImValueType.Float32, MemorySegment.Buffer, label: "input");
        var output = new Tensor(new Brirotra.Shape(4), ImValueType.Float32, MemorySegment.Buffer, label: "output");
        model.DeclareInputParameter("input", input, "");
        model.DeclareOutputParameter("output", output, "");
        // Read-only constant data 1, 2, 3, 4. The code generation tests find it as the only
        // read-only tensor and expect it in the C file.
        var bias = new float[] { 1, 2, 3, 4 }.ToReadonlyBuffer(label: "bias");
        var tmp = new Tensor(new Brirotra.Shape(4), ImValueType.Float32, MemorySegment.Buffer, label: "tmp");
        var n = new Int32Constant(4);
        // tmp is written by the first call and read as both operands of the second, so output = 2
        // * (input + bias).
        model.Body.Add(Call(add, ("a", input), ("b", bias), ("out", tmp), ("n", n)));
        model.Body.Add(Call(add, ("a", tmp), ("b", tmp), ("out", output), ("n", n)));

        return new Compiler().Compile(Guid.Empty, Language.C, new[] { model }, Array.Empty<CIncludeFragment>());
    }
}
