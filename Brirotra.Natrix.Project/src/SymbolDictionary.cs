/*
 * Maps symbol strings to numbered, weighted entries. The keyed collection looks entries up by
 * their Symbol text and keeps them in insertion order.
 */
using System.Collections.ObjectModel;

namespace Brirotra.Natrix.Project;

public class WeightedSymbol(string symbol, int id, double weight = 1)
{
    /// <summary>
    /// Symbol is read-only because it is the collection key. Id and Weight can change after
    /// insertion.
    /// </summary>
    public string Symbol { get; } = symbol;
    public int Id { get; set; } = id;
    public double Weight { get; set; } = weight;
}

public class SymbolDictionary : KeyedCollection<string, WeightedSymbol>
{
    protected override string GetKeyForItem(WeightedSymbol item)
    {
        return item.Symbol;
    }

    /// <summary>
    /// Takes the id before the symbol, the reverse of the WeightedSymbol constructor. Adding a
    /// symbol that is already present throws ArgumentException.
    /// </summary>
    public void Add(int id, string symbol, double weight = 1)
    {
        Add(new WeightedSymbol(symbol, id, weight));
    }
}
