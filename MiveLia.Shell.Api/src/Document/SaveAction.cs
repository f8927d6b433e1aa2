namespace MiveLia.Shell.Api.Document;

/// <summary>
/// Saves one resource of a document; selected for saving by default.
/// </summary>
public class SaveAction : ISaveAction
{
    private readonly Func<Task> _save;

    public string Description { get; }

    public string ToolTip { get; }

    public bool SelectedForSave { get; set; } = true;

    public SaveAction(string description, string toolTip, Func<Task> save)
    {
        Description = description;
        ToolTip = toolTip;
        _save = save;
    }

    public Task SaveAsync() => _save();
}
