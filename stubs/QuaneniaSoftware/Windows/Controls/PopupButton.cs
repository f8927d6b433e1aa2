// Stand-in for QuaneniaSoftware.Windows.Controls.PopupButton (a button that opens a popup).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls
{
    public enum PopupButtonDisplayMode
    {
        Merged,
        Split,
        PopupOnly,
    }

    /// <summary>
    /// A button that shows PopupContent, laid out by PopupContentTemplate, in a popup below it.
    /// </summary>
    public class PopupButton : Button
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupButton), new PropertyMetadata(false, OnIsPopupOpenChanged));

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            nameof(PopupContent), typeof(object), typeof(PopupButton));

        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(
            nameof(PopupContentTemplate), typeof(DataTemplate), typeof(PopupButton));

        private readonly Popup _popup;

        public PopupButtonDisplayMode DisplayMode { get; set; }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public DataTemplate PopupContentTemplate
        {
            get => (DataTemplate)GetValue(PopupContentTemplateProperty);
            set => SetValue(PopupContentTemplateProperty, value);
        }

        public event System.EventHandler<CancelRoutedEventArgs> PopupOpening;

        public PopupButton()
        {
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding(nameof(PopupContent)) { Source = this });
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new System.Windows.Data.Binding(nameof(PopupContentTemplate)) { Source = this });
            _popup = new Popup { PlacementTarget = this, StaysOpen = false, Child = new Border { Child = presenter, Background = System.Windows.SystemColors.WindowBrush } };
            _popup.Closed += (s, e) => IsPopupOpen = false;
        }

        protected override void OnClick()
        {
            base.OnClick();
            var args = new CancelRoutedEventArgs();
            PopupOpening?.Invoke(this, args);
            if (!args.Cancel)
            {
                IsPopupOpen = true;
            }
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((PopupButton)d)._popup.IsOpen = (bool)e.NewValue;
    }
}
