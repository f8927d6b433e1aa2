namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// Lets undoable values raise change notification on the object that owns them.
/// </summary>
public interface IRaisePropertyChanged
{
    void RaisePropertyChanged(string propertyName);
}
