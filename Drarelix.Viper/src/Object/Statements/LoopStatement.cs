/*
 * Represents a loop with a fixed count, its body statements, its metadata and the iterators that
 * walk tensors through it. CreateIteratorParameter builds an iterator owned by this loop and
 * appends it to the list that Iterators exposes.
 */
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Object.Statements;

public class LoopStatement : IStatement, IFunctionScope
{
    private readonly List<IStatement> _body;
    private readonly List<IteratorParameter> _iterators;

    public int Count { get; }
    public IList<IteratorParameter> Iterators => _iterators;
    public IList<IStatement> Body => _body;
    public MetaData Meta { get; }

    /// <summary>
    /// The loop is a break scope when any direct body statement is a FunctionCall returning
    /// BreakEmpty or BreakEmptyEnd; nested scopes are not searched.
    /// </summary>
    public bool IsBreakScope => Body.OfType<FunctionCall>().Any(x => x.ReturnBehaviour is CallReturnBehaviour.BreakEmpty or CallReturnBehaviour.BreakEmptyEnd);

    public LoopStatement(int count)
    {
        Count = count;
        _body = new List<IStatement>();
        _iterators = new List<IteratorParameter>();
        Meta = new MetaData();
    }


    public IteratorParameter CreateIteratorParameter(ITensor source, int step, bool isReadonly, bool element, bool reversed = false)
    {
        var iterator = new IteratorParameter(this, source, step, isReadonly, element, reversed);
        _iterators.Add(iterator);
        return iterator;
    }

    /// <summary>
    /// Iterators i with step 1 and j with step 2 print as loop(i+=1, j+=2), followed by the body
    /// statements joined with semicolon and newline inside braces; the count is not shown.
    /// </summary>
    public override string ToString() => $"loop({string.Join(", ", Iterators.Select(x => x + "+=" + x?.Step))}) {{{string.Join(";\n", Body.Select(x => x.ToString()))}}}";
}
