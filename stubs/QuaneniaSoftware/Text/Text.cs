// Stand-in for the documents, snapshots, offsets and ranges of QuaneniaSoftware.Text (the suite's text framework).
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// A range of offsets.
    /// </summary>
    public struct TextRange : IEquatable<TextRange>
    {
        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public TextRange(int offset) : this(offset, offset)
        {
        }

        /// <summary>
        /// A range that marks a deleted or unknown place.
        /// </summary>
        public static TextRange Deleted => new TextRange(-1, -1);

        public int StartOffset { get; }

        public int EndOffset { get; }

        public int Length => Math.Abs(EndOffset - StartOffset);

        public bool IsDeleted => StartOffset < 0 || EndOffset < 0;

        public int FirstOffset => Math.Min(StartOffset, EndOffset);

        public int LastOffset => Math.Max(StartOffset, EndOffset);

        public bool Contains(int offset) => offset >= FirstOffset && offset < LastOffset;

        public bool Contains(TextRange range) => range.FirstOffset >= FirstOffset && range.LastOffset <= LastOffset;

        public bool Equals(TextRange other) => StartOffset == other.StartOffset && EndOffset == other.EndOffset;

        public override bool Equals(object obj) => obj is TextRange other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(StartOffset, EndOffset);

        public static bool operator ==(TextRange left, TextRange right) => left.Equals(right);

        public static bool operator !=(TextRange left, TextRange right) => !left.Equals(right);

        public override string ToString() => $"{StartOffset}-{EndOffset}";
    }

    /// <summary>
    /// A line and character position.
    /// </summary>
    public struct TextPosition : IEquatable<TextPosition>
    {
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }

        public bool Equals(TextPosition other) => Line == other.Line && Character == other.Character;

        public override bool Equals(object obj) => obj is TextPosition other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Line, Character);
    }

    /// <summary>
    /// A range of positions.
    /// </summary>
    public struct TextPositionRange
    {
        public TextPositionRange(TextPosition startPosition, TextPosition endPosition)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public TextPosition StartPosition { get; }

        public TextPosition EndPosition { get; }
    }

    /// <summary>
    /// Reads the characters of a text forwards and backwards.
    /// </summary>
    public interface ITextBufferReader
    {
        bool IsAtEnd { get; }

        bool IsAtStart { get; }

        int Length { get; }

        int Offset { get; set; }

        string GetSubstring(int offset, int length);

        char Peek();

        char PeekReverse();

        char Read();

        char ReadReverse();
    }

    /// <summary>
    /// A fixed version of a document's text.
    /// </summary>
    public partial interface ITextSnapshot
    {
        ICodeDocument Document { get; }

        int Length { get; }

        string Text { get; }

        ITextSnapshotReader GetReader(int offset);

        string GetSubstring(TextRange textRange);

        TextPosition OffsetToPosition(int offset);

        int PositionToOffset(TextPosition position);
    }

    /// <summary>
    /// A line of a snapshot.
    /// </summary>
    public interface ITextSnapshotLine
    {
        int IndentAmount { get; }
    }

    /// <summary>
    /// Reads the tokens and characters of a snapshot.
    /// </summary>
    public interface ITextSnapshotReader
    {
        ITextBufferReader BufferReader { get; }

        bool IsAtSnapshotStart { get; }

        bool IsAtSnapshotLineStart { get; }

        bool IsAtTokenStart { get; }

        int Offset { get; set; }

        int Length { get; }

        ITextSnapshot Snapshot { get; }

        ITextSnapshotLine SnapshotLine { get; }

        IToken Token { get; }

        bool GoToPreviousToken();

        bool GoToPreviousTokenWithId(params int[] ids);

        IToken PeekTokenReverse();

        IToken ReadTokenReverse();
    }

    /// <summary>
    /// An offset in a snapshot.
    /// </summary>
    public struct TextSnapshotOffset : IEquatable<TextSnapshotOffset>
    {
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public ITextSnapshot Snapshot { get; }

        public int Offset { get; }

        public bool IsDeleted => Snapshot == null || Offset < 0;

        public int Line => Snapshot == null ? 0 : Snapshot.OffsetToPosition(Offset).Line;

        public int Character => Snapshot == null ? Offset : Snapshot.OffsetToPosition(Offset).Character;

        public TextPosition Position => Snapshot == null ? new TextPosition(0, Offset) : Snapshot.OffsetToPosition(Offset);

        /// <summary>
        /// The column of the offset (tabs counted as one column in this stand-in).
        /// </summary>
        public int Column => Character;

        public bool Equals(TextSnapshotOffset other) => ReferenceEquals(Snapshot, other.Snapshot) && Offset == other.Offset;

        public override bool Equals(object obj) => obj is TextSnapshotOffset other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Snapshot, Offset);

        public static bool operator ==(TextSnapshotOffset left, TextSnapshotOffset right) => left.Equals(right);

        public static bool operator !=(TextSnapshotOffset left, TextSnapshotOffset right) => !left.Equals(right);
    }

    /// <summary>
    /// A range in a snapshot.
    /// </summary>
    public partial struct TextSnapshotRange : IEquatable<TextSnapshotRange>
    {
        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
        {
            Snapshot = snapshot;
            TextRange = textRange;
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset) : this(snapshot, new TextRange(startOffset, endOffset))
        {
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int offset) : this(snapshot, new TextRange(offset))
        {
        }

        public ITextSnapshot Snapshot { get; }

        public TextRange TextRange { get; }

        public int StartOffset => TextRange.StartOffset;

        public int EndOffset => TextRange.EndOffset;

        public int Length => TextRange.Length;

        public bool IsDeleted => Snapshot == null || TextRange.IsDeleted;

        public string Text => Snapshot?.GetSubstring(TextRange);

        public bool Contains(int offset) => TextRange.Contains(offset);

        public bool Equals(TextSnapshotRange other) => ReferenceEquals(Snapshot, other.Snapshot) && TextRange == other.TextRange;

        public override bool Equals(object obj) => obj is TextSnapshotRange other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Snapshot, TextRange);

        public static bool operator ==(TextSnapshotRange left, TextSnapshotRange right) => left.Equals(right);

        public static bool operator !=(TextSnapshotRange left, TextSnapshotRange right) => !left.Equals(right);
    }

    /// <summary>
    /// Event data of a string property change.
    /// </summary>
    public class StringPropertyChangedEventArgs : PropertyChangedEventArgs<string>
    {
        public StringPropertyChangedEventArgs(string oldValue, string newValue) : base(oldValue, newValue)
        {
        }
    }

    /// <summary>
    /// Event data of a property change.
    /// </summary>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    /// <summary>
    /// Event data of a parse data change.
    /// </summary>
    public class ParseDataPropertyChangedEventArgs : PropertyChangedEventArgs<IParseData>
    {
        public ParseDataPropertyChangedEventArgs(IParseData oldValue, IParseData newValue) : base(oldValue, newValue)
        {
        }
    }

    /// <summary>
    /// A bag of keyed values.
    /// </summary>
    public class PropertyDictionary : Dictionary<object, object>
    {
        public T GetOrCreateSingleton<T>(object key, Func<T> creator)
        {
            lock (this)
            {
                if (TryGetValue(key, out object value) && value is T existing)
                    return existing;
                T created = creator();
                this[key] = created;
                return created;
            }
        }
    }

    /// <summary>
    /// A document whose text a language lexes and parses.
    /// </summary>
    public interface ICodeDocument
    {
        ITextSnapshot CurrentSnapshot { get; }

        string FileName { get; set; }

        ISyntaxLanguage Language { get; set; }

        IParseData ParseData { get; }

        PropertyDictionary Properties { get; }

        int TabSize { get; set; }

        Guid UniqueId { get; }

        void SetText(string text);
    }

    /// <summary>
    /// A language that is told when documents attach to it or detach from it.
    /// </summary>
    public interface ICodeDocumentLifecycleEventSink
    {
        void NotifyDocumentAttached(ICodeDocument document);

        void NotifyDocumentDetached(ICodeDocument document);
    }

    /// <summary>
    /// A language that is told when a document's properties change.
    /// </summary>
    public interface ICodeDocumentPropertyChangeEventSink
    {
        void NotifyFileNameChanged(ICodeDocument document, StringPropertyChangedEventArgs e);

        void NotifyParseDataChanged(ICodeDocument document, ParseDataPropertyChangedEventArgs e);
    }
}

namespace QuaneniaSoftware.Text.Implementation
{
    /// <summary>
    /// Reads the characters of a string.
    /// </summary>
    public class StringTextBufferReader : ITextBufferReader
    {
        private readonly string text;

        public StringTextBufferReader(string text)
        {
            this.text = text ?? string.Empty;
        }

        public bool IsAtEnd => Offset >= text.Length;

        public bool IsAtStart => Offset <= 0;

        public int Length => text.Length;

        public int Offset { get; set; }

        public string GetSubstring(int offset, int length) => text.Substring(offset, length);

        public char Peek() => IsAtEnd ? '\0' : text[Offset];

        public char PeekReverse() => IsAtStart ? '\0' : text[Offset - 1];

        public char Read() => IsAtEnd ? '\0' : text[Offset++];

        public char ReadReverse() => IsAtStart ? '\0' : text[--Offset];
    }
}
