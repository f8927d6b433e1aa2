using System;

namespace Brirotra
{
    /// <summary>
    /// How often a symbol (label) occurs and how long it lasts in total
    /// </summary>
    /// <param name="Symbol">The symbol</param>
    /// <param name="Count">Number of occurrences</param>
    /// <param name="Length">Summed duration of the occurrences</param>
    public record SymbolBin(string Symbol, int Count, TimeSpan Length);
}
