// Stand-in for QuaneniaSoftware.Text.Implementation.CodeDocument and its snapshots (the suite's text framework).
using System;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Implementation
{
    /// <summary>
    /// A document whose text a language lexes and parses.
    /// </summary>
    public class CodeDocument : ICodeDocument
    {
        public CodeDocument()
        {
            CurrentSnapshot = new TextSnapshot(this, string.Empty);
        }

        public ITextSnapshot CurrentSnapshot { get; private set; }

        public string FileName { get; set; }

        public ISyntaxLanguage Language { get; set; } = SyntaxLanguage.PlainText;

        public IParseData ParseData { get; set; }

        public PropertyDictionary Properties { get; } = new PropertyDictionary();

        public int TabSize { get; set; } = 4;

        public Guid UniqueId { get; } = Guid.NewGuid();

        public void SetText(string text)
        {
            CurrentSnapshot = new TextSnapshot(this, text);
        }
    }

    /// <summary>
    /// A fixed version of a document's text.
    /// </summary>
    public partial class TextSnapshot : ITextSnapshot
    {
        public TextSnapshot(ICodeDocument document, string text)
        {
            Document = document;
            Text = text ?? string.Empty;
        }

        public ICodeDocument Document { get; }

        public int Length => Text.Length;

        public string Text { get; }

        public ITextSnapshotReader GetReader(int offset) => new TextSnapshotReader(this, offset);

        public string GetSubstring(TextRange textRange) => Text.Substring(textRange.FirstOffset, textRange.Length);

        public TextPosition OffsetToPosition(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, Text.Length));
            int line = 0;
            int lineStart = 0;
            for (int index = 0; index < offset; index++)
            {
                if (Text[index] == '\n')
                {
                    line++;
                    lineStart = index + 1;
                }
            }
            return new TextPosition(line, offset - lineStart);
        }

        public int PositionToOffset(TextPosition position)
        {
            int offset = 0;
            for (int line = 0; line < position.Line && offset < Text.Length; offset++)
            {
                if (Text[offset] == '\n')
                    line++;
            }
            return Math.Min(offset + position.Character, Text.Length);
        }
    }

    /// <summary>
    /// Reads the characters of a snapshot; this stand-in reads no tokens.
    /// </summary>
    public class TextSnapshotReader : ITextSnapshotReader
    {
        private readonly StringTextBufferReader reader;

        public TextSnapshotReader(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            reader = new StringTextBufferReader(snapshot.Text) { Offset = offset };
        }

        public ITextBufferReader BufferReader => reader;

        public bool IsAtSnapshotStart => reader.IsAtStart;

        public bool IsAtSnapshotLineStart => reader.IsAtStart || reader.PeekReverse() == '\n';

        public bool IsAtTokenStart => false;

        public int Offset { get => reader.Offset; set => reader.Offset = value; }

        public int Length => reader.Length;

        public ITextSnapshot Snapshot { get; }

        public ITextSnapshotLine SnapshotLine => null;

        public IToken Token => null;

        public bool GoToPreviousToken() => false;

        public bool GoToPreviousTokenWithId(params int[] ids) => false;

        public IToken PeekTokenReverse() => null;

        public IToken ReadTokenReverse() => null;
    }
}
