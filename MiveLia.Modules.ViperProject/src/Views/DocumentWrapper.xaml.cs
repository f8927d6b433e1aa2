/*
 * User control that hosts one document view. ContentProperty sends child content written in XAML
 * into View, a dependency property that can be bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ViperProject.Views
{
    /// <summary>
    /// Interaction logic for DocumentWrapper.xaml
    /// </summary>
    [System.Windows.Markup.ContentProperty("View")]
    public partial class DocumentWrapper : UserControl
    {
        /// <summary>
        /// Defaults to null, so nothing shows until View is set.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
                DependencyProperty.Register(
                    "View",
                    typeof(object),
                    typeof(DocumentWrapper),
                    new FrameworkPropertyMetadata(null));

        public DocumentWrapper()
        {
            InitializeComponent();
        }

        public object View
        {
            get
            {
                return this.GetValue(ViewProperty);
            }

            set
            {
                this.SetValue(ViewProperty, value);
            }
        }
    }
}
