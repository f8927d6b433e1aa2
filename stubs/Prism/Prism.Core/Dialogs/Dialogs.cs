// Stand-in for Prism.Dialogs (Prism 9 packages): the dialog contracts, without WPF types.
using Prism.Common;

namespace Prism.Dialogs
{
    /// <summary>
    /// The buttons a dialog can close with.
    /// </summary>
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Values handed to a dialog and back from it.
    /// </summary>
    public interface IDialogParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        IEnumerable<string> Keys { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        IEnumerable<T> GetValues<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    /// <summary>
    /// How a dialog was closed.
    /// </summary>
    public interface IDialogResult
    {
        Exception Exception { get; }
        IDialogParameters Parameters { get; }
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult()
        {
        }

        public DialogResult(ButtonResult result)
        {
            Result = result;
        }

        public Exception Exception { get; set; }

        public IDialogParameters Parameters { get; set; } = new DialogParameters();

        public ButtonResult Result { get; set; } = ButtonResult.None;
    }

    /// <summary>
    /// A view model shown as a dialog.
    /// </summary>
    public interface IDialogAware
    {
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        DialogCloseListener RequestClose { get; }
    }

    /// <summary>
    /// What a dialog view model invokes to close its dialog; the dialog service supplies it.
    /// </summary>
    public readonly struct DialogCloseListener
    {
        private readonly Action<IDialogResult> _callback;

        public DialogCloseListener(Action<IDialogResult> callback)
        {
            _callback = callback;
        }

        public bool IsInitialized => _callback != null;

        public void Invoke() => Invoke(ButtonResult.None);

        public void Invoke(ButtonResult result) => Invoke(new DialogParameters(), result);

        public void Invoke(IDialogParameters parameters, ButtonResult result)
            => Invoke(new DialogResult(result) { Parameters = parameters });

        public void Invoke(IDialogResult result) => _callback?.Invoke(result);
    }

    public static class DialogUtilities
    {
        /// <summary>
        /// Gives the dialog's get-only <see cref="IDialogAware.RequestClose"/> a listener that calls
        /// <paramref name="callback"/>.
        /// </summary>
        public static void InitializeListener(IDialogAware dialogAware, Action<IDialogResult> callback)
        {
            var listener = new DialogCloseListener(callback);
            for (var type = dialogAware.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(nameof(IDialogAware.RequestClose),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (property == null)
                    continue;
                if (property.CanWrite)
                {
                    property.SetValue(dialogAware, listener);
                    return;
                }
                var field = type.GetField($"<{property.Name}>k__BackingField",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(dialogAware, listener);
                    return;
                }
            }
            throw new InvalidOperationException($"{dialogAware.GetType()} has no settable RequestClose.");
        }
    }

    /// <summary>
    /// Shows registered dialogs by name.
    /// </summary>
    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }
}
