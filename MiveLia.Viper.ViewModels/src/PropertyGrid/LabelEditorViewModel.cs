/*
 * Holds a label's name and color as plain settable values, with no change notification.
 */
using System.Drawing;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class LabelEditorViewModel
{
    public Color LabelColor { get; set; }
    public string Name { get; set; }

    public LabelEditorViewModel(string name, Color labelColor)
    {
        Name = name;
        LabelColor = labelColor;
    }
}
