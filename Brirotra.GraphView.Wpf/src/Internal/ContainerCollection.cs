using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Brirotra.GraphView.Wpf.Internal
{
	/// <summary>
	/// The node and connection containers shown by a graph control, in one list.
	/// </summary>
	internal class ContainerCollection : ObservableCollection<UIElement>
	{
		/// <summary>
		/// Removes the given containers, then adds the new ones.
		/// </summary>
		public void Update(IEnumerable<UIElement> added, IEnumerable<UIElement> removed)
		{
			foreach (var element in removed)
			{
				Remove(element);
			}

			foreach (var element in added)
			{
				Add(element);
			}
		}
	}
}
