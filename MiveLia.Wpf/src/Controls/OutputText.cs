/*
 * Record pairing output text with a decoration type, default None, and an optional tooltip.
 */
namespace MiveLia.Wpf.Controls;

public record OutputText(string Text, OutputTextDecorationType Type = OutputTextDecorationType.None, string ToolTip = null);
