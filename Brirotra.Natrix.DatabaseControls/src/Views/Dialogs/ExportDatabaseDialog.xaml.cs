/*
 * Code-behind whose constructor only loads the dialog's XAML-declared content.
 */
using System.Windows.Controls;

namespace Brirotra.Natrix.DatabaseControls.Views.Dialogs;

public partial class ExportDatabaseDialog
{
    public ExportDatabaseDialog()
    {
        InitializeComponent();
    }
}
