/*
 * Placeholder reference to a fragment by unit and key, to be swapped for the real fragment by a
 * resolver. A key may carry its own unit as a [unit] prefix, optionally after one slash:
 * /[core]m.c:f gives UnitId core and Key m.c:f.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Drarelix.Viper.Fragments;

public record UnresolvedFragment : IFragment
{
    public ICollection<IFragment> Dependencies
    {
        // Reading dependencies throws, so any walker must resolve this fragment before looking at
        // them.
        get => throw new MulticastNotSupportedException();
    }

    public string UnitId { get; }

    public string Key { get; }

    public string FormatSource()
    {
        return $"Unresolved Fragment {Key} {UnitId}";
    }

    public UnresolvedFragment(string unitId, string key)
    {
        var m = Regex.Match(key, @"^/?(?<unit>\[.+\])(?<key>.+)$");
        if (m.Success)
        {
            unitId = m.Groups["unit"].Value.Trim('[', ']');
            key = m.Groups["key"].Value;
        }

        if (key.Contains('['))
            throw new Exception();

        UnitId = unitId;
        Key = key;
    }
}
