/*
 * Immutable style for a node, with no style attributes by default.
 */
namespace Drarelix.Viper.Model;

public record NodeStyle(UnitNodeStyleAttributes Attributes = UnitNodeStyleAttributes.None);
