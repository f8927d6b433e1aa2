/*
 * Code-behind for the step that removes duplicate sessions. It exposes the
 * RemoveDuplicateSessionsStep through a ViewModel dependency property. When the list selection
 * changes, it passes the selected item's collection of duplicates to that view model as
 * ActiveDuplicateSessions.
 */
using System.Collections.ObjectModel;
using System.Windows;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

using UserControl = System.Windows.Controls.UserControl;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using ListBoxItem = System.Windows.Controls.ListBoxItem;

namespace MiveLia.Modules.DataImport.Views.DataImportSteps
{
    internal partial class RemoveDuplicateSessionsStepView : UserControl
    {
        /// <summary>
        /// The default is null, so ViewModel must be set before a selection change reaches the
        /// handler below.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel),
                                                                                                  typeof(RemoveDuplicateSessionsStep),
                                                                                                  typeof(RemoveDuplicateSessionsStepView),
                                                                                                  new PropertyMetadata(null));
        public RemoveDuplicateSessionsStep ViewModel
        {
            get => (RemoveDuplicateSessionsStep)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public RemoveDuplicateSessionsStepView()
        {
            InitializeComponent();
        }

        private void ActiveDuplicateSessionsChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is used. A pure deselection adds nothing, so it
            // yields null and the handler returns early. Items are expected to be ListBoxItem
            // containers.
            var item = e.AddedItems.Count > 0 ? e.AddedItems[0] as ListBoxItem : null;
            // If there is no item, or its DataContext is anything other than a collection of
            // DuplicateSession, the view model's current group is left unchanged.
            if (item?.DataContext is not ObservableCollection<DuplicateSession> activeDuplicateSessions)
                return;

            ViewModel.ActiveDuplicateSessions = activeDuplicateSessions;
        }
    }
}
