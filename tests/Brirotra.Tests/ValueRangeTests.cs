/*
 * Checks that MinMax orders its arguments: (5, -1) gives begin -1, end 5 and length 6, the same
 * range as (-1, 5).
 */
using Brirotra;

namespace Brirotra.Tests;

public class ValueRangeTests
{
    [Fact]
    public void MinMaxOrdersTheBounds()
    {
        var range = ValueRange.MinMax(5, -1);
        Assert.Equal(-1, range.Begin);
        Assert.Equal(6, range.Length);
        Assert.Equal(5, range.End);
        Assert.Equal(range, ValueRange.MinMax(-1, 5));
    }
}
