/*
 * Code-behind for a WPF dialog; its constructor only loads the content declared in the matching
 * XAML.
 */
using System.Windows.Controls;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs.Augmentation;

public partial class AddBackgroundSoundAugmentationDialog
{
    public AddBackgroundSoundAugmentationDialog()
    {
        InitializeComponent();
    }
}
