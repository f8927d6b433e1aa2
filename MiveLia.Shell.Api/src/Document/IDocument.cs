namespace MiveLia.Shell.Api.Document;

/// <summary>
/// A docking item shown in the document area (not a tool window).
/// </summary>
public interface IDocument : IDockingItem
{
}
