/*
 * Code-behind for the new-track dialog: clicking a template's element makes its bound
 * TrackTemplate the view model's selection and then runs the OK command, so one click picks and
 * confirms.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.ViewModels.Dialogs;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.Timeline.Views.Dialogs;

internal partial class NewTrackBrowserDialog
{
    public NewTrackBrowserDialog()
    {
        InitializeComponent();
    }

    private void TrackTemplateMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement view && view.DataContext is TrackTemplate context && DataContext is NewTrackBrowserDialogViewModel vm)
        {
            vm.SelectedTemplate = context;
            vm.OkButtonCommand.Execute();
        }
    }
}
