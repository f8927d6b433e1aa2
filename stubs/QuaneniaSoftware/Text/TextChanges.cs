// Stand-in for the line terminators, text changes and range tracking of QuaneniaSoftware.Text (the suite's text framework).
using System;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// The characters that end a line.
    /// </summary>
    public enum LineTerminator
    {
        CarriageReturnNewline,
        Newline,
        CarriageReturn,
    }

    /// <summary>
    /// How a range follows the changes of its text.
    /// </summary>
    public enum TextRangeTrackingModes
    {
        Default,
    }

    /// <summary>
    /// The kind of a text change.
    /// </summary>
    public interface ITextChangeType
    {
        string Key { get; }
    }

    /// <summary>
    /// The kinds of text change.
    /// </summary>
    public static class TextChangeTypes
    {
        public static readonly ITextChangeType AutoReplace = new TextChangeType("AutoReplace");

        private sealed class TextChangeType : ITextChangeType
        {
            public TextChangeType(string key)
            {
                Key = key;
            }

            public string Key { get; }
        }
    }

    /// <summary>
    /// Options of a text change.
    /// </summary>
    public class TextChangeOptions
    {
        public bool RetainSelection { get; set; }
    }

    /// <summary>
    /// A change of a document's text.
    /// </summary>
    public interface ITextChange
    {
        object Source { get; }

        void Apply();

        void SetText(string text, bool retainSelection);
    }

    /// <summary>
    /// Event data of a change of a document's text.
    /// </summary>
    public class TextSnapshotChangedEventArgs : EventArgs
    {
    }

    public partial interface ITextSnapshot
    {
        ITextChange CreateTextChange(ITextChangeType type, TextChangeOptions options);
    }

    public partial struct TextSnapshotRange
    {
        /// <summary>
        /// Returns the range in another snapshot; this stand-in keeps the offsets.
        /// </summary>
        public TextSnapshotRange TranslateTo(ITextSnapshot snapshot, TextRangeTrackingModes trackingMode) => new TextSnapshotRange(snapshot, TextRange);
    }
}

namespace QuaneniaSoftware.Text.Implementation
{
    public partial class TextSnapshot
    {
        public ITextChange CreateTextChange(ITextChangeType type, TextChangeOptions options) => new TextChange(this);

        private sealed class TextChange : ITextChange
        {
            private readonly TextSnapshot snapshot;
            private string text;

            public TextChange(TextSnapshot snapshot)
            {
                this.snapshot = snapshot;
            }

            public object Source => null;

            public void Apply()
            {
                if (text != null)
                    snapshot.Document?.SetText(text);
            }

            public void SetText(string text, bool retainSelection) => this.text = text;
        }
    }
}
