/*
 * Gives each tree node a name and a view of its sessions, sorted by name, for the tree to bind to.
 * One constructor shows every given child. The other wraps a session collection and filters out
 * child sessions, so sessions derived from an original do not appear at the top level.
 */
using Brirotra.Natrix.DatabaseControls.ViewModels.Collections;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    public class SessionTreeNode : BindableBase
    {
        private string _name;
        public string Name
        {
            get => _name;
            protected set => SetProperty(ref _name, value);
        }

        public ObservableCollection<SessionViewModel> Children { get; }
        public CollectionViewSource FilteredChildren { get; }

        public SessionTreeNode(ObservableCollection<SessionViewModel> children)
        {
            // A null argument becomes an empty collection, so Children is never null after this
            // constructor.
            Children = children ?? new ObservableCollection<SessionViewModel>();

            var filteredChildren = new CollectionViewSource
            {
                Source = Children
            };                    
            filteredChildren.SortDescriptions.Add(new SortDescription(nameof(Name), ListSortDirection.Ascending));

            this.FilteredChildren = filteredChildren;
        }

        public SessionTreeNode(SessionCollection children)
        {
            var filteredChildren = new CollectionViewSource
            {
                Source = children
            };
            filteredChildren.SortDescriptions.Add(new SortDescription(nameof(Name), ListSortDirection.Ascending));


            this.FilteredChildren = filteredChildren;
            this.FilteredChildren.Filter += TopLevelChildrenFilter;
        }

        /// <summary>
        /// Items that are not sessions are dropped, and a session stays only while IsChildSession
        /// is false. The check runs as items enter the view or when the view is refreshed.
        /// </summary>
        private void TopLevelChildrenFilter(object sender, FilterEventArgs e)
        {
            if (e.Item is not SessionViewModel session)
            {
                e.Accepted = false;
                return;
            }

            e.Accepted = !session.IsChildSession;
        }
    }
}
