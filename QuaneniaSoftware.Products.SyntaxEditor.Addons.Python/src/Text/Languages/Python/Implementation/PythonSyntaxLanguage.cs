#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
  using QuaneniaSoftware.Text.Implementation;
  using QuaneniaSoftware.Text.Utility;
  using QuaneniaSoftware.Text.Parsing;
  using System.Diagnostics.CodeAnalysis;
  using QuaneniaSoftware.Text.Languages.Python.Reflection;
  using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
  using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
  using QuaneniaSoftware.Text.Languages.Python.Ast;

  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class PythonSyntaxLanguage : SyntaxLanguage, ICodeDocumentLifecycleEventSink, ICodeDocumentPropertyChangeEventSink
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="PythonSyntaxLanguage"/> class with its project,
    /// lexer, parser and editor services.
    /// </summary>
    public PythonSyntaxLanguage()
      : base("Python")
    {
      this.RegisterService<IProject>(new Project());
      this.RegisterService<Lexing.ILexer>(new PythonLexer());
      this.RegisterService<IParser>(new PythonParser());
      this.RegisterService<Windows.Controls.SyntaxEditor.Outlining.IOutliner>(new PythonOutliner());
      this.RegisterService<Windows.Controls.SyntaxEditor.IIndentProvider>(new PythonIndentProvider());
      this.RegisterService<Windows.Controls.SyntaxEditor.IntelliPrompt.INavigableSymbolProvider>(new PythonNavigableSymbolProvider());
      this.RegisterService(new PythonCompletionProvider());
      this.RegisterService(new PythonParameterInfoProvider());
      this.RegisterService(new PythonQuickInfoProvider());
    }

    void ICodeDocumentLifecycleEventSink.NotifyDocumentAttached(ICodeDocument document)
    {
      OnDocumentAttached(document);
    }

    void ICodeDocumentLifecycleEventSink.NotifyDocumentDetached(ICodeDocument document)
    {
      OnDocumentDetached(document);
    }

    void ICodeDocumentPropertyChangeEventSink.NotifyFileNameChanged(ICodeDocument document, StringPropertyChangedEventArgs e)
    {
      OnDocumentFileNameChanged(document, e);
    }

    void ICodeDocumentPropertyChangeEventSink.NotifyParseDataChanged(ICodeDocument document, ParseDataPropertyChangedEventArgs e)
    {
      OnDocumentParseDataChanged(document, e);
    }

    /// <summary>
    /// Files a compilation unit in the project's ActiveModules under the given ID; an empty ID, a
    /// null AST or no IProject service leaves the project unchanged.
    /// </summary>
    private void AddModule(string uniqueAndFileId, CompilationUnit ast)
    {
      // Ensure a lookup ID is specified
      if (string.IsNullOrEmpty(uniqueAndFileId))
        return;

      // Ensure a compilation unit is specified
      if (ast != null)
      {
        var project = GetService<IProject>();
        if (project != null)
        {
          // Add module
          project.ActiveModules.Add(uniqueAndFileId, ast);
        }
      }
    }

    /// <summary>
    /// A document with a file name is keyed by that name, and an unnamed one by its UniqueId, so
    /// the same document maps to the same key until renamed.
    /// </summary>
    private static string GetModuleLookupId(ICodeDocument document)
    {
      // First attempt to use the file name if available
      if (document != null)
      {
        if (!string.IsNullOrEmpty(document.FileName))
        {
          return document.FileName;
        }
        else
        {
          return document.UniqueId.ToString();
        }
      }

      return null;
    }

    /// <summary>
    /// An empty ID or no IProject service makes this a no-op.
    /// </summary>
    private void RemoveModule(string moduleLookupId)
    {
      // Ensure a lookup ID is specified
      if (string.IsNullOrEmpty(moduleLookupId))
        return;

      var project = GetService<IProject>();
      if (project != null)
      {
        // Remove module
        project.ActiveModules.Remove(moduleLookupId);
      }
    }

    /// <summary>
    /// Called when a <see cref="ICodeDocument"/> is attached.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> which was attached.</param>
    /// <remarks>
    /// For <b>SyntaxLanguage</b>, this method performs no logic.  Derived classes that need logic when
    /// a document is attached can override this method.
    /// </remarks>
    protected virtual void OnDocumentAttached(ICodeDocument document)
    {
    }

    /// <summary>
    /// Called when a <see cref="ICodeDocument"/> is detached.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> which was detached.</param>
    protected virtual void OnDocumentDetached(ICodeDocument document)
    {
      // A null document gives a null ID and an early return, so document is not dereferenced below
      // when it is null.
      string moduleLookupId = PythonSyntaxLanguage.GetModuleLookupId(document);
      if (moduleLookupId == null)
        return;

      var pythonParseData = document.ParseData as IPythonParseData;
      // The module is removed only if the document currently holds a CompilationUnit, matching the
      // cases where one was added.
      if (pythonParseData?.Ast is CompilationUnit ast)
      {
        this.RemoveModule(moduleLookupId);
      }
    }

    /// <summary>
    /// Called when a <see cref="ICodeDocument"/> changes its file name.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> which changed its file name.</param>
    /// <param name="e">A <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnDocumentFileNameChanged(ICodeDocument document, StringPropertyChangedEventArgs e)
    {
      // Ensure arguments are specified
      if (document == null)
        return;
      if (e == null)
        return;

      // Determine the previous lookup ID to use
      string oldLookupId;
      // An empty old name means the module was keyed by UniqueId, mirroring GetModuleLookupId, so
      // the same fallback must be used to find it.
      if (string.IsNullOrEmpty(e.OldValue))
        oldLookupId = document.UniqueId.ToString();
      else
        oldLookupId = e.OldValue;

      // Determine the new lookup ID to use
      string newLookupId;
      // Renaming to an empty name falls back to UniqueId, so the module stays reachable under the
      // same key GetModuleLookupId will produce.
      if (string.IsNullOrEmpty(e.NewValue))
        newLookupId = document.UniqueId.ToString();
      else
        newLookupId = e.NewValue;

      // Ensure a lookup ID is specified
      if (string.IsNullOrEmpty(oldLookupId))
        return;

      var pythonParseData = document.ParseData as IPythonParseData;
      // Remove must come before Add: if the old and new IDs are equal, the reverse order would
      // drop the freshly added entry.
      if (pythonParseData?.Ast is CompilationUnit ast)
      {
        // Remove using old identifier
        this.RemoveModule(oldLookupId);

        // Add using new identifier
        this.AddModule(newLookupId, ast);
      }
    }

    /// <summary>
    /// Called when a <see cref="ICodeDocument"/> changes its parse data.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> which changed its parse data.</param>
    /// <param name="e">A <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnDocumentParseDataChanged(ICodeDocument document, ParseDataPropertyChangedEventArgs e)
    {
      // Ensure arguments are specified
      if (document == null)
        return;
      if (e == null)
        return;

      // The ID is taken from the current file name; both old and new parse data are handled under
      // this same key.
      string moduleLookupId = PythonSyntaxLanguage.GetModuleLookupId(document);

      // Remove the module for the old parse data if applicable
      if (e.OldValue is IPythonParseData oldPythonParseData)
      {
        // Removal runs before adding so a reparse replaces the entry instead of leaving the stale
        // AST under the same key.
        if (oldPythonParseData.Ast is CompilationUnit)
          this.RemoveModule(moduleLookupId);
      }

      // Add the module for the new parse data if applicable
      if (e.NewValue is IPythonParseData newPythonParseData)
      {
        // If the new parse produced no CompilationUnit, the module stays removed until a later
        // parse supplies one.
        if (newPythonParseData.Ast is CompilationUnit ast)
          this.AddModule(moduleLookupId, ast);
      }
    }
  }
}
