using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brirotra;
using Brirotra.Io;

namespace Drarelix.Viper.Fragments
{
    public class LegacyFragmentResolver : IFragmentResolver
    {
        public ReadRelativeUnitFile ReadPath { get; }

        public LegacyFragmentResolver(
            GetRelativeUnitDirectory getUnitPath,
            ReadRelativeUnitFile readPath)
        {
            _cache = new ConcurrentDictionary<string, IFragment>();
            _done = new ConcurrentBag<IFragment>();
            _getUnitPath = getUnitPath;
            ReadPath = readPath;
        }

        public void ClearFile(string filePath)
        {
            // Removes every key for that file by prefix and leaves the set of visited fragments
            // unchanged.
            var formattedPath = System.IO.Path.GetFullPath(filePath).Replace('\\', '/') + ":";

            foreach (var key in _cache.Keys.ToArray())
            {
                if (key.StartsWith(formattedPath))
                {
                    _cache.Remove(key, out var _);
                }
            }
        }

        Task<IFragment> IFragmentResolver.ResolveFragmentAsync(UnresolvedFragment unresolved)
        {
            try
            {
                // Exceptions become a faulted task instead of being thrown from the call itself.
                return Task.FromResult(ResolveFragment(unresolved));
            }
            catch (Exception ex)
            {
                return Task.FromException<IFragment>(ex);
            }
        }

        public IFragment ResolveFragment(UnresolvedFragment unresolved)
        {
            var unitPath = _getUnitPath(unresolved.UnitId);
            var key = unresolved.Key;
            var unitId = unresolved.UnitId;
            // An unknown unit yields null rather than an error.
            if (unitPath is null)
            {

                return null;
            }
            var inputFile = GetPath(unitPath, key);
            // The name is the part after the last colon and the file is the part before the first.
            // Example: key lib/a.c:foo with unit path /u reads /u/lib/a.c after normalizing and
            // looks up foo. A key without a colon names a fragment in the unit directory itself.
            var fragmentName = key.Contains(":") switch
            {
                true => key.Split(':').Last(),
                false => key
            };

            var fullName = inputFile + ":" + fragmentName;
            if (_cache.TryGetValue(fullName, out var resolved))
            {
                if (!_done.Contains(resolved))
                {
                    Traverse(resolved);
                }
                return resolved;
            }

            var text = ReadPath(unitId, inputFile);

            foreach (var item in FragmentParser.ParsePragmaFragments(GetPath("", key), text, unitId))
            {
                var itemName = item.Key.Contains(":") switch
                {
                    true => item.Key.Split(':').Last(),
                    false => item.Key
                };

                // Later fragments with the same name overwrite earlier ones, and entries from a
                // previous read of the file are replaced.
                _cache.AddOrUpdate(inputFile + ":" + itemName, _ => item, (_, _) => item);
            }

            if (_cache.TryGetValue(fullName, out resolved))
            {
                if (!_done.Contains(resolved))
                {
                    Traverse(resolved);
                }
                return resolved;
            }
            throw new DrarelixException("Unable to find fragment " + inputFile + " in unit " + unitId);
        }

        public void Reset()
        {
            _cache.Clear();
            _done.Clear();
        }

        /// <summary>
        /// Breadth-first over dependencies: each UnresolvedFragment dependency is swapped in place
        /// for its resolved fragment, which recurses into ResolveFragment, and every other
        /// dependency is queued once and marked done. The dependency list is copied first because
        /// the loop edits the collection it reads.
        /// </summary>
        private void Traverse(params IFragment[] item)
        {
            var queue = new Queue<IFragment>();
            foreach (var x in item)
            {
                queue.Enqueue(x);
            }
            while (queue.Any())
            {
                var fragment = queue.Dequeue();
                if (_done.Contains(fragment))
                {
                    continue;
                }
                foreach (var dependency in fragment.Dependencies.ToList())
                {
                    if (dependency is UnresolvedFragment unresolved)
                    {
                        fragment.Dependencies.Remove(unresolved);
                        fragment.Dependencies.Add(ResolveFragment(unresolved));
                        continue;
                    }
                    if (_done.Contains(dependency))
                    {
                        continue;
                    }
                    queue.Enqueue(dependency);
                    _done.Add(dependency);
                }
            }
        }

        private static string GetPath(string unitPath, string fragmentRef)
        {
            var inputFile = fragmentRef.Contains(":") ? fragmentRef.Split(':')[0] : "";
            return PathEx.Normalize(unitPath + "/" + inputFile);
        }

        private ConcurrentDictionary<string, IFragment> _cache;

        private ConcurrentBag<IFragment> _done;

        private GetRelativeUnitDirectory _getUnitPath;
    }
}
