#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Media;
  using QuaneniaSoftware.Internal;
  using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
  using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
  using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Provides quick info from Python language context.
  /// </summary>
  public class PythonQuickInfoProvider : QuickInfoProviderBase
  {

    private PythonDocstringDisplayMode docstringDisplayMode;
    private bool includeSourceLocation = false;

    /// <summary>
    /// Gets a list of context types for which this provider is compatible.
    /// </summary>
    /// <value>An <see cref="IEnumerable{T}"/> instance containing context types for which this provider is compatible.</value>
    /// <remarks>An empty enumerable is returned to specify that all context types are compatible.</remarks>
    protected override IEnumerable<Type> ContextTypes
    {
      // Limits this provider to contexts that implement IPythonContext, so other languages'
      // context data never reaches RequestSession.
      get { return new Type[] {typeof(IPythonContext)}; }
    }

    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
    /// <summary>
    /// Gets or sets whether to include docstrings when they are available, and how the docstrings are displayed.
    /// </summary>
    /// <returns>A <see cref="PythonDocstringDisplayMode"/> value indicating whether to include docstrings when they are available, and how the docstrings are displayed.</returns>
    public PythonDocstringDisplayMode DocstringDisplayMode
    {
      get { return docstringDisplayMode; }
      set { docstringDisplayMode = value; }
    }

    /// <summary>
    /// Returns context data for a specified <see cref="IEditorView"/> and offset.
    /// </summary>
    /// <param name="view">The <see cref="IEditorView"/> for which context data should be returned.</param>
    /// <param name="offset">The offset for which context data should be returned.</param>
    /// <returns>An <see cref="Object"/> instance representing context data for an <see cref="IEditorView"/>.</returns>
    public override object GetContext(IEditorView view, int offset)
    {
      // A null view yields no context, and RequestSession then returns false because the null is
      // not an IPythonContext.
      if (view != null)
        return new PythonContextFactory().CreateContext(new QuaneniaSoftware.Text.TextSnapshotOffset(view.CurrentSnapshot, offset));

      return null;
    }

    /// <summary>
    /// Gets or sets whether to include the source location when the text is retrieved for text declarations that declare a symbol.
    /// </summary>
    /// <returns>true to include the source location; otherwise, false.</returns>
    public bool IncludeSourceLocation
    {
      get { return includeSourceLocation; }
      set { includeSourceLocation = value; }
    }

    /// <summary>
    /// Occurs when an <see cref="IQuickInfoSession"/> is opening.
    /// </summary>
    /// <param name="session">The <see cref="IQuickInfoSession"/> instance which is opening.</param>
    /// <returns>true if the <see cref="IQuickInfoSession"/> can open; otherwise, false.</returns>
    protected virtual bool OnSessionOpening(IQuickInfoSession session)
    {
      // Ensure an argument is specified
      if (session == null)
        throw new ArgumentNullException("session");
      
      return true;
    }

    /// <summary>
    /// Handles a "Request Session" command.
    /// </summary>
    /// <param name="view">The <see cref="IEditorView"/> which is the command target.</param>
    /// <param name="context">The context data associated with the command.</param>
    /// <returns>true to indicate the command was handled; otherwise, false.</returns>
    protected override bool RequestSession(IEditorView view, object context)
    {
      if (view == null)
        throw new ArgumentNullException("view");

      var pythonContext = context as IPythonContext;
      if (pythonContext == null)
        return false;

      // With no initialization range there is no span to anchor the tooltip to, so no session is
      // requested.
      var range = pythonContext.InitializationSnapshotRange;
      if (range == null)
        return false;

      // Create a session
      var session = new QuickInfoSession();
      session.Context = context;

      // Create the provider
      SnippetProviderBase content = null;

      var resolverResultSet = pythonContext.Resolve();
      if (resolverResultSet != null)
      {
        // Only the first resolver result is shown; when the resolver returns several candidates,
        // the rest are ignored.
        if (resolverResultSet.Results?.Count > 0)
        {
          Resolution.IResolverResult result = resolverResultSet.Results[0];

          // The type tests are checked in order and the first match wins, so a result implementing
          // more than one of these interfaces gets the earliest provider listed here.
          if (result is Resolution.IPackageResolverResult packageResult)
            content = new PackageContentProvider(view.HighlightingStyleRegistry, packageResult, true);
          else if (result is Resolution.IModuleResolverResult moduleResult)
            content = new ModuleContentProvider(view.HighlightingStyleRegistry, moduleResult, true, IncludeSourceLocation);
          else if (result is Resolution.ITypeResolverResult typeResult)
            content = new TypeContentProvider(view.HighlightingStyleRegistry, typeResult, true, DocstringDisplayMode, IncludeSourceLocation);
          else if (result is Resolution.IFieldResolverResult memberResult)
            content = new FieldContentProvider(view.HighlightingStyleRegistry, memberResult, true, DocstringDisplayMode, IncludeSourceLocation);
          else if (result is Resolution.IFunctionResolverResult functionResult)
            content = new FunctionContentProvider(view.HighlightingStyleRegistry, functionResult, true, DocstringDisplayMode, IncludeSourceLocation);
          else if (result is Resolution.IParameterResolverResult parameterResult)
            content = new ParameterContentProvider(view.HighlightingStyleRegistry, parameterResult, true);
          else if (result is Resolution.IVariableResolverResult variableResult)
            content = new VariableContentProvider(view.HighlightingStyleRegistry, variableResult, true, DocstringDisplayMode, IncludeSourceLocation);
        }
      }

      // Set session content
      if (content != null)
      {
        // The editor background is passed as a hint so the generated content colours can be chosen
        // against it.
        content.SetBackgroundColorHint(new Color?(view.DefaultBackgroundColor));
        session.Content = content.GetContent();
      }

      // Derived classes can veto the session here; they see Content already set, or null when
      // nothing resolved.
      if (!OnSessionOpening(session))
        return false;

      // Ensure that a session should be opened
      if (session.Content == null)
        return false;

      // When pointer input is not tracked, the session was requested from the caret, so the caret
      // is scrolled into view before the tooltip opens there.
      if (!CanTrackPointerInput)
        view.Scroller.ScrollToCaret();

      // Open the session
      range = pythonContext.InitializationSnapshotRange;
      // Value is safe here only because the same range was checked for null above; if the context
      // could change it in between, this would throw.
      session.Open(view, range.Value);

      return true;
    }

  }

}
