// Stand-in for Microsoft.Xaml.Behaviors.Interaction and BehaviorCollection (Microsoft.Xaml.Behaviors.Wpf package).
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The behaviors of one object: behaviors added are attached to it, behaviors removed detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> _attached = new List<Behavior>();

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// The package's collection throws when already attached to another object; this stub just
        /// replaces AssociatedObject.
        /// </summary>
        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var behavior in this)
                AttachItem(behavior);
        }

        private void AttachItem(Behavior behavior)
        {
            behavior.Attach(AssociatedObject);
            _attached.Add(behavior);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AssociatedObject == null)
                return;

            foreach (var behavior in _attached.Except(this).ToList())
            {
                behavior.Detach();
                _attached.Remove(behavior);
            }
            foreach (var behavior in this.Except(_attached).ToList())
                AttachItem(behavior);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    /// <summary>
    /// Holds the attached <c>Behaviors</c> collection.
    /// </summary>
    public static class Interaction
    {
        /// <summary>
        /// The package gives this property a change callback that detaches an old collection and
        /// attaches a new one; this stub has none, so only GetBehaviors attaches a collection.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The behaviors of the object, created and attached on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
