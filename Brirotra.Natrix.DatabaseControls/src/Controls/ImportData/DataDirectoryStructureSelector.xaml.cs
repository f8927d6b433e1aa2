/*
 * Code-behind for a user control that exposes one DataDirectoryStructure dependency property for
 * its markup to bind, defaulting to DataDirectoryStructure.Flat; apart from loading the XAML in
 * the constructor, it adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.Controls.ImportData;

public partial class DataDirectoryStructureSelector : UserControl
{
    public static readonly DependencyProperty DataDirectoryStructureProperty = DependencyProperty.Register(
        nameof(DataDirectoryStructure),
        typeof(DataDirectoryStructure),
        typeof(DataDirectoryStructureSelector),
        new PropertyMetadata(DataDirectoryStructure.Flat));

    public DataDirectoryStructure DataDirectoryStructure
    {
        get => (DataDirectoryStructure)GetValue(DataDirectoryStructureProperty);
        set => SetValue(DataDirectoryStructureProperty, value);
    }

    public DataDirectoryStructureSelector()
    {
        InitializeComponent();
    }
}
