/*
 * Immutable width and height pair with record-struct value equality.
 */
namespace Brirotra.GraphView.Api;

public readonly record struct Size(double Width, double Height);
