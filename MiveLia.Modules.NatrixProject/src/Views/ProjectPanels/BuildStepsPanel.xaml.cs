/*
 * Panel code-behind exposing build step view models through a dependency property, so a parent can
 * bind or set the collection.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MiveLia.Modules.NatrixProject.ViewModels;

namespace MiveLia.Modules.NatrixProject.Views.ProjectPanels
{
    public partial class BuildStepsPanel
    {
        public ObservableCollection<BuildStepViewModel> BuildSteps
       {
               // The cast means a value of any other type reads back as null.
               get => this.GetValue(BuildStepsProperty) as ObservableCollection<BuildStepViewModel>;
               set => this.SetValue(BuildStepsProperty, value);
        }

        /// <summary>
        /// No default value is given, so BuildSteps stays null until assigned or bound.
        /// </summary>
        public static readonly DependencyProperty BuildStepsProperty =
            DependencyProperty.Register(
                nameof(BuildSteps),
                typeof(ObservableCollection<BuildStepViewModel>),
                typeof(BuildStepsPanel),
                new PropertyMetadata()
            );

        public BuildStepsPanel()
        {
            this.InitializeComponent();
        }
    }
}
