/*
 * Records a loop variable bound to a buffer: the owning loop, the buffer walked, the step, and the
 * read-only, element and reversed flags. The class only stores these values.
 */
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A parameter named in loop ... as parameter
    /// </summary>
    public class IteratorParameter : IExpression
    {
        public LoopStatement Owner { get; }

        public IArrayBuffer Source { get; set; }
        public int Step { get; }
        public string Name { get; set; }
        public bool IsReadonly { get; }
        public bool Element { get; }
        public bool Reversed { get; }

        public IteratorParameter(LoopStatement owner, IArrayBuffer source, int step, bool isReadonly, bool element, bool reversed = false)
        {
            Owner = owner;
            Source = source;
            Step = step;
            IsReadonly = isReadonly;
            Element = element;
            Reversed = reversed;
        }

        public override string ToString()
        {
            // The constructor never sets Name, so this returns null until a caller assigns it.
            return Name;
        }
    }
}
