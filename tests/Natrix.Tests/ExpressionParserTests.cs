/*
 * Tests ImunitExpressionParser: evaluating arithmetic, calls, comparisons and conditionals over
 * values set with SetValue, interpolating strings, and the errors it raises. Also tests how
 * InlineFunction and ExternalParameter take argument names from factory call text.
 */
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;

namespace Natrix.Tests;

/// <summary>
/// The unit-file expressions that shapes, constants and implementation choices are computed from.
/// </summary>
public class ExpressionParserTests
{
    [Fact]
    public void EvaluatesOperatorsCallsAndConditionals()
    {
        var parser = new ImunitExpressionParser(null);
        parser.SetValue("activation", "relu");
        parser.SetValue("input", new Shape(8, 2));

        Assert.Equal(7, parser.Evaluate("1 + 2 * 3"));
        Assert.Equal(9, parser.Evaluate("(1 + 2) * 3"));
        // Integer operands give integer division, so 7 / 2 is 3, while 2.0 makes the result 3.5.
        Assert.Equal(3, parser.Evaluate("7 / 2"));
        Assert.Equal(3.5, parser.Evaluate("7 / 2.0"));
        Assert.Equal(-0.5, parser.Evaluate("-5e-1"));
        Assert.Equal(5, parser.Evaluate("Math.max(2, 5)"));
        // For input Shape(8, 2), size(1) gives 8 and size(0) gives 2, so the result is Shape(8 - 3
        // + 1, 2), which is Shape(6, 2).
        Assert.Equal(new Shape(6, 2), parser.Evaluate("System.Shape(input.size(1) - 3 + 1, input.size(0))"));
        // The conditionals nest to the right: 'relu' fails the first test and matches the second,
        // giving 1.
        Assert.Equal(1, parser.Evaluate("activation == 'linear' ? 0 : activation == 'relu' ? 1 : -1"));
        // input.flat is not below 16 for Shape(8, 2), so the negation is true.
        Assert.Equal(true, parser.Evaluate("!(input.flat < 16) && true"));
    }

    [Fact]
    public void InterpolatesAndRejectsUnknownNamesAndFunctions()
    {
        var parser = new ImunitExpressionParser(null);
        parser.SetValue("activation", "gelu");

        // Interpolation turns an unknown name into <###> instead of throwing.
        Assert.Equal("Unsupported activation gelu, <###>", parser.InterpolateString("Unsupported activation {activation}, {missing}"));
        // Unknown names and arguments of the wrong type throw FormatException, while syntax
        // errors, including empty text, throw FileParseException.
        Assert.Throws<FormatException>(() => parser.Evaluate("missing + 1"));
        Assert.Throws<FormatException>(() => parser.Evaluate("Math.max('a', 1)"));
        Assert.Throws<Drarelix.Natrix.FileParseException>(() => parser.Evaluate("(1 + 2"));
        Assert.Throws<Drarelix.Natrix.FileParseException>(() => parser.Evaluate(""));
    }

    [Fact]
    public void FactoryCallTextGivesArgumentNamesWithoutTheSpacesAroundThem()
    {
        var function = new InlineFunction("unit", "assembly", "class", "Build(input , output )");

        // The spaces around each argument are trimmed away.
        Assert.Equal(["input", "output"], function.Arguments);
        var external = new Drarelix.Natrix.Model.Parameters.ExternalParameter("p", "p", "", 0, null!, "assembly", "class", "Build(input , output )", null!);
        Assert.Equal(["input", "output"], external.Arguments);
    }
}
