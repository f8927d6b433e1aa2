using System;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
  /// <summary>
  /// Represents a Python outlining source.
  /// </summary>
  public class PythonOutliningSource : Windows.Controls.SyntaxEditor.Outlining.Implementation.RangeOutliningSourceBase {

    private static readonly OutliningNodeDefinition ContinuationStatementNodeDefinition;
    private static readonly OutliningNodeDefinition MultiLineStringLiteralNodeDefinition;
    private static readonly OutliningNodeDefinition MultiLineCommentNodeDefinition;
    private static readonly OutliningNodeDefinition CommentRegionNodeDefinition;
    private static readonly OutliningNodeDefinition BlockNodeDefinition;

    /// <summary>
    /// Initializes a new instance of the <see cref="PythonOutliningSource"/> class.
    /// </summary>
    public PythonOutliningSource(ITextSnapshot snapshot)
      : base(snapshot) {
      StartupInitializer.Initialize();
    }

    /// <summary>
    /// Adds an outlining node using the specified information.
    /// </summary>
    /// <param name="reader">An <see cref="ITextBufferReader"/> used to validate the end offset.</param>
    /// <param name="startOffset">A start offset.</param>
    /// <param name="endOffset">An end offset.</param>
    /// <param name="outliningNodeDefinition">An <see cref="Windows.Controls.SyntaxEditor.Outlining.IOutliningNodeDefinition"/> for the node.</param>
    private void AddNode(ITextBufferReader reader, int? startOffset, int? endOffset, Windows.Controls.SyntaxEditor.Outlining.IOutliningNodeDefinition outliningNodeDefinition) {

      // Add node if it is valid
      if ((startOffset != null) && (startOffset.Value >= 0) && (outliningNodeDefinition != null)) {
        // A missing end offset, or one past the reader's length, adds an open node starting at the
        // start offset instead of dropping it. With no reader, any end offset counts as in range.
        if ((endOffset != null) && ((reader == null) || (endOffset.Value <= reader.Length))) {

          // Verify that the start offset precedes the end offset
          if (startOffset.Value < endOffset.Value)
            AddNode(new TextRange(startOffset.Value, endOffset.Value), outliningNodeDefinition);
        }
        else
          AddOpenNode(startOffset.Value, outliningNodeDefinition);
      }
    }

    /// <summary>
    /// Adds outlining nodes from the specified <see cref="IPythonParseData"/>.
    /// </summary>
    /// <param name="parseData">An <see cref="IPythonParseData"/> instance to add nodes from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="parseData"/> is a null reference (Nothing in Visual Basic).</exception>
    public virtual void AddNodesFromParseData(IPythonParseData parseData) {
      if (parseData == null)
        throw new ArgumentNullException(nameof(parseData));

      // The reader is taken over the whole snapshot from offset 0, so its Length bounds every end
      // offset. With no snapshot the reader is null and end offsets go unchecked.
      ITextBufferReader bufferSnapshot = (parseData.Snapshot != null) ? parseData.Snapshot.GetReader(0).BufferReader : null;
      this.AddNodesFromParseData(parseData, bufferSnapshot);
    }

    /// <summary>
    /// Adds outlining nodes from the specified <see cref="IPythonParseData"/>.
    /// </summary>
    /// <param name="parseData">An <see cref="IPythonParseData"/> instance to add nodes from.</param>
    /// <param name="reader">An <see cref="ITextBufferReader"/> used to validate end offsets.</param>
    /// <exception cref="ArgumentNullException"><paramref name="parseData"/> is a null reference (Nothing in Visual Basic).</exception>
    [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
    protected void AddNodesFromParseData(IPythonParseData parseData, ITextBufferReader reader) {
      if (parseData == null)
        throw new ArgumentNullException(nameof(parseData));

      // Process the AST
      if (parseData.Ast != null) {
        // Only the root's children are walked here; the root node itself never gets an outlining
        // node.
        foreach (IAstNode childAstNode in parseData.Ast.Children) {
          this.AddNodesRecursive(reader, childAstNode);
        }
      }
    }

    /// <summary>
    /// Recursively adds outlining nodes using the specified <see cref="IAstNode"/>.
    /// </summary>
    /// <param name="reader">An <see cref="ITextBufferReader"/> used to validate end offsets.</param>
    /// <param name="astNode">An <see cref="IAstNode"/>.</param>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="ast")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    protected virtual void AddNodesRecursive(ITextBufferReader reader, IAstNode astNode) {
      if (astNode == null)
        return;

      // Nodes of other kinds add nothing themselves, but their children are still visited below.
      switch (astNode.Id) {
        case PythonAstNodeId.BlockStatement:
          // Process block statements
          if (astNode is BlockStatement) {
            IAstNode parentAstNode = astNode.Parent;
            int? parentId = (parentAstNode != null) ? new int?(parentAstNode.Id) : null;

            // The definition used depends on the parent's kind. It is this one when there is no
            // parent, or when the parent is neither a class nor a function definition.
            OutliningNodeDefinition nodeDefinition = MultiLineCommentNodeDefinition;
            if (parentId != null) {
              switch (parentId.Value) {
                case PythonAstNodeId.ClassDeclaration:
                  nodeDefinition = MultiLineStringLiteralNodeDefinition;
                  break;
                case PythonAstNodeId.FunctionDeclaration:
                  nodeDefinition = BlockNodeDefinition;
                  break;
              }
            }
            AddNode(reader, astNode.StartOffset, astNode.EndOffset, nodeDefinition);
          }
          break;
        case PythonAstNodeId.ExpressionStatement:
          // Both offsets are required here. A missing end offset therefore never reaches the
          // open-node path in AddNode for these node kinds.
          if ((astNode.StartOffset != null) && (astNode.EndOffset != null))
            this.AddNode(reader, astNode.StartOffset, astNode.EndOffset, ContinuationStatementNodeDefinition);
          break;
        case PythonAstNodeId.LiteralExpression:
          if ((astNode.StartOffset != null) && (astNode.EndOffset != null))
            this.AddNode(reader, astNode.StartOffset, astNode.EndOffset, CommentRegionNodeDefinition);
          break;
      }

      // Process child nodes
      if (astNode.HasChildren) {
        // Recursion goes through every descendant, so nested blocks get their own nodes inside
        // their parent's node.
        foreach (IAstNode childAstNode in astNode.Children) {
          this.AddNodesRecursive(reader, childAstNode);
        }
      }
    }

    // Static constructor
    static PythonOutliningSource() {
      // Runs before the definitions below are built, and again in each instance constructor.
      StartupInitializer.Initialize();

      ContinuationStatementNodeDefinition = new OutliningNodeDefinition("Explicit Continuation");

      // These definitions set HasEndDelimiter to false. Their nodes end where the text ends rather
      // than at a closing token.
      MultiLineStringLiteralNodeDefinition = new OutliningNodeDefinition("Multi-line String"){HasEndDelimiter = false};
      MultiLineCommentNodeDefinition = new OutliningNodeDefinition("Multi-line Comment"){ HasEndDelimiter = false };
      CommentRegionNodeDefinition = new OutliningNodeDefinition("Comment Region");
      // Only this definition is marked IsImplementation.
      BlockNodeDefinition = new OutliningNodeDefinition("Block") { HasEndDelimiter = false, IsImplementation = true };
    }
  }
}
