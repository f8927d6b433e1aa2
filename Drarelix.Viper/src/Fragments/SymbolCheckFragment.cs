/*
 * Fragment that emits a C preprocessor #error naming a symbol together with a message. Equality
 * uses the symbol and the message, while hashing uses the symbol alone.
 */
using System;
using System.Collections.Generic;

namespace Drarelix.Viper.Fragments;

public class SymbolCheckFragment : IFragment, IEquatable<SymbolCheckFragment>
{
    public SymbolCheckFragment(string symbol, string errorMessage, bool global)
    {
        Key = symbol;
        Global = global;
        ErrorMessage = errorMessage;
        Dependencies = new HashSet<IFragment>();
    }

    public string Key { get; }

    public bool Global { get; }

    public string ErrorMessage { get; }

    public ICollection<IFragment> Dependencies { get; }

    public override bool Equals(object obj)
    {
        return Equals(obj as SymbolCheckFragment);
    }

    /// <summary>
    /// Global takes no part in equality, so two checks that differ only in it collapse to one in a
    /// set.
    /// </summary>
    public bool Equals(SymbolCheckFragment other)
    {
        return Key == other?.Key && ErrorMessage == other?.ErrorMessage;
    }

    public override int GetHashCode()
    {
        return Key.GetHashCode();
    }

    public override string ToString()
    {
        return Key;
    }

    public string FormatSource()
    {
        return $"#error Symbol {Key} is not defined. {ErrorMessage}";
    }
}
