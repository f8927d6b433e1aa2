namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// An in-process clipboard holding object references (not copies) for cut, copy and paste.
/// </summary>
public static class RefClipboard
{
    private static object _data;

    public static event EventHandler DataChanged;

    public static object GetDataObject() => _data;

    public static void SetDataObject(object data)
    {
        _data = data;
        DataChanged?.Invoke(null, EventArgs.Empty);
    }
}
