// Stand-in for the document side of QuaneniaSoftware.Windows.Controls.SyntaxEditor.EditorDocument (the suite's syntax editor).
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    public partial class EditorDocument : ICodeDocument, INotifyPropertyChanged
    {
        private string fileName;
        private ITextSnapshot currentSnapshot;

        public event PropertyChangedEventHandler PropertyChanged;

        public ITextSnapshot CurrentSnapshot => currentSnapshot ??= new TextSnapshot(this, string.Empty);

        public string FileName
        {
            get => fileName;
            set
            {
                if (fileName == value)
                    return;
                string oldValue = fileName;
                fileName = value;
                OnFileNameChanged(new StringPropertyChangedEventArgs(oldValue, value));
            }
        }

        public bool IsModified { get; set; }

        public bool IsReadOnly { get; set; }

        public IParseData ParseData { get; set; }

        public PropertyDictionary Properties { get; } = new PropertyDictionary();

        public int TabSize { get; set; } = 4;

        public string Text
        {
            get => CurrentSnapshot.Text;
            set => SetText(value);
        }

        public Guid UniqueId { get; } = Guid.NewGuid();

        public void SetText(string text)
        {
            currentSnapshot = new TextSnapshot(this, text);
            IsModified = true;
            OnTextChanged(new TextSnapshotChangedEventArgs());
        }

        /// <summary>
        /// Writes the text to a file with the given encoding and line ends.
        /// </summary>
        public void SaveFile(string path, Encoding encoding, LineTerminator lineTerminator)
        {
            string terminator = lineTerminator switch
            {
                LineTerminator.Newline => "\n",
                LineTerminator.CarriageReturn => "\r",
                _ => "\r\n",
            };
            string text = (Text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", terminator);
            File.WriteAllText(path, text, encoding);
            IsModified = false;
        }

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnFileNameChanged(StringPropertyChangedEventArgs e) => NotifyPropertyChanged(nameof(FileName));

        protected virtual void OnTextChanged(TextSnapshotChangedEventArgs e)
        {
        }
    }
}
