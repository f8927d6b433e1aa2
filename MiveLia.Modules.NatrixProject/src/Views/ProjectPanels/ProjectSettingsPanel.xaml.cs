/*
 * Code-behind for a panel user control that exposes a bindable Project property carrying the
 * project document view model.
 */
using System.Windows;
using System.Windows.Controls;
using MiveLia.Modules.NatrixProject.ViewModels.Documents;

namespace MiveLia.Modules.NatrixProject.Views.ProjectPanels
{
    /// <summary>
    /// Interaction logic for ProjectSettingsPanel.xaml
    /// </summary>
    public partial class ProjectSettingsPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null and this code-behind runs nothing
        /// when the value changes.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(ProjectDocumentViewModel), typeof(ProjectSettingsPanel));

        public ProjectDocumentViewModel Project
        {
            // SetValue refuses values that are not of the registered type.
            get { return (ProjectDocumentViewModel)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public ProjectSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
