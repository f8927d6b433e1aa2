// Stand-in for QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining and its Implementation namespace (the suite's syntax editor).
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    /// <summary>
    /// When outlining is updated.
    /// </summary>
    public enum AutomaticOutliningUpdateTrigger
    {
        TextChanged,
        ParseDataChanged,
    }

    /// <summary>
    /// The kind of an outlining node.
    /// </summary>
    public interface IOutliningNodeDefinition
    {
        string Key { get; }
    }

    /// <summary>
    /// The outlining nodes of a snapshot.
    /// </summary>
    public interface IOutliningSource
    {
        ITextSnapshot Snapshot { get; }
    }

    /// <summary>
    /// Builds the outlining of a document.
    /// </summary>
    public interface IOutliner
    {
        AutomaticOutliningUpdateTrigger UpdateTrigger { get; }

        IOutliningSource GetOutliningSource(ITextSnapshot snapshot);
    }
}

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation
{
    /// <summary>
    /// The kind of an outlining node.
    /// </summary>
    public class OutliningNodeDefinition : IOutliningNodeDefinition
    {
        public OutliningNodeDefinition(string key)
        {
            Key = key;
        }

        public bool HasEndDelimiter { get; set; } = true;

        public bool IsImplementation { get; set; }

        public string Key { get; }
    }

    /// <summary>
    /// An outlining source made of ranges.
    /// </summary>
    public abstract class RangeOutliningSourceBase : IOutliningSource
    {
        private readonly List<(TextRange Range, IOutliningNodeDefinition Definition)> nodes = new List<(TextRange, IOutliningNodeDefinition)>();

        protected RangeOutliningSourceBase(ITextSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public void AddNode(TextRange textRange, IOutliningNodeDefinition nodeDefinition) => nodes.Add((textRange, nodeDefinition));

        public void AddOpenNode(int startOffset, IOutliningNodeDefinition nodeDefinition) => nodes.Add((new TextRange(startOffset, Snapshot?.Length ?? startOffset), nodeDefinition));

        public void TranslateTo(ITextSnapshot snapshot) => Snapshot = snapshot;
    }
}
