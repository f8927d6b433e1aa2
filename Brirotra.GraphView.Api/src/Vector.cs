/*
 * Immutable 2D offset or direction, with the same fields as Point but a distinct type.
 */
namespace Brirotra.GraphView.Api;

public readonly record struct Vector(double X, double Y);
