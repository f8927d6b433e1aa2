/*
 * Checks that a SymbolHistogram adds bins and whole histograms symbol by symbol and subtracts them
 * again. A symbol whose bin empties is expected to be dropped.
 */
using System;
using Brirotra;

namespace Brirotra.Tests;

public class SymbolHistogramTests
{
    [Fact]
    public void BinsOfOneSymbolAddUpAndEmptyBinsAreDropped()
    {
        var session = new SymbolHistogram();
        session.Add(new SymbolBin("yes", 2, TimeSpan.FromSeconds(3)));
        var set = new SymbolHistogram();
        set.Add(new SymbolBin("yes", 1, TimeSpan.FromSeconds(1)));
        set.Add(session);

        Assert.True(set.TryGetValue("yes", out var bin));
        Assert.Equal(new SymbolBin("yes", 3, TimeSpan.FromSeconds(4)), bin);

        set.Add(new SymbolBin("no", 1, TimeSpan.FromSeconds(2)));
        set.Remove(session);
        // After removing the session, "yes" is back to 1 with 1 s and "no" is 1 with 2 s. That
        // gives two symbols with a total count of 2.
        Assert.Equal((2, 2), (set.Count, set.TotalCount));
        set.Remove(session);
        // A second removal takes "yes" to zero, so it disappears and only the 2 s of "no" remain.
        Assert.False(set.TryGetValue("yes", out _));
        Assert.Equal(TimeSpan.FromSeconds(2), set.TotalLength);
    }
}
