// Stand-in for the QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor control (the suite's syntax editor).
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A code editor control. This stand-in shows nothing of its own.
    /// </summary>
    public partial class SyntaxEditor : Control
    {
        private sealed class IntelliPromptManager : IIntelliPrompt
        {
            public IntelliPromptSessionCollection Sessions { get; } = new IntelliPromptSessionCollection();
        }

        public EditorDocument Document { get; set; } = new EditorDocument();

        public IIntelliPrompt IntelliPrompt { get; } = new IntelliPromptManager();
    }
}
