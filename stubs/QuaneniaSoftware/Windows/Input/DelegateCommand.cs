// Stand-in for QuaneniaSoftware.Windows.Input.DelegateCommand<T> (the suite's command type).
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Input
{
    /// <summary>
    /// A command that runs a delegate with its parameter; always executable.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}
