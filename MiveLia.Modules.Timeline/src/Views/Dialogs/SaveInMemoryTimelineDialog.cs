/*
 * Code-behind for a dialog control that only loads its XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Views.Dialogs;

public partial class SaveInMemoryTimelineDialog : UserControl
{
    public SaveInMemoryTimelineDialog()
    {
        InitializeComponent();
    }
}
