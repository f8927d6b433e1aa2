/*
 * Code-behind for the step where the user picks which kind of data to import. It only holds the
 * SelectDataImportDataTypeStep in a ViewModel dependency property for the XAML to bind against,
 * and it has no event handlers of its own.
 */
using MiveLia.Modules.DataImport.ViewModels.DataImportSteps;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.DataImport.Views.DataImportSteps
{
    internal partial class SelectDataImportDataTypeStepView
    {
        /// <summary>
        /// The default is null, so bindings see no step until ViewModel is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel),
                                                                                                  typeof(SelectDataImportDataTypeStep),
                                                                                                  typeof(SelectDataImportDataTypeStepView),
                                                                                                  new PropertyMetadata(null));
        internal SelectDataImportDataTypeStep ViewModel
        {
            get => (SelectDataImportDataTypeStep)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public SelectDataImportDataTypeStepView()
        {
            InitializeComponent();
        }
    }
}
