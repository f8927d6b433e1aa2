/*
 * Routes the standard Copy, Cut and Paste commands of a GraphControl to a clipboard handler. Copy
 * and cut work in two steps: the behavior asks the handler for data and writes the system
 * clipboard when the handler raises ClipboardDataAvailable, then unsubscribes. Paste takes the
 * first clipboard format the handler supports and passes the data to the handler with a canvas
 * position. Each command is enabled only when a handler is set and its matching Can flag, which
 * defaults to false, is true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Controls;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Brirotra.GraphView.Wpf.Panels;
using Point = System.Windows.Point;

namespace Brirotra.GraphView.Wpf.Behaviors
{
    public class ClipboardBehavior : Microsoft.Xaml.Behaviors.Behavior<GraphControl>
    {
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(IClipbordHandler), typeof(ClipboardBehavior),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CanCopyProperty = DependencyProperty.Register(
            nameof(CanCopy), typeof(bool), typeof(ClipboardBehavior),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CanCutProperty = DependencyProperty.Register(
            nameof(CanCut), typeof(bool), typeof(ClipboardBehavior),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CanPasteProperty = DependencyProperty.Register(
            nameof(CanPaste), typeof(bool), typeof(ClipboardBehavior),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The bindings are created once in the constructor so that OnDetaching removes the same
        /// instances it added.
        /// </summary>
        private readonly CommandBinding _copyCommandBinding;

        private readonly CommandBinding _cutCommandBinding;

        private readonly CommandBinding _pasteCommandBinding;

        public IClipbordHandler Handler
        {
            get { return (IClipbordHandler)GetValue(HandlerProperty); }
            set { SetValue(HandlerProperty, value); }
        }

        public bool CanCopy
        {
            get { return (bool)GetValue(CanCopyProperty); }
            set { SetValue(CanCopyProperty, value); }
        }

        public bool CanCut
        {
            get { return (bool)GetValue(CanCutProperty); }
            set { SetValue(CanCutProperty, value); }
        }

        public bool CanPaste
        {
            get { return (bool)GetValue(CanPasteProperty); }
            set { SetValue(CanPasteProperty, value); }
        }

        public ClipboardBehavior()
        {
            _copyCommandBinding =  new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanCopy);
            _cutCommandBinding =  new CommandBinding(ApplicationCommands.Cut, OnCut, OnCanCut);
            _pasteCommandBinding =  new CommandBinding(ApplicationCommands.Paste, OnPaste, OnCanPaste);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.CommandBindings.Add(_copyCommandBinding);
            AssociatedObject.CommandBindings.Add(_cutCommandBinding);
            AssociatedObject.CommandBindings.Add(_pasteCommandBinding);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.CommandBindings.Remove(_pasteCommandBinding);
            AssociatedObject.CommandBindings.Remove(_cutCommandBinding);
            AssociatedObject.CommandBindings.Remove(_copyCommandBinding);
            // Unsubscribing drops a copy or cut that is still waiting for data, so no clipboard
            // write happens after detaching.
            IClipbordHandler handler = Handler;
            if (handler != null)
            {
                handler.ClipboardDataAvailable -= OnClipboardDataAvailable;
            }

            base.OnDetaching();
        }

        private void OnCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Handler != null && CanCopy;
        }

        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            IClipbordHandler handler = Handler;
            if (handler != null)
            {
                // Removing before adding keeps repeated requests made before data arrives from
                // stacking handlers and writing the clipboard more than once.
                handler.ClipboardDataAvailable -= OnClipboardDataAvailable;
                handler.ClipboardDataAvailable += OnClipboardDataAvailable;
                handler.RequestClipboardData(RequestClipboardDataReason.Copy);
            }
        }

        /// <summary>
        /// The handler is one-shot: it unsubscribes after writing, so data raised without a
        /// preceding copy or cut is not seen.
        /// </summary>
        private void OnClipboardDataAvailable(ClipboardData data)
        {
            Clipboard.SetData(data.Format, data.Data);
            IClipbordHandler handler = Handler;
            if (handler != null)
            {
                handler.ClipboardDataAvailable -= OnClipboardDataAvailable;
            }
        }

        private void OnCanCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Handler != null && CanCut;
        }

        private void OnCut(object sender, ExecutedRoutedEventArgs e)
        {
            IClipbordHandler handler = Handler;
            if (handler != null)
            {
                handler.ClipboardDataAvailable -= OnClipboardDataAvailable;
                handler.ClipboardDataAvailable += OnClipboardDataAvailable;
                handler.RequestClipboardData(RequestClipboardDataReason.Cut);
            }
        }

        private void OnCanPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled only when the clipboard holds at least one format listed in the
            // handler's SupportedFormats.
            e.CanExecute = Handler != null && CanPaste &&
                           Clipboard.GetDataObject() is { } dataObject &&
                           dataObject.GetFormats().Intersect(Handler.SupportedFormats).Any();
        }

        private void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            IClipbordHandler handler = Handler;
            // Uses the first clipboard format that the handler supports, in clipboard order; if
            // that format's data is null, nothing is pasted.
            if (handler != null && Clipboard.GetDataObject() is { } dataObject &&
                dataObject.GetFormats().Intersect(handler.SupportedFormats).FirstOrDefault() is { } format &&
                dataObject.GetData(format) is { } data)
            {
                // The position defaults to (OffsetX, OffsetY). With the mouse over the canvas it
                // is the mouse position shifted back by the offsets, so a mouse at (300,200) with
                // offsets (50,20) gives (250,180).
                Point point = new Point(AssociatedObject.OffsetX, AssociatedObject.OffsetY);
                PanAndZoomCanvas canvas = AssociatedObject.CanvasLayer;
                if (canvas is { IsMouseOver: true })
                {
                    point = Mouse.GetPosition(canvas).OffsettedBy(-AssociatedObject.OffsetX, -AssociatedObject.OffsetY);
                }

                handler.Paste(new ClipboardData(format, data), point.ToViewModelPoint());
            }
        }
    }
}
