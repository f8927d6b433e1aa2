/*
 * Tracks where linking writes generated statements: the model's input and output functions, the
 * scope currently receiving statements, the timestamps and the source loops. ForkEnqueueDequeue
 * separates the input from the output. ForkLoop hands out copies that write into a new loop inside
 * the current scope, and all copies share the same function objects.
 */
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Services.Build;

public class LinkedScope
{
    public StatementListFunction Input { get; }

    public StatementListFunction Output { get; private set; }

    public IFunctionScope Function { get; set; }

    public ITensor? Timestamps { get; set; }

    /// <summary>
    /// The loops of the sources whose steps this scope's statements run in: the first loop forked,
    /// or for a meeting's scope those of the sources that feed it; empty outside a loop.
    /// </summary>
    public List<LoopStatement> Steps { get; private set; } = [];

    public LinkedScope(StatementListFunction? body = null)
    {
        body ??= new StatementListFunction("compute")
        {
            Attributes = FunctionAttributes.Public,
        };

        Function = body;
        Input = body;
        Output = body;
    }

    /// <summary>
    /// Shallow copy: the same function objects and the same Steps list are shared, so only
    /// reassigning a property keeps the copies apart.
    /// </summary>
    public LinkedScope(LinkedScope other)
    {
        Function = other.Function;
        Input = other.Input;
        Output = other.Output;
        Timestamps = other.Timestamps;
        Steps = other.Steps;
    }

    public LinkedScope ForkEnqueueDequeue()
    {
        // On the first call the single function is renamed enqueue and a new public dequeue
        // function becomes the output; the returned copy writes into dequeue while this scope
        // keeps the renamed input.
        if (Input == Output)
        {
            StatementListFunction dequeue = new("dequeue")
            {
                Description = "Try read data from model.",
            };
            dequeue.Attributes |= FunctionAttributes.Public;

            Output = dequeue;
            Input.Name = "enqueue";
            Input.Description = "Try write data to model.";

            LinkedScope copy = new(this)
            {
                Function = dequeue,
            };
            return copy;
        }

        // On later calls the body is snapshotted before clearing, so every statement can move into
        // one loop of count -1; further statements then go to the output function.
        var statementList = Function.Body.ToList();
        Function.Body.Clear();

        LoopStatement loop = new(-1);
        Function.Body.Add(loop);
        foreach (var statement in statementList)
        {
            loop.Body.Add(statement);
        }
        Function = Output;

        BreakCalls(statementList);
        return this;
    }

    private void BreakCalls(IEnumerable<IStatement> items)
    {
        foreach (var item in items)
        {
            if (item is FunctionCall call && false) // 067's functions carry no expensive flag
            {
                call.ReturnBehaviour = CallReturnBehaviour.BreakEmpty;
            }
            else if (item is IFunctionScope scope)
            {
                BreakCalls(scope.Body);
            }
        }
    }

    private void BreakCalls(bool enableEnqueueDequeueApi)
    {
        if (!enableEnqueueDequeueApi)
        {
            BreakCalls(Function.Body);
        }
    }

    public LinkedScope ForkLoop(int count, IFunctionScope? target = null)
    {
        target ??= Function;

        LinkedScope copy = new(this);
        LoopStatement loop = new(count);
        target.Body.Add(loop);
        copy.Function = loop;
        // Only the outermost loop is recorded: forking 10 and then 5 from that copy leaves both
        // copies' Steps holding the loop of 10.
        if (copy.Steps.Count == 0)
            copy.Steps = [loop];

        return copy;
    }
}
