/*
 * Holds one CSV header name and whether the user selected it.
 */
namespace MiveLia.Modules.DataConversion.ViewModels.Dialogs;

public class CsvColumn
{
    public string Name { get; set; } = "";
    public bool IsSelected { get; set; }

    public override string ToString()
    {
        return Name;
    }
}
