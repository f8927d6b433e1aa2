/*
 * Checks the unit expression parser on shape members, math, logic and string interpolation, and
 * its errors for bad syntax and unknown functions.
 */
using Drarelix.Viper;
using Drarelix.Viper.Parser;

namespace Viper.Tests;

public class ExpressionParserTests
{
    [Fact]
    public void EvaluatesUnitExpressionsAndReportsSyntaxErrors()
    {
        var parser = new ImunitExpressionParser();
        parser.SetValue("n", 3);

        // With n = 3, Shape(2, n).flat is 6, so 6 * 2 + max(1, 4.5) gives 16.5.
        Assert.Equal(6 * 2 + 4.5, parser.Evaluate("System.Shape(2, n).flat * 2 + Math.max(1, 4.5)"));
        Assert.Equal(true, parser.Evaluate("n >= 3 && !(n == 4) || missing"));
        Assert.Equal(32, parser.Evaluate("System.Shape(2, n).step(1) * 10 + System.Shape(2, n).slot(0)"));
        Assert.Equal("n=3 x=<###>", parser.InterpolateString("n={n} x={x}"));

        var error = Assert.Throws<FileParseException>(() => parser.Evaluate("Math.max(1, "));
        Assert.Contains("Unexpected token", error.Message);
        Assert.Throws<DrarelixException>(() => parser.Evaluate("Math.nothing(1)"));
    }
}
