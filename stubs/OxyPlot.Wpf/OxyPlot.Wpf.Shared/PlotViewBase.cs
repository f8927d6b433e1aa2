// Stand-in for OxyPlot.Wpf.PlotViewBase (OxyPlot.Wpf.Shared package): draws the model as a bitmap
// made by OxyPlot.SkiaSharp, and passes mouse and keyboard input to the controller.
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/> and lets its controller handle input.
    /// </summary>
    public abstract class PlotViewBase : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotViewBase), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(IPlotController), typeof(PlotViewBase), new PropertyMetadata(null));

        private IPlotController _defaultController;
        private OxyRect? _zoomRectangle;
        private TrackerHitResult _tracker;

        protected PlotViewBase()
        {
            Focusable = true;
            Background = Brushes.Transparent;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        public PlotModel ActualModel => Model;

        public IPlotController ActualController => Controller ?? (_defaultController ??= new PlotController());

        Model IView.ActualModel => ActualModel;

        IController IView.ActualController => ActualController;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotViewBase)d;
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(view);
            view.InvalidatePlot();
        }

        /// <summary>
        /// Redraws the plot; the model's data is updated when drawn in any case.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            // The updateData argument is ignored here. OxyPlot's PlotViewBase passes it on to the
            // model's Update, so there a false value leaves the data as it was.
            if (Dispatcher.CheckAccess())
                InvalidateVisual();
            else
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));

            var model = ActualModel;
            var width = (int)ActualWidth;
            var height = (int)ActualHeight;
            if (model == null || width <= 0 || height <= 0)
                return;

            using (var stream = new MemoryStream())
            {
                OxyPlot.SkiaSharp.PngExporter.Export(model, stream, width, height, 96);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                drawingContext.DrawImage(image, new Rect(0, 0, width, height));
            }

            // A fixed translucent yellow box with a black outline; OxyPlot.Wpf draws the zoom
            // rectangle through a templated control instead.
            if (_zoomRectangle is OxyRect zoom)
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0x00)), new Pen(Brushes.Black, 1),
                    new Rect(zoom.Left, zoom.Top, zoom.Width, zoom.Height));

            // The tracker is a plain box with the hit text, placed 8 pixels right of and below the
            // hit point. OxyPlot.Wpf shows it through a templated tracker control, and this stub
            // has no tracker template to set.
            if (_tracker != null)
            {
                var text = new FormattedText(_tracker.Text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection,
                    new Typeface("Segoe UI"), 12, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                var origin = new Point(_tracker.Position.X + 8, _tracker.Position.Y + 8);
                drawingContext.DrawRectangle(Brushes.LightYellow, new Pen(Brushes.Gray, 1), new Rect(origin, new Size(text.Width + 8, text.Height + 4)));
                drawingContext.DrawText(text, new Point(origin.X + 4, origin.Y + 2));
            }
        }

        public void HideTracker()
        {
            _tracker = null;
            InvalidateVisual();
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            _tracker = trackerHitResult;
            InvalidateVisual();
        }

        public void HideZoomRectangle()
        {
            _zoomRectangle = null;
            InvalidateVisual();
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
            _zoomRectangle = rectangle;
            InvalidateVisual();
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType)
        {
            // These cursors are fixed here, while OxyPlot's PlotViewBase takes them from its pan
            // and zoom cursor properties, which this stub lacks.
            Cursor = cursorType switch
            {
                CursorType.Pan => Cursors.Hand,
                CursorType.ZoomRectangle => Cursors.SizeNWSE,
                CursorType.ZoomHorizontal => Cursors.SizeWE,
                CursorType.ZoomVertical => Cursors.SizeNS,
                _ => Cursors.Arrow
            };
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled)
                return;
            Focus();
            CaptureMouse();
            e.Handled = ActualController.HandleMouseDown(this, e.ToMouseDownEventArgs(this));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!e.Handled)
                e.Handled = ActualController.HandleMouseMove(this, e.ToMouseEventArgs(this));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled)
                return;
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, e.ToMouseReleasedEventArgs(this));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (!e.Handled)
                e.Handled = ActualController.HandleMouseEnter(this, e.ToMouseEventArgs(this));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (!e.Handled)
                e.Handled = ActualController.HandleMouseLeave(this, e.ToMouseEventArgs(this));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled)
                e.Handled = ActualController.HandleMouseWheel(this, e.ToMouseWheelEventArgs(this));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
                e.Handled = ActualController.HandleKeyDown(this, new OxyKeyEventArgs { Key = e.Key.Convert(), ModifierKeys = ConverterExtensions.GetModifiers() });
        }
    }
}
