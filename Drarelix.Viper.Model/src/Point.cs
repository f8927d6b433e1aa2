/*
 * Immutable pair of X and Y coordinates with value-based equality.
 */
namespace Drarelix.Viper.Model;

public readonly record struct Point(double X, double Y);
