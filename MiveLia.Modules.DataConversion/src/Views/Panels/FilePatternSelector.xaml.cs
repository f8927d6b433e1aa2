using System.Windows.Controls;
using MiveLia.Modules.DataConversion.ViewModels.Dialogs;
using System.Windows;

namespace MiveLia.Modules.DataConversion.Views.Panels;

/// <summary>
/// Interaction logic for FilePatternSelector.xaml
/// </summary>
public partial class FilePatternSelector : UserControl
{
    /// <summary>
    /// Identifies the <see cref="ViewModel"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel",
        typeof(ConvertDataViewModel),
        typeof(FilePatternSelector)
    );  

    /// <summary>
    /// Typed as the wizard view model so the bindings in this panel can reach its members through
    /// the ViewModel path set by the dialog.
    /// </summary>
    internal ConvertDataViewModel ViewModel
    {
        // The cast assumes only a ConvertDataViewModel or null is ever stored; the property is
        // registered with that type.
        get { return (ConvertDataViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FilePatternSelector"/> class.
    /// </summary>
    public FilePatternSelector()
    {
        InitializeComponent();
    }
}
