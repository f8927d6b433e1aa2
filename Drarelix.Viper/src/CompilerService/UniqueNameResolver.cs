/*
 * Renames each tensor and iterator parameter reached from the given functions, using
 * KeyHelper.AddUnique. It checks each name against one shared set seeded with the lower-cased
 * reserved names. _done ensures an object reached many times is renamed only on its first visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.CompilerService
{
    public class UniqueNameResolver : StatementTraverser
    {
        readonly HashSet<string> _reservedNames;
        readonly HashSet<object> _done;

        public UniqueNameResolver(params string[] reserved)
        {
            _reservedNames = new HashSet<string>(reserved.Select(x => x.ToLower()));
            _done = new HashSet<object>();
        }

        public void UniqueNames(IEnumerable<StatementListFunction> functions)
        {
            foreach (StatementListFunction function in functions)
            {
                TraverseFunction(function);
            }
        }

        protected override void TraverseExpression(ITensor expression)
        {
            // An object seen before returns at once, so it keeps the name it was given first.
            if (!_done.Add(expression))
                return;
            expression.Name = KeyHelper.AddUnique(_reservedNames, expression.Name);
            base.TraverseExpression(expression);
        }

        protected override void TraverseExpression(IteratorParameter expression)
        {
            if (!_done.Add(expression))
                return;
            // The source is named before the iterator, so it claims its name first.
            base.TraverseExpression(expression);
            expression.Name = KeyHelper.AddUnique(_reservedNames, expression.Name);
        }
    }
}
