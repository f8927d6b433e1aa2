/*
 * Lists resources depth-first so that each one follows its dependencies. Results are produced
 * lazily, and a set at each recursion level removes repeats.
 */
using Drarelix.Natrix.ResourceManager.CodeResources;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager
{
    public static class CodeResourceDependencyTraverser
    {
        public static IEnumerable<ICodeResource> GetOrderedDependencies(this IEnumerable<ICodeResource> items)
        {
            var done = new HashSet<ICodeResource>();
            foreach (var item in items)
            {
                // For example, if A depends on B and B depends on C, input [A] yields C, then B,
                // then A.
                foreach (var x in GetOrderedDependencies(item.Dependencies))
                {
                    if (!done.Contains(x))
                    {
                        yield return x;
                    }
                    done.Add(x);
                }
                if (!done.Contains(item))
                {
                    yield return item;
                }
                done.Add(item);
            }
        }
    }
}
