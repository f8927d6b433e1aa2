using System;

using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;

using Brirotra;

using IExpression = Drarelix.Viper.Object.Expressions.IExpression;

namespace Drarelix.Viper.Services.Build;

internal static class TimeDomainSynchronization
{
    /// <summary>
    /// Creates the scope that dequeues one synchronized element; its body starts by clearing the
    /// two-element timestamp buffer.
    /// </summary>
    public static LinkedScope CreateScope(LinkedGraph linker, ImunitExpressionParser parser)
    {
        var scope = new LinkedScope(new StatementListFunction($"try_advance_scope"));

        scope.Timestamps = new Tensor(new Shape(2), ImValueType.Float32, MemorySegment.Buffer, null);
        var setTimestampsStatement = CallHelper.CreateCall(parser, "fixwin_time_clear", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_clear",
            ("buffer", ParameterAttributes.Output, scope.Timestamps));
        scope.Function.Body.Add(setTimestampsStatement);

        return scope;
    }

    /// <summary>
    /// Puts a time-stamped queue between a producer scope and a consumer scope and returns the
    /// buffer that consumers read from.
    /// </summary>
    public static Tensor InjectCode(LinkedGraph linker, ITensor connectionTensor, ImunitExpressionParser parser, LinkedScope connectionScope, LinkedScope scope, int maxQueueElements)
    {
        // Size is a fixed 100-element part plus, per queued element, the payload size plus 8 for
        // its timestamp; with a 16-byte payload and 4 elements that is 100 + 24 * 4 = 196.
        var win = new Tensor(new Shape(100 + (connectionTensor.ByteSize + 8) * maxQueueElements), ImValueType.Int32, MemorySegment.Static, null);

        var initStatement = CallHelper.CreateCall(parser, "fixwin_time_init", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_init",
            ("handle", ParameterAttributes.Reference | ParameterAttributes.None, win),
            ("input_size", ParameterAttributes.Input, new Int32Constant(connectionTensor.ByteSize)),
            ("window_count", ParameterAttributes.Input, new Int32Constant(maxQueueElements)));
        linker.Init.Body.Add(initStatement);

        // Placed first in the step of each source the producer runs in, so a full queue stops that
        // step before it reads; the other sources then run and the consumer drains the queue. It holds
        // back the source's conditional of the main loop too, so the run ends when the queue stays
        // full. A producer outside a loop fails with an error before doing work.
        foreach (var step in connectionScope.Steps.DefaultIfEmpty())
        {
            var prepareCanEnqueueStatement = CallHelper.CreateCall(parser, "fixwin_time_can_enqueue", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_can_enqueue",
                ("handle", ParameterAttributes.Reference | ParameterAttributes.None, win),
                ("win_count", ParameterAttributes.Input, new Int32Constant(1)));
            prepareCanEnqueueStatement.Function.Attributes |= FunctionAttributes.CanFail;
            prepareCanEnqueueStatement.ReturnBehaviour = step is null ? CallReturnBehaviour.ReturnError : CallReturnBehaviour.BreakError;
            (step ?? connectionScope.Function).Body.Insert(0, prepareCanEnqueueStatement);
            if (step is not null)
                linker.AddStepCheck(step, prepareCanEnqueueStatement);
        }
        // The consumer's scope runs in the steps of all the sources that feed it, so a queue it
        // produces into is checked at the start of each of them.
        scope.Steps.AddRange(connectionScope.Steps.Except(scope.Steps));

        var enqueueStatement = CallHelper.CreateCall(parser, "fixwin_time_enqueue", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_enqueue",
            ("handle", ParameterAttributes.Reference | ParameterAttributes.None, win),
            ("data", ParameterAttributes.Input, connectionTensor),
            ("time", ParameterAttributes.Input, (IExpression?)connectionScope.Timestamps ?? new NullConstant()),
            ("time_count", ParameterAttributes.Input, new Int32Constant(connectionScope.Timestamps?.Shape.Flat ?? 0)));
        enqueueStatement.Function.Attributes |= FunctionAttributes.CanFail;
        enqueueStatement.ReturnBehaviour = CallReturnBehaviour.ReturnError;
        connectionScope.Function.Body.Add(enqueueStatement);
        // After each enqueue the producer at once runs the dequeue scope, so consumers advance
        // when data arrives.
        connectionScope.Function.Body.Add(new FunctionCall((Function)scope.Function, new ImunitExpressionParser()));

        // Takes shape, type, frequency and attributes from the connection, so downstream code sees
        // it as the original value.
        var buffer = new Tensor(connectionTensor.Shape, connectionTensor.Type, MemorySegment.Buffer, null)
        {
            Frequency = connectionTensor.Frequency,
            Attributes = connectionTensor.Attributes
        };

        var tryDequeueStatement = CallHelper.CreateCall(parser, "fixwin_time_dequeue", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_dequeue",
            ("handle", ParameterAttributes.Reference | ParameterAttributes.None, win),
            ("data", ParameterAttributes.Output, buffer),
            ("win_count", ParameterAttributes.Input, new Int32Constant(1)),
            ("stride_count", ParameterAttributes.Input, new Int32Constant(1)),
            ("time", ParameterAttributes.Input | ParameterAttributes.Output, (IExpression?)scope.Timestamps ?? new NullConstant()),
            ("merge_time", ParameterAttributes.None, new BoolConstant(true)));
        scope.Function.Body.Add(tryDequeueStatement);

        var prepareCanDequeueStatement = CallHelper.CreateCall(parser, "fixwin_time_can_dequeue", "Drarelix.Units.Signal.SlidingWindow", "fixwin_time.h:fixwin_time_can_dequeue",
            ("handle", ParameterAttributes.Reference | ParameterAttributes.None, win),
            ("win_count", ParameterAttributes.Input, new Int32Constant(1)));
        prepareCanDequeueStatement.Function.Attributes |= FunctionAttributes.CanFail;
        prepareCanDequeueStatement.ReturnBehaviour = CallReturnBehaviour.ReturnEmpty;
        // Inserted first, so the dequeue scope returns 0 when there is nothing to dequeue.
        scope.Function.Body.Insert(0, prepareCanDequeueStatement);

        return buffer;
    }
}
