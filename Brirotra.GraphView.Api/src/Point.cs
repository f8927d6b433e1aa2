/*
 * Immutable 2D coordinate with value equality from the record struct.
 */
namespace Brirotra.GraphView.Api;

public readonly record struct Point(double X, double Y);
