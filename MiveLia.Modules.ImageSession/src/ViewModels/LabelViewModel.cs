/*
 * Describes a label with its name, checked state, usage count and brush. Only UsageCount raises
 * change notifications, and the brush cannot be replaced after construction.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels;

public class LabelViewModel : BindableBase
{
    private int _usageCount;

    public LabelViewModel(string name, bool isChecked, int usageCount, SolidColorBrush color)
    {
        Name = name;
        IsChecked = isChecked;
        UsageCount = usageCount;
        Color = color;
    }

    public string Name { get; set; }

    public bool IsChecked { get; set; }

    public int UsageCount
    {
        get => _usageCount;
        set => SetProperty(ref _usageCount, value);
    }

    public SolidColorBrush Color { get; }
}
