/*
 * Tests compiler passes over the object model: MemoryMapper's placement of buffers, QParam's scale
 * change, and the Python and C code generated for a loop without a count. Functions are built
 * directly as DynamicFunction objects that share one IdFactory within each test.
 */
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Natrix.Tests;

/// <summary>The compiler's passes over the object model.</summary>
public class CompilerTests
{
    [Fact]
    public void MemoryMapperKeepsABufferOfTwoFunctionsApartFromTheBuffersBesideIt()
    {
        var ids = new IdFactory();
        DynamicFunction Function(string name) => new(name, new Variables(), null, ids);
        var (first, second, callee) = (Function("first"), Function("second"), Function("callee"));
        // Three 4-element float32 buffers: shared and a are declared in first, and b in second.
        var (shared, a, b) = (first.DeclareBuffer(new Shape(4), Drarelix.Natrix.Object.ValueType.Float32), first.DeclareBuffer(new Shape(4), Drarelix.Natrix.Object.ValueType.Float32), second.DeclareBuffer(new Shape(4), Drarelix.Natrix.Object.ValueType.Float32));
        // Binds each buffer in order to the callee parameters p0, p1 and so on.
        FunctionCall Call(params IArrayBuffer[] buffers)
        {
            var call = new FunctionCall(callee, null);
            for (var i = 0; i < buffers.Length; i++)
            {
                call.BindArgument("p" + i, buffers[i]);
            }
            return call;
        }
        // shared is used alongside a in first, and alongside b in second.
        first.Body.Add(Call(shared, a));
        second.Body.Add(Call(b));
        second.Body.Add(Call(b, shared));

        var mapper = new MemoryMapper(null);
        // Both functions are mapped in one call, which fills MappedMemory for each buffer.
        mapper.MapMemory([first, second]);

        // shared lives beside a in the first function and beside b in the second.
        Assert.NotEqual(mapper.MappedMemory[shared], mapper.MappedMemory[a]);
        Assert.NotEqual(mapper.MappedMemory[shared], mapper.MappedMemory[b]);
    }

    [Fact]
    public void SetScaleKeepOffsetKeepsTheOffsetAndMovesBothBounds()
    {
        var q = new QParam(1, 8, -1, 1, false);

        // The asserted bounds -2 to 2 span 4, which is 255 steps of the new scale 4/255. The
        // asserted offset is -0.5.
        q.SetScaleKeepOffset(4.0 / 255);

        Assert.Equal(-0.5, q.Offset, 9);
        Assert.Equal(2, q.Max, 9);
        Assert.Equal(-2, q.Min, 9);
    }

    [Fact]
    public void LoopWithoutCountDefinesTheCounterItsIteratorsIndexWith()
    {
        var ids = new IdFactory();
        var compute = new DynamicFunction("compute", new Variables(), null, ids) { Attributes = FunctionAttributes.Public };
        var callee = new DynamicFunction("callee", new Variables(), null, ids) { Attributes = FunctionAttributes.CanFail };
        callee.DeclareInputParameter("x", callee.DeclareBuffer(new Shape(1), Drarelix.Natrix.Object.ValueType.Float32));
        // The loop is built with a count of -1. The checks below expect an unbounded loop with its
        // own counter i.
        var loop = new LoopStatement(-1);
        var call = new FunctionCall(callee, null) { CallAttributes = FunctionCallAttributes.BreakEmpty };
        // The iterator parameter walks compute's 4-element buffer. The call's BreakEmpty attribute
        // and the callee's CanFail attribute stay as set above.
        call.BindArgument("x", loop.CreateIteratorParameter(compute.DeclareBuffer(new Shape(4), Drarelix.Natrix.Object.ValueType.Float32), 1, true, true));
        loop.AddBody(call);
        compute.Body.Add(loop);
        var python = new StringWriter();

        new Compiler().Compile(Guid.Empty, Language.Python, Optimizations.None, null, null, compute, compute).WritePyFile(python, "model");

        // In Python, the counter is set before a while True loop and incremented inside its body.
        Assert.Contains("i = 0\n        while True:\n", python.ToString());
        Assert.Contains("i += 1\n", python.ToString());

        var c = new StringWriter();
        new Compiler().Compile(Guid.Empty, Language.C, Optimizations.None, null, null, compute, compute).WriteCFile(c, "model");
        // In C, the counter lives in a for loop with an empty condition.
        Assert.Contains("for(int i = 0; ; i++)", c.ToString());
    }
}
