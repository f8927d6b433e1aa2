/*
 * Code-behind for the review step of the import wizard. A ViewModel dependency property holds the
 * DataImportReviewStep that the XAML binds to, and a button click hands control to that step
 * through its Activate method.
 */
using MiveLia.Modules.DataImport.ViewModels.DataImportSteps;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataImport.Views.DataImportSteps
{
    internal partial class DataImportReviewStepView
    {
        /// <summary>
        /// Registered with a null default, so bindings see no step until a caller or binding sets
        /// ViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel),
                                                                                                  typeof(DataImportReviewStep),
                                                                                                  typeof(DataImportReviewStepView),
                                                                                                  new PropertyMetadata(null));
        internal DataImportReviewStep ViewModel
        {
            get => (DataImportReviewStep)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public DataImportReviewStepView()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Relies on ViewModel having been set before any click, since the property starts out
            // null.
            ViewModel.Activate();
        }
    }
}
