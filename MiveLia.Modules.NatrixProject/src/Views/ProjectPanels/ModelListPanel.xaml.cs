using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Brirotra.Natrix.Project;
using Drarelix;
using MiveLia.Modules.NatrixProject.ViewModels.Documents;
using MiveLia.Shell.Api;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.NatrixProject.Views.ProjectPanels
{
    /// <summary>
    /// Interaction logic for ModelListPanel.xaml
    /// </summary>
    public partial class ModelListPanel : UserControl
    {
        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(ProjectDocumentViewModel), typeof(ModelListPanel));

        public ProjectDocumentViewModel Project
        {
            get { return (ProjectDocumentViewModel)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        /// <summary>
        /// The metadata default is Classification, and WPF calls OnProjectTypeChanged only when the value
        /// actually changes, so a panel that stays Classification keeps the visibilities set in its XAML.
        /// </summary>
        public static readonly DependencyProperty ProjectTypeProperty =
            DependencyProperty.Register("ProjectType", typeof(ProjectType), typeof(ModelListPanel), new PropertyMetadata(ProjectType.Classification, OnProjectTypeChanged));

        public ProjectType ProjectType
        {
            get { return (ProjectType)GetValue(ProjectTypeProperty); }
            set { SetValue(ProjectTypeProperty, value); }
        }

        /// <summary>
        /// Static callback required by WPF; it forwards to the owning panel instance.
        /// </summary>
        private static void OnProjectTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ModelListPanel)d).OnProjectTypeChanged();
        }

        private void OnProjectTypeChanged()
        {
            UpdatePanelVisibility();
        }

        private void UpdatePanelVisibility()
        {
            // Object-detection image projects swap the model grid for the YoloModel settings and
            // hide the three buttons. Every other type gets the reverse, so each branch must set
            // all five elements.
            if (ProjectType == ProjectType.ObjectDetection)
            {
                ModelList.Visibility = Visibility.Collapsed;
                YoloModel.Visibility = Visibility.Visible;
                ShowModelButton.Visibility = Visibility.Collapsed;
                CreateEmptyButton.Visibility = Visibility.Collapsed;
                ImportArchitectureButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ModelList.Visibility = Visibility.Visible;
                YoloModel.Visibility = Visibility.Collapsed;
                ShowModelButton.Visibility = Visibility.Visible;
                CreateEmptyButton.Visibility = Visibility.Visible;
                ImportArchitectureButton.Visibility = Visibility.Visible;
            }
        }

        public ModelListPanel()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Help links open in the system browser instead of navigating inside the hosting
            // window.
            SystemBrowserHelper.OpenBrowser(e.Uri.ToString());
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Force focus to the grid after column widgets have been changed and
            // stolen the focus. This prevents a DataGrid bug where the cell editor
            // doesn't get focused.
            System.Windows.Input.FocusManager.SetFocusedElement(Window.GetWindow(_modelListGrid), _modelListGrid);
        }
    }
}
