/*
 * Immutable record pairing an expression's text with an error message, compared by value.
 */
namespace Drarelix.Viper.Model;

public record AssertTest(string ExpressionText, string ErrorMessage);
