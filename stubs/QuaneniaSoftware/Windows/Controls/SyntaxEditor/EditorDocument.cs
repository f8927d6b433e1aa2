// Stand-in for QuaneniaSoftware.Windows.Controls.SyntaxEditor.EditorDocument (the suite's syntax editor).
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A text document shown in a syntax editor.
    /// </summary>
    public class EditorDocument
    {
        public ISyntaxLanguage Language { get; set; } = SyntaxLanguage.PlainText;
    }
}
