using System.Windows.Controls;
using MiveLia.Modules.DataConversion.ViewModels.Dialogs;
using System.Windows;

namespace MiveLia.Modules.DataConversion.Views.Panels;

/// <summary>
/// Interaction logic for CsvColumnsSelector.xaml
/// </summary>
public partial class CsvColumnsSelector : UserControl
{
    /// <summary>
    /// Identifies the <see cref="ViewModel"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel",
        typeof(ConvertDataViewModel),
        typeof(CsvColumnsSelector)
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
    /// Initializes a new instance of the <see cref="CsvColumnsSelector"/> class.
    /// </summary>
    public CsvColumnsSelector()
    {
        InitializeComponent();
    }
}
