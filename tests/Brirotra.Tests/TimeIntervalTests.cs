/*
 * Checks TimeInterval arithmetic in seconds. BeginEnd(2, 6) has length 4 and center 4, and a
 * one-second offset gives the interval 3..7. Union spans both operands, while Invalid leaves the
 * other operand unchanged on either side.
 */
using System;
using Brirotra;

namespace Brirotra.Tests;

public class TimeIntervalTests
{
    [Fact]
    public void BeginEndAndTheDerivedPoints()
    {
        var interval = TimeInterval.BeginEnd(2, 6);
        Assert.Equal(TimeSpan.FromSeconds(4), interval.Length);
        Assert.Equal(TimeSpan.FromSeconds(4), interval.Center);
        Assert.Equal(new TimeInterval(3, 4), interval.WithOffset(TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public void UnionCoversBothAndInvalidIsNeutral()
    {
        var a = TimeInterval.BeginEnd(1, 3);
        var b = TimeInterval.BeginEnd(5, 8);
        Assert.Equal(TimeInterval.BeginEnd(1, 8), a.Union(b));
        // A union with an interval that already lies inside 1..3 returns 1..3 unchanged.
        Assert.Equal(TimeInterval.BeginEnd(1, 3), a.Union(TimeInterval.BeginEnd(2, 2.5)));
        Assert.Equal(b, TimeInterval.Invalid.Union(b));
        Assert.Equal(a, a.Union(TimeInterval.Invalid));
    }
}
