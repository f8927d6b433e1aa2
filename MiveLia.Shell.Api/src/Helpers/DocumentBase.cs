using MiveLia.Shell.Api.Document;

namespace MiveLia.Shell.Api.Helpers;

/// <summary>
/// Base of documents, optionally bound to a file.
/// </summary>
public abstract class DocumentBase : DockingItemBase, IDocument
{
    private string _fileName;
    private bool _isModified;
    private bool _isReadOnly;

    public override bool IsTool => false;

    public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }

    public bool IsModified { get => _isModified; set => SetProperty(ref _isModified, value); }

    public bool IsReadOnly { get => _isReadOnly; set => SetProperty(ref _isReadOnly, value); }

    public virtual string SaveDescription => Title;

    /// <summary>
    /// Called when the document is opened again with new arguments; ignores them by default.
    /// </summary>
    public virtual void UpdateArgs(params object[] args)
    {
    }
}
