// Stand-in for Prism.Commands.DelegateCommandBase (Prism.Core package).
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Base of the delegate commands: raises CanExecuteChanged on the thread that created the
    /// command, also when an observed property changes.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly HashSet<string> _observedPropertiesExpressions = new HashSet<string>();

        protected DelegateCommandBase()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        public virtual event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;

            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler.Invoke(this, EventArgs.Empty), null);
            else
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tells the bound controls to ask <see cref="ICommand.CanExecute"/> again.
        /// </summary>
        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>
        /// Raises CanExecuteChanged whenever the property named by the expression changes; each
        /// expression is observed once.
        /// </summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (!_observedPropertiesExpressions.Add(propertyExpression.ToString()))
                throw new ArgumentException($"{propertyExpression} is already being observed.", nameof(propertyExpression));

            PropertyObserver.Observes(propertyExpression.Body, RaiseCanExecuteChanged);
        }

        /// <summary>
        /// Follows a chain of member accesses such as <c>() => A.B</c> and calls the action when any
        /// link of the chain changes.
        /// </summary>
        private sealed class PropertyObserver
        {
            private readonly System.Reflection.PropertyInfo _property;
            private readonly Action _action;
            private INotifyPropertyChanged _owner;
            private PropertyObserver _nextNode;

            private PropertyObserver(System.Reflection.PropertyInfo property, Action action)
            {
                _property = property;
                _action = action;
            }

            public static void Observes(Expression body, Action action)
            {
                var properties = new Stack<System.Reflection.PropertyInfo>();
                var expression = body;
                while (expression is MemberExpression { Member: System.Reflection.PropertyInfo property } member)
                {
                    properties.Push(property);
                    expression = member.Expression;
                }

                if (properties.Count == 0)
                    throw new NotSupportedException("Only property expressions are supported.");

                // The root is the object before the first property: a captured variable or 'this'.
                var root = expression == null ? null : Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
                PropertyObserver first = null, last = null;
                foreach (var property in properties)
                {
                    var node = new PropertyObserver(property, action);
                    if (first == null) first = node; else last._nextNode = node;
                    last = node;
                }

                first.Attach(root);
            }

            private void Attach(object owner)
            {
                if (_owner != null)
                    _owner.PropertyChanged -= OnPropertyChanged;

                _owner = owner as INotifyPropertyChanged;
                if (_owner != null)
                    _owner.PropertyChanged += OnPropertyChanged;

                _nextNode?.Attach(GetValue(owner));
            }

            private object GetValue(object owner)
            {
                return owner == null ? null : _property.GetValue(owner);
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _property.Name)
                    return;

                _nextNode?.Attach(GetValue(sender));
                _action();
            }
        }
    }
}
