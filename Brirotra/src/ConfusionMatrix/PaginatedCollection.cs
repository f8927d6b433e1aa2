/*
 * Keeps every item in allItems and shows only one page of it through the observable collection
 * itself, so bound views get change notifications when the page is reloaded. Callers fill allItems
 * and call LoadPage; later edits to allItems appear only after the next LoadPage, NextPage or
 * PreviousPage.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace Brirotra.ConfusionMatrix
{
    public class PaginatedCollection<T> : ObservableCollection<T>
    {
        public List<T> allItems;
        private int currentPage = 0;
        public int itemsPerPage = 5;

        public PaginatedCollection(int pageSize = 10)
        {
            this.itemsPerPage = pageSize;
            allItems = new List<T>();
        }

        public void LoadPage()
        {
            this.Clear();
            foreach (var item in allItems.Skip(currentPage * itemsPerPage).Take(itemsPerPage))
                this.Insert(this.Count, item);
        }

        public void NextPage()
        {
            // Moves only when the next page would start before the end, e.g. with 10 per page and
            // 25 items, pages 0 to 2 exist and from page 2 the check 30 < 25 fails.
            if ((currentPage + 1) * itemsPerPage < allItems.Count)
            {
                currentPage++;
                LoadPage();
            }
        }

        public void PreviousPage()
        {
            if (currentPage > 0)
            {
                currentPage--;
                LoadPage();
            }
        }
    }
}
