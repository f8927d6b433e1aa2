/*
 * Represents a loop with a fixed iteration count, its body statements and the iterators that step
 * through buffers on each pass. Iterators are made through CreateIteratorParameter, which gives
 * each one this loop as owner and registers it. The body can be filled through AddBody or the
 * exposed list.
 */
using Drarelix.Natrix.Object.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object.Statements
{
    public class LoopStatement : IStatement
    {
        private readonly List<IStatement> _body;
        private readonly List<IteratorParameter> _iterators;

        public int Count { get; }
        public IList<IteratorParameter> Iterators
        {
            get
            {
                return _iterators;
            }
        }

        public IList<IStatement> Body
        {
            get { return _body; }
        }

        public LoopStatement(int count)
        {
            Count = count;
            _body = new List<IStatement>();
            _iterators = new List<IteratorParameter>();
        }

        public void AddBody(IStatement statement)
        {
            _body.Add(statement);
        }

        public IteratorParameter CreateIteratorParameter(IArrayBuffer source, int step, bool isReadonly, bool element, bool reversed = false)
        {
            var param = new IteratorParameter(this, source, step, isReadonly, element, reversed);
            _iterators.Add(param);
            return param;
        }

        public override string ToString()
        {
            // Prints each iterator's text followed by += and its step, then the body statements
            // joined by a semicolon and newline inside literal braces produced by the doubled
            // ones.
            return $"loop({string.Join(", ", Iterators.Select(x => x + "+=" + x.Step))}) {{{string.Join(";\n", Body.Select(x => x.ToString()))}}}";
        }
    }
}
