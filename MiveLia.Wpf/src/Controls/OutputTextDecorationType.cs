namespace MiveLia.Wpf.Controls;

/// <summary>
/// How a line of output text is decorated in the output pane.
/// </summary>
public enum OutputTextDecorationType
{
    None,
    Info,
    Warning,
    Error,
    System
}
