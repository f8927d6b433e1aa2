/*
 * Pairs a format string with an untyped payload for clipboard exchange.
 */
namespace Brirotra.GraphView.Api;

public readonly record struct ClipboardData(string Format, object Data);
