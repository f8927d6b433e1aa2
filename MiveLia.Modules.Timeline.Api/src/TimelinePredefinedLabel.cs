using System.Windows.Input;
using Prism.Mvvm;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Represents a single predefined label belonging to a project.
    /// </summary>
    public class TimelinePredefinedLabel : BindableBase
    {
        private bool _isActive;

        /// <summary>
        /// Gets the name of the label, which is not used for anything.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets whether the label is currently depressed (for use by manual labelers)
        /// </summary>
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }

        /// <summary>
        /// Gets the shortcut key that a manual labeling system should use for this label
        /// </summary>
        public Key? KeyShortcut { get; }

        public string KeyShortcutString { get; }

        /// <summary>
        /// The index is zero-based. Indexes 0–8 map to keys 1–9, index 9 maps to 0, and higher
        /// indexes get a null key and a null string.
        /// </summary>
        public TimelinePredefinedLabel(string name, int index)
        {
            Name = name;
            KeyShortcut = GetKeyFromIndex(index);
            // Keep this in step with GetKeyFromIndex; for example, index 4 gives "5" and Key.D5.
            KeyShortcutString = (index < 9) ? (index + 1).ToString() :
                (index == 9) ? "0" : null;
        }
        private Key? GetKeyFromIndex(int index)
        {
            // This relies on Key.D1 to Key.D9 being consecutive enum values, so D1 + 4 is D5.
            if (index < 9)
                return (Key)((int)Key.D1 + index);
            else if (index == 9)
                return Key.D0;
            else
                return null;
        }
    }
}
