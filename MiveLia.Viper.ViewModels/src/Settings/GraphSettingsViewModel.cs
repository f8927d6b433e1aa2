/*
 * Preferences panel that mirrors the board configuration service's boards as an observable list of
 * item view models. Service events keep the list in step: added boards are appended unless their
 * id is already listed, removed boards are dropped, and updated boards replace their item at the
 * same index. Edits to an item's Address or Port are pushed back to the service through
 * UpdateBoard. The add and delete commands only call the service and leave Items to be changed by
 * the event handlers.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Collections.Specialized;

namespace MiveLia.Viper.ViewModels.Settings
{
    public class GraphSettingsViewModel : BindableBase, IPreferencesPanel
    {
        /// <summary>
        /// Holds the board list this panel mirrors; the constructor subscribes to its added,
        /// removed and updated events.
        /// </summary>
        private readonly IStaticBoardConfigurationService _boardConfigurationService;

        public string Title => "Graph UX";

        public ImageSource Icon { get; }

        public string Key => "GraphUX:General";

        public IPreferencesService PreferencesService { get; }

        public ObservableCollection<WifiBoardConfigViewModel> Items { get; }

        public DelegateCommand<WifiBoardConfigViewModel> DeleteItemCommand { get; }
        public DelegateCommand AddItemCommand { get; }

        public GraphSettingsViewModel(IPreferencesService preferencesService,
                                      IStaticBoardConfigurationService boardConfigurationService)
        {
            PreferencesService = preferencesService;
            _boardConfigurationService = boardConfigurationService;

            Icon = Images.FromResource("IconsExtra/Network2_64x.png", "MiveLia.Wpf");
            Items = new ObservableCollection<WifiBoardConfigViewModel>();
            DeleteItemCommand = new DelegateCommand<WifiBoardConfigViewModel>(ExecuteDeleteItem);
            AddItemCommand = new DelegateCommand(ExecuteAddItem);

            // Loading runs before the CollectionChanged handler is attached, so the initial items
            // get their PropertyChanged subscription only from LoadItemsFromBoardService.
            LoadItemsFromBoardService();
            Items.CollectionChanged += Items_CollectionChanged;

            _boardConfigurationService.BoardAdded += BoardConfigurationService_BoardAdded;
            _boardConfigurationService.BoardRemoved += BoardConfigurationService_BoardRemoved;
            _boardConfigurationService.BoardUpdated += BoardConfigurationService_BoardUpdated;
        }

        private void LoadItemsFromBoardService()
        {
            foreach (var boardConfig in _boardConfigurationService.Boards)
            {
                var viewModel = WifiBoardConfigViewModel.FromConfig(boardConfig);
                viewModel.PropertyChanged += Item_PropertyChanged;
                Items.Add(viewModel);
            }
        }

        private void BoardConfigurationService_BoardAdded(object sender, WifiBoardConfig board)
        {
            // Matching by Id, not by reference, keeps a board that is already listed from
            // appearing twice.
            if (Items.Any(i => i.Id == board.Id))
                return; // Avoid duplicate addition

            var viewModel = WifiBoardConfigViewModel.FromConfig(board);
            viewModel.PropertyChanged += Item_PropertyChanged;
            Items.Add(viewModel);
        }

        private void BoardConfigurationService_BoardRemoved(object sender, WifiBoardConfig board)
        {
            // An Id that is not in the list is ignored.
            var viewModel = Items.FirstOrDefault(i => i.Id == board.Id);
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= Item_PropertyChanged;
                Items.Remove(viewModel);
            }
        }

        private void BoardConfigurationService_BoardUpdated(object sender, WifiBoardConfig board)
        {
            var viewModel = Items.FirstOrDefault(i => i.Id == board.Id);
            if (viewModel == null)
                return;

            // The index is captured so the new item lands at the same position; setting the
            // ObservableCollection indexer raises a single Replace change instead of a remove
            // followed by an add.
            int viewModelIndex = Items.IndexOf(viewModel);

            // Detaching the old item stops its later property changes from reaching the service.
            viewModel.PropertyChanged -= Item_PropertyChanged;

            var v = WifiBoardConfigViewModel.FromConfig(board);
            v.PropertyChanged += Item_PropertyChanged;

            Items[viewModelIndex] = v;
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions in step with whatever is added to or removed from
        /// Items, including a Replace, which reports both new and old items.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // React to new items
            if (e.NewItems != null)
            {
                foreach (WifiBoardConfigViewModel item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            // React to removed items
            if (e.OldItems != null)
            {
                foreach (WifiBoardConfigViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property other than Address or Port is ignored; for those two, the item's current
        /// Id, Address and Port are sent together.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as WifiBoardConfigViewModel;
            if (viewModel == null)
                return;

            // React to changes in address or port
            if (e.PropertyName == nameof(WifiBoardConfigViewModel.Address) ||
                e.PropertyName == nameof(WifiBoardConfigViewModel.Port))
            {
                _boardConfigurationService.UpdateBoard(viewModel.Id, viewModel.Address, viewModel.Port);
            }
        }

        /// <summary>
        /// A null command parameter does nothing; the item is not removed from Items here.
        /// </summary>
        private void ExecuteDeleteItem(WifiBoardConfigViewModel item)
        {
            if (item != null)
            {
                _boardConfigurationService.RemoveBoard(item.Id);
            }
        }

        private void ExecuteAddItem()
        {
            // The new item supplies only its default Address and Port; it is never added to Items
            // itself.
            var newItem = new WifiBoardConfigViewModel();
            _boardConfigurationService.AddBoard(newItem.Address, newItem.Port);
        }
    }
}
