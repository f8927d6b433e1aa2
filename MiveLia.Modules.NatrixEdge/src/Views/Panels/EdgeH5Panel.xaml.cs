/*
 * Code-behind for a panel that exposes an EdgeViewModel as a bindable Edge dependency property. It
 * opens hyperlinks with the system's default handler and, if that fails, replaces the link with
 * plain text showing the address.
 */
using MiveLia.Modules.NatrixEdge.ViewModels.Panels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for EdgeH5Panel.xaml
    /// </summary>
    internal partial class EdgeH5Panel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Edge is null until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty EdgeProperty =
            DependencyProperty.Register("Edge", typeof(EdgeViewModel), typeof(EdgeH5Panel));

        public EdgeViewModel Edge
        {
            get { return (EdgeViewModel)GetValue(EdgeProperty); }
            set { SetValue(EdgeProperty, value); }
        }

        public EdgeH5Panel()
        {
            InitializeComponent();
        }

        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {

                // UseShellExecute lets the shell choose the registered handler for the URI, such
                // as the default browser.
                var psi = new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                };

                Process.Start(psi);

                e.Handled = true;
            }
            catch (Exception)
            {
                // On any failure the link is disabled and its text is rewritten to show the
                // address, so the user can still reach it by hand.
                _docLink.IsEnabled = false;
                _linkTextBlock.Inlines.Clear();
                _linkTextBlock.Text = "Failed to open browser. Please visit " + e.Uri.AbsoluteUri + ".";
            }
        }
    }
}
