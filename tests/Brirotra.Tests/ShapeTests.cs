/*
 * Checks that Shape parses "[2,3]", indexes its axes innermost first and compares shapes by axis
 * lengths. It also checks the axis operations: trimming, permuting, flat-to-multi index, sizing
 * from an array and adding an outer axis.
 */
using Brirotra;

namespace Brirotra.Tests;

public class ShapeTests
{
    [Fact]
    public void ParsedShapeListsAxesOutermostFirstAndStoresThemInnermostFirst()
    {
        Shape shape = "[2,3]";
        Assert.Equal(6, shape.Flat);
        Assert.Equal(3, shape[0].Size);
        Assert.Equal(2, shape[-1].Size);
        // Index 5 lies past both axes, yet it is expected to give length 1 rather than throw.
        Assert.Equal(1, shape[5].Size);
        Assert.Equal("2x3", shape.GetShapeString(string.Empty, string.Empty, "x"));
        Assert.False(Shape.TryParse("[2,0]", out _));
        Assert.False(Shape.TryParse("abc", out _));
    }

    [Fact]
    public void ShapesAreEqualByAxisLengthsOnly()
    {
        var named = new Shape(new Dimension(2, "Height"), new Dimension(3, "Width"));
        Assert.True(named == new Shape(2, 3));
        Assert.True(new Shape { 2, 3 } == named);
        // The axis count matters: a trailing length-1 axis makes the two shapes unequal.
        Assert.False(new Shape(3) == new Shape(3, 1));
        Assert.True(new Shape(3) != new Shape(4));
    }

    [Fact]
    public void ArithmeticOnAxes()
    {
        var shape = new Shape(1, 1, 4, 5);
        shape.Trim();
        Assert.Equal(new Shape(4, 5), shape);
        Assert.Equal(new Shape(5, 4), new Shape(4, 5).Permute(0, 1));
        // Flat index 4 in a 2x3 shape: 4 = 1·3 + 1, so the index is [1, 1].
        Assert.Equal(new[] { 1, 1 }, new Shape(2, 3).GetIndex(4));
        Assert.Equal(new Shape(2, 3), new Shape(new int[2, 3]));
        shape.AddOuter(Dimension.Identity);
        Assert.Equal(3, shape.Count);
    }
}
