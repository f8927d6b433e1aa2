using System.Windows;
using System.Windows.Controls;
using Brirotra.GraphView.Api;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Represents a container for a connection, shown through the graph control's connection template.
	/// </summary>
	public class ConnectionContainer : ContentControl
	{
		static ConnectionContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionContainer), new FrameworkPropertyMetadata(typeof(ConnectionContainer)));
		}

		/// <summary>
		/// Gets or sets the connection that is associated with this <see cref="ConnectionContainer" />.
		/// </summary>
		public IConnectionViewModel Connection
		{
			get { return GetValue(ContentProperty) as IConnectionViewModel; }
			set { SetValue(ContentProperty, value); }
		}
	}
}
