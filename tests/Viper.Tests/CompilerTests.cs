/*
 * Tests three compiler stages on small models built from SmallGraph's add unit. They cover buffer
 * reuse by the memory mapper, inlining of a single-pass loop by the optimizer, and implementation
 * choice by constraint in the selector. Each test builds a StatementListFunction body of
 * FunctionCall statements by hand and inspects the result.
 */
using Drarelix.Viper;
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Functions.ImplementationConstraints;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;
using Brirotra;

namespace Viper.Tests;

public class CompilerTests
{
    /// <summary>
    /// Every buffer holds four float32 values, 16 bytes, and the size check below relies on this.
    /// </summary>
    private static Tensor Buffer(string name) => new(new Shape(4), ImValueType.Float32, MemorySegment.Buffer, label: name);

    [Fact]
    public void MemoryMapperReusesBuffersWhoseLifetimesDoNotOverlap()
    {
        var add = SmallGraph.AddUnit();
        var model = new StatementListFunction("model") { Attributes = FunctionAttributes.Public };
        var input = Buffer("input");
        model.DeclareInputParameter("input", input, "");
        var (t1, t2, t3) = (Buffer("t1"), Buffer("t2"), Buffer("t3"));
        var n = new Int32Constant(4);
        // A chain of input to t1 to t2 to t3, where each call reads only the previous result.
        model.Body.Add(SmallGraph.Call(add, ("a", input), ("b", input), ("out", t1), ("n", n)));
        model.Body.Add(SmallGraph.Call(add, ("a", t1), ("b", t1), ("out", t2), ("n", n)));
        model.Body.Add(SmallGraph.Call(add, ("a", t2), ("b", t2), ("out", t3), ("n", n)));

        var obj = new Compiler().Compile(Guid.Empty, Language.C, new[] { model }, Array.Empty<CIncludeFragment>());

        // t1 is free once the second call is done, so t3 takes its place; t2 lives across both.
        Assert.Equal(obj.MemoryMap[t1], obj.MemoryMap[t3]);
        Assert.NotEqual(obj.MemoryMap[t1], obj.MemoryMap[t2]);
        // 32 bytes is two 16-byte buffers, fewer than the four that t1, t2, t3 and the input would
        // take with no reuse.
        Assert.Equal(32, obj.MemorySegments[MemorySegment.Buffer].Size);
    }

    [Fact]
    public void OptimizerInlinesALoopThatRunsOnceWhereItStood()
    {
        var add = SmallGraph.AddUnit();
        var model = new StatementListFunction("model") { Attributes = FunctionAttributes.Public };
        var input = Buffer("input");
        model.DeclareInputParameter("input", input, "");
        var (t1, t2) = (Buffer("t1"), Buffer("t2"));
        var n = new Int32Constant(4);
        // LoopStatement(1) runs its body once, the case the optimizer may flatten into the
        // enclosing body.
        var loop = new LoopStatement(1);
        loop.Body.Add(SmallGraph.Call(add, ("a", input), ("b", input), ("out", t1), ("n", n)));
        var reader = SmallGraph.Call(add, ("a", t1), ("b", t1), ("out", t2), ("n", n));
        model.Body.Add(loop);
        model.Body.Add(reader);

        new Optimizer(Optimizations.Default).Optimize(new[] { model });

        // The call that reads t1 stays after the call that writes it.
        Assert.Equal(2, model.Body.Count);
        Assert.Same(reader, model.Body[1]);
    }

    [Fact]
    public void ImpSelectorPicksTheImplementationWhoseConstraintsPass()
    {
        var add = SmallGraph.AddUnit();
        // The int8 variant reuses the float code fragment under another function name; only its
        // name and constraints matter here.
        var code = add.Implementations[0].Code;
        var int8 = new FunctionImplementation(code, "add_i8", Language.C, add.Parameters.ToArray());
        // A constraint is an expression evaluated with the call's parser values, here the type of
        // the tensor bound to a.
        int8.Constraints.Add(new ConditionalConstraint("a.type == System.Int8"));
        add.Implementations[0].Constraints.Add(new ConditionalConstraint("a.type == System.Float32"));
        add.Add(int8);

        // Each call binds one tensor to a, b and out. The parser is given that tensor as a, so
        // a.type resolves in the constraints.
        FunctionCall CallWith(ImValueType type)
        {
            var a = new Tensor(new Shape(4), type, MemorySegment.Buffer);
            var parser = new ImunitExpressionParser();
            parser.SetValue("a", a);
            var call = new FunctionCall(add, parser);
            foreach (var name in new[] { "a", "b", "out" })
            {
                call.BindArgument(name, a);
            }
            call.BindArgument("n", new Int32Constant(4));
            return call;
        }

        var model = new StatementListFunction("model");
        var (f32, i8, i16) = (CallWith(ImValueType.Float32), CallWith(ImValueType.Int8), CallWith(ImValueType.Int16));
        model.Body.Add(f32);
        model.Body.Add(i8);
        model.Body.Add(i16);
        var selector = new ImpSelector(Language.C);
        selector.Link(new[] { model });

        Assert.Equal("add_f32", selector.ExternalCalls[f32].FunctionName);
        Assert.Equal("add_i8", selector.ExternalCalls[i8].FunctionName);
        // No implementation accepts Int16, so that call gets no entry. Its error is recorded in
        // Errors instead.
        Assert.False(selector.ExternalCalls.ContainsKey(i16));
        Assert.IsType<DrarelixMissingUnitException>(selector.ExternalCalls.Errors[i16]);
    }
}
