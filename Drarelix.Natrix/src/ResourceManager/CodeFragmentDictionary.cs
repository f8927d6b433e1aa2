/*
 * Holds code fragments keyed by name. It turns placeholder references in each fragment's
 * dependency and test lists into the stored fragments. It also emits chosen fragments, each
 * preceded by its dependencies, as one text. Both resolve methods must run after every fragment
 * has been added and before ConstructString, because GetFragmentString rejects any
 * UnresolvedReference still present.
 */
using Drarelix.Natrix.ResourceManager.CodeResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Drarelix.Natrix.ResourceManager
{
    public class CodeFragmentDictionary : Dictionary<string, CodeFragment>, ICodeFragmentDictionary
    {
        public string ConstructString(params string[] keys)
        {
            var builder = new StringBuilder();
            foreach (var str in Construct(keys).Select(GetFragmentString))
            {
                // CodeFragment strings already end in "\n", and AppendLine adds another, so
                // fragments come out separated by a blank line.
                builder.AppendLine(str);
            }
            return builder.ToString();
        }

        public IEnumerable<ICodeResource> Construct(params string[] keys)
        {
            // The key lookup runs lazily inside the ordered enumeration. A missing key therefore
            // throws DrarelixException only when the result is enumerated, not when Construct
            // returns.
            return CodeResourceDependencyTraverser.GetOrderedDependencies(keys.Select(key =>
            {
                if (!TryGetValue(key, out var value))
                {
                    throw new DrarelixException("Failed to find fragment '" + key + "'.");
                }
                return value;
            }));
        }

        private string GetFragmentString(ICodeResource resource)
        {
            switch (resource)
            {
                case CodeFragment x:
                    return x.Code + "\n";
                case PythonImportStatement x:
                    return x.FormatPython();
                case CIncludeDirective x:
                    return x.FormatC();
                // An UnresolvedReference, or any resource type not listed above, ends in
                // ArgumentException.
                case UnresolvedReference _:
                default:
                    throw new ArgumentException("Unresolved reference '" + resource.Key + "'");
            }
        }

        public void ResolveTests()
        {
            foreach (var value in Values)
            {
                // The list is copied with ToList because the loop removes and adds entries in the
                // live Tests collection.
                foreach (var test in value.Tests.ToList())
                {
                    if (test is UnresolvedReference rf)
                    {
                        // The resolved fragment is added at the end of the collection, so the
                        // order of the tests can change.
                        value.Tests.Remove(rf);
                        if (!TryGetValue(rf.Key, out var result))
                        {
                            throw new DrarelixException($"Failed to resolve dependency '{rf.Key}' for '{value.Key}'.");
                        }
                        value.Tests.Add(result);
                    }
                }
            }
        }

        public void ResolveDependencies()
        {
            foreach (var value in Values)
            {
                // Only UnresolvedReference entries are swapped for stored fragments. Include
                // directives and already resolved fragments are left in place.
                var dependencies = value.Dependencies.OfType<UnresolvedReference>().ToList();
                foreach (var rf in dependencies)
                {
                    value.Dependencies.Remove(rf);
                    if (!TryGetValue(rf.Key, out var result))
                    {
                        throw new DrarelixException($"Failed to resolve dependency '{rf.Key}' for '{value.Key}'.");
                    }
                    value.Dependencies.Add(result);
                }
            }
        }
    }
}
