using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra
{
    /// <summary>
    /// Counts and lengths of symbols, one <see cref="SymbolBin"/> per symbol
    /// </summary>
    public class SymbolHistogram : IEnumerable<SymbolBin>
    {
        private readonly Dictionary<string, SymbolBin> _bins = new Dictionary<string, SymbolBin>();

        /// <summary>
        /// Number of symbols
        /// </summary>
        public int Count => _bins.Count;

        /// <summary>
        /// Occurrences of all symbols
        /// </summary>
        public int TotalCount => _bins.Values.Sum(b => b.Count);

        /// <summary>
        /// Summed length of all symbols
        /// </summary>
        public TimeSpan TotalLength => _bins.Values.Aggregate(TimeSpan.Zero, (sum, b) => sum + b.Length);

        /// <summary>
        /// Add a bin; an existing symbol adds up count and length
        /// </summary>
        public void Add(SymbolBin bin)
        {
            _bins[bin.Symbol] = _bins.TryGetValue(bin.Symbol, out var existing)
                ? existing with { Count = existing.Count + bin.Count, Length = existing.Length + bin.Length }
                : bin;
        }

        /// <summary>
        /// Add every bin of another histogram
        /// </summary>
        public void Add(SymbolHistogram histogram)
        {
            foreach (var bin in histogram)
            {
                Add(bin);
            }
        }

        /// <summary>
        /// Take off every bin of another histogram; symbols whose count reaches zero are dropped
        /// </summary>
        public void Remove(SymbolHistogram histogram)
        {
            foreach (var bin in histogram)
            {
                if (_bins.TryGetValue(bin.Symbol, out var existing))
                {
                    var rest = existing with { Count = existing.Count - bin.Count, Length = existing.Length - bin.Length };
                    if (rest.Count > 0)
                    {
                        _bins[bin.Symbol] = rest;
                    }
                    else
                    {
                        _bins.Remove(bin.Symbol);
                    }
                }
            }
        }

        /// <summary>
        /// Remove all bins
        /// </summary>
        public void Clear() => _bins.Clear();

        /// <summary>
        /// Find the bin of a symbol
        /// </summary>
        public bool TryGetValue(string symbol, out SymbolBin bin) => _bins.TryGetValue(symbol, out bin);

        public IEnumerator<SymbolBin> GetEnumerator() => _bins.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
