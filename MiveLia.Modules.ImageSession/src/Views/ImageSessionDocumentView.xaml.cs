/*
 * Code-behind that forwards the image's mouse events to the drawing commands of the document's
 * view model, passing the image element as the command parameter. It holds the mouse capture from
 * press to release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiveLia.Modules.ImageSession.ViewModels;

namespace MiveLia.Modules.ImageSession.Views;

/// <summary>
/// Hands the mouse on the image to the drawing commands, with the image as parameter.
/// </summary>
internal partial class ImageSessionDocumentView : UserControl
{
    public ImageSessionDocumentView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when the DataContext is no ImageSessionDocument or its ViewModel is another type; the
    /// handlers then skip the command but still capture and release the mouse.
    /// </summary>
    private ImageSessionDocumentViewModel ViewModel => (DataContext as ImageSessionDocument)?.ViewModel as ImageSessionDocumentViewModel;

    private void OnImageMouseDown(object sender, MouseButtonEventArgs e)
    {
        ViewModel?.StartDrawingCommand.Execute(sender);
        ((IInputElement)sender).CaptureMouse();
    }

    private void OnImageMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
            ViewModel?.DrawCommand.Execute(sender);
    }

    private void OnImageMouseUp(object sender, MouseButtonEventArgs e)
    {
        ViewModel?.StopDrawingCommand.Execute(sender);
        ((IInputElement)sender).ReleaseMouseCapture();
    }
}
