/*
 * Describes one iterator of a loop: the tensor it walks, its step, and flags for read-only use,
 * element access and reverse direction. LoopStatement.CreateIteratorParameter builds these and
 * appends them to the loop's iterator list.
 */
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Object.Expressions;

public class IteratorParameter : IExpression
{
    public LoopStatement Owner { get; }
    public ITensor? Source { get; set; }
    public int Step { get; }
    public string? Name { get; set; }
    public bool IsReadonly { get; }
    public bool Element { get; }
    public bool Reversed { get; }

    public IteratorParameter(LoopStatement owner, ITensor source, int step, bool isReadonly, bool element, bool reversed = false)
    {
        Owner = owner;
        Source = source;
        Step = step;
        IsReadonly = isReadonly;
        Element = element;
        Reversed = reversed;
    }

    /// <summary>
    /// Returns Name, which the constructor never sets, so it is null until a caller assigns it.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
