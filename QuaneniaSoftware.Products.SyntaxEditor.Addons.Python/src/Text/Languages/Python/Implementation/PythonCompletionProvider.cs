namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using QuaneniaSoftware.Internal;
    using QuaneniaSoftware.Products.SyntaxEditor.Addons.Python;
    using QuaneniaSoftware.Text.Languages.Python;
    using QuaneniaSoftware.Text.Languages.Python.Ast;
    using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
    using QuaneniaSoftware.Text.Languages.Python.Resolution;
    using QuaneniaSoftware.Text.Lexing;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
    using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
    using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
    
    
    /// <summary>
    /// Represents a completion provider for the Python language.
    /// </summary>
    public class PythonCompletionProvider : CompletionProviderBase, IEditorDocumentTextChangeEventSink {
        
        /// <summary>
        /// The display mode used for docstrings.
        /// </summary>
        private PythonDocstringDisplayMode docstringDisplayMode;

        /// <summary>
        /// Indicates whether hover and other popups should include source location.
        /// </summary>
        private bool includeSourceLocation;

        /// <summary>
        /// Notifies the event sink that the document text has changed.
        /// </summary>
        /// <param name="editor">A <see cref="SyntaxEditor"/>.</param>
        /// <param name="e">An <see cref="EditorSnapshotChangedEventArgs"/> that contains event information.</param>
        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) => this.OnDocumentTextChanged(editor, e);

        /// <summary>
        /// Notifies the event sink that the document text is about to change.
        /// </summary>
        /// <param name="editor">A <see cref="SyntaxEditor"/>.</param>
        /// <param name="e">An <see cref="EditorSnapshotChangingEventArgs"/> that contains event information.</param>
        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) => this.OnDocumentTextChanging(editor, e);

        /// <summary>
        /// Processes an <see cref="IFieldResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IFieldResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IFieldResolverResult resolverResult) {
            // A result without its resolved field adds nothing; the false return keeps the field
            // filter button from being offered for it.
            if (resolverResult.Field == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            // Items are keyed by name, so a later result with the same name replaces an earlier
            // one of any kind, and only the last one reaches the list.
            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(CommonImageKind.FieldPublic), new FieldContentProvider(registry, resolverResult, false, this.DocstringDisplayMode, this.IncludeSourceLocation), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes an <see cref="IFunctionResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IFunctionResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IFunctionResolverResult resolverResult) {
            // A result without its resolved function adds nothing; the false return keeps the
            // function filter button from being offered for it.
            if (resolverResult.Function == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            // The icon follows the function's visibility, and the tag keeps the resolver result so
            // the function filter can recognize the item.
            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(resolverResult.Function.IsPublic ? CommonImageKind.MethodPublic : CommonImageKind.MethodPrivate), new FunctionContentProvider(registry, resolverResult, false, this.DocstringDisplayMode, this.IncludeSourceLocation), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes a known literal value item.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="itemText">The text of the item.</param>
        private static void ProcessKnownLiteralValue(Dictionary<string, ICompletionItem> items, string itemText) => items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(CommonImageKind.Keyword), null, itemText, null, null);

        /// <summary>
        /// Processes known literal values.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="pythonContext">The current <see cref="IPythonContext"/>.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private static bool ProcessKnownLiteralValues(Dictionary<string, ICompletionItem> items, IPythonContext pythonContext) {
            // The module branch is never taken because isModule stays false, so the first group of
            // values is added only in the global case.
            bool isGlobal = false;
            bool isModule = false;
            bool result = false;
            // A missing context or location is treated as global scope, which is the only case
            // that adds the known literal values.
            if ((pythonContext == null) || (pythonContext.Location == null)) {
                isGlobal = true;
            }

            // Writing into the same keyed dictionary means a resolved member whose name matches
            // one of these values is replaced by the keyword item.
            if (isGlobal || isModule) {
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(152));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(168));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(178));
                result = true;
            }

            if (isGlobal) {
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(192));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(202));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(210));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(226));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(240));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(254));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(274));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(284));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(294));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(306));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(318));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(334));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(352));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(362));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(374));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(390));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(398));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(414));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(422));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(430));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(450));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(458));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(470));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(484));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(500));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(510));
                ProcessKnownLiteralValue(items, TextCipher.ReadResourceString(524));
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Processes an <see cref="IModuleResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IModuleResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IModuleResolverResult resolverResult) {
            // A result without its resolved module adds nothing; the false return keeps the module
            // filter button from being offered for it.
            if (resolverResult.Module == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            // Modules take no docstring display mode, unlike fields, functions, types and
            // variables.
            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(CommonImageKind.Namespace), new ModuleContentProvider(registry, resolverResult, false, this.IncludeSourceLocation), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes an <see cref="IPackageResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IPackageResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private static bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IPackageResolverResult resolverResult) {
            // A result without its resolved package adds nothing; the false return keeps the
            // package filter button from being offered for it.
            if (resolverResult.Package == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            // Packages get neither a docstring display mode nor source location in their content.
            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(CommonImageKind.Assembly), new PackageContentProvider(registry, resolverResult, false), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes an <see cref="IParameterResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IParameterResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private static bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IParameterResolverResult resolverResult) {
            // A result without its resolved parameter adds nothing; the false return keeps the
            // variables filter button from being offered for it.
            if (resolverResult.Parameter == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(CommonImageKind.Parameter), new ParameterContentProvider(registry, resolverResult, false), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes an <see cref="ITypeResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="ITypeResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, ITypeResolverResult resolverResult) {
            // A result without its resolved type adds nothing; the false return keeps the class
            // filter button from being offered for it.
            if (resolverResult.Type == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(resolverResult.Type.IsPublic ? CommonImageKind.ClassPublic : CommonImageKind.ClassPrivate), new TypeContentProvider(registry, resolverResult, false, this.DocstringDisplayMode, this.IncludeSourceLocation), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Processes an <see cref="IVariableResolverResult"/>.
        /// </summary>
        /// <param name="items">The <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/> list of completion items.</param>
        /// <param name="registry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
        /// <param name="resolverResult">The <see cref="IVariableResolverResult"/> to process.</param>
        /// <returns><c>true</c> if anything was processed; otherwise, <c>false</c>.</returns>
        private bool ProcessResolverResult(Dictionary<string, ICompletionItem> items, IHighlightingStyleRegistry registry, IVariableResolverResult resolverResult) {
            if (resolverResult.Variable == null) {
                return false;
            }

            var itemText = resolverResult.Name;
            if (string.IsNullOrEmpty(itemText)) {
                return false;
            }

            // Constants get the constant icon and everything else the field icon; both share the
            // variables filter because it tests the tag, not the icon.
            items[itemText] = new CompletionItem(itemText, new CommonImageSourceProvider(!resolverResult.Variable.IsConstant ? CommonImageKind.FieldPublic : CommonImageKind.ConstantPublic), new VariableContentProvider(registry, resolverResult, false, this.DocstringDisplayMode, this.IncludeSourceLocation), itemText, null, resolverResult);
            return true;
        }

        /// <summary>
        /// Returns the <see cref="IPythonContext"/> for the specified view.
        /// </summary>
        /// <param name="view">The view from which to retrieve the context.</param>
        /// <returns>An <see cref="IPythonContext"/> for the <paramref name="view"/>.</returns>
        protected virtual IPythonContext CreateContext(IEditorView view) {
            if (view == null) {
                throw new ArgumentNullException(TextCipher.ReadResourceString(536));
            }

            // The context is built at the end of the selection, so with a selection it reflects
            // where the selection stops rather than where it starts.
            return new PythonContextFactory().CreateContext(view.Selection.EndSnapshotOffset, PythonContextKind.LexicalScope);
        }

#pragma warning disable CA1704
        /// <summary>
        /// Gets or sets how docstrings are displayed in IntelliPrompt content.
        /// </summary>
        /// <value>A <see cref="PythonDocstringDisplayMode"/> value indicating how docstrings are displayed.</value>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Docstring")]
        public PythonDocstringDisplayMode DocstringDisplayMode {
            get => this.docstringDisplayMode;
            set => this.docstringDisplayMode = value;
        }
#pragma warning restore CA1704

        /// <summary>
        /// Gets or sets whether intellisense popups should include source location.
        /// </summary>
        /// <value><c>true</c> if intellisense popups should include source location; otherwise, <c>false</c>.</value>
        public bool IncludeSourceLocation {
            get => this.includeSourceLocation;
            set => this.includeSourceLocation = value;
        }

        /// <summary>
        /// Called after the document text changes.
        /// </summary>
        /// <param name="editor">A <see cref="SyntaxEditor"/>.</param>
        /// <param name="e">An <see cref="EditorSnapshotChangedEventArgs"/> that contains event information.</param>
        protected virtual void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
            // Handled events and changes from other views are skipped so one typed character never
            // opens lists in more than one view.
            if ((editor == null) || (e == null) || e.Handled) {
                return;
            }

            if ((e.TextChange == null) || (e.TextChange.Source != editor.ActiveView)) {
                return;
            }

            // Only a single typed trigger string qualifies; pasted text or text from another
            // source does not match TypedText.
            if (e.TypedText == TextCipher.ReadResourceString(548)) {
                var currentToken = editor.ActiveView.GetReader().Token;
                // The token lexical state must match the one expected for the trigger, so typing
                // the trigger elsewhere does not open a list.
                if ((currentToken != null) && (currentToken.LexicalStateId == PythonLexicalStateId.Default)) {
                    // Automatic opening passes false so a lone match is shown in the popup instead
                    // of being committed without asking.
                    this.RequestSession(editor.ActiveView, false);
                }
            }
        }

        /// <summary>
        /// Called before the document text changes.
        /// </summary>
        /// <param name="editor">A <see cref="SyntaxEditor"/>.</param>
        /// <param name="e">An <see cref="EditorSnapshotChangingEventArgs"/> that contains event information.</param>
        protected virtual void OnDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) {
        }

        /// <summary>
        /// Called when a completion session is opening.
        /// </summary>
        /// <param name="session">The opening completion session.</param>
        /// <returns>
        /// <c>true</c> if the session should open; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool OnSessionOpening(ICompletionSession session) {
            if (session == null) {
                throw new ArgumentNullException(TextCipher.ReadResourceString(554));
            }

            // Items are sorted here because they are added in dictionary order, which does not
            // follow any display order.
            session.SortItems();
            return true;
        }

        /// <summary>
        /// Requests that a session of the provider's type be opened for the specified view.
        /// </summary>
        /// <param name="view">The <see cref="IEditorView"/> requesting the session.</param>
        /// <param name="canCommitWithoutPopup">Indicates whether a session should be committed if there is only one item available.</param>
        /// <returns>
        /// <c>true</c> if a session was successfully opened; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup) {
            if (view == null) {
                return false;
            }

            var pythonContext = this.CreateContext(view);
            if (pythonContext == null) {
                return false;
            }

            // A null location means no special region is known, so the comment and string checks
            // are skipped and completion goes ahead.
            if (pythonContext.Location != null) {
                // Make sure we're not in a comment
                if (pythonContext.Location == PythonContextLocations.Comment) {
                    return false;
                }

                // Check for a literal string
                if (pythonContext.Location == PythonContextLocations.LiteralString) {
                    return false;
                }
            }

            var itemsDictionary = new Dictionary<string, ICompletionItem>();

            // Check for literal values
            var targetLiteralExpression = pythonContext.TargetExpression as LiteralExpression;
            // Completion is refused while the caret is in numeric, boolean, null, underscore or
            // multi-part string literals, where no member list applies.
            if (targetLiteralExpression != null) {
                switch (targetLiteralExpression.Kind) {
                    case LiteralExpressionKind.Underscore:
                    case LiteralExpressionKind.Float:
                    case LiteralExpressionKind.Integer:
                    case LiteralExpressionKind.LongInteger:
                    case LiteralExpressionKind.MultiString:
                    case LiteralExpressionKind.Null:
                    case LiteralExpressionKind.Boolean:
                        return false;
                }
            }

            // Try to resolve for member list
            var currentResultSet = pythonContext.Resolve();
            // A null result set or list ends the request before any session is built.
            if ((currentResultSet == null) || (currentResultSet.Results == null)) {
                return false;
            }

            bool hasPackages = false, hasModules = false, hasTypes = false;
            bool hasFields = false, hasFunctions = false, hasParameters = false, hasVariables = false;
            bool hasPrivateMembers = false;
            var registry = view.HighlightingStyleRegistry;

            foreach (var currentResult in currentResultSet.Results) {
                // The private check runs on every result, even ones the processors later reject,
                // so the private tabs can appear for names that add no item.
                if (!hasPrivateMembers && (currentResult != null) && (currentResult.Name != null) && currentResult.Name.StartsWith(TextCipher.ReadResourceString(572), StringComparison.Ordinal)) {
                    hasPrivateMembers = true;
                }

                // The order of the type tests decides the kind of a result that implements more
                // than one interface; the first match wins.
                if (currentResult is IPackageResolverResult packageResult) {
                    hasPackages |= ProcessResolverResult(itemsDictionary, registry, packageResult);
                } else if (currentResult is IModuleResolverResult moduleResult) {
                    hasModules |= this.ProcessResolverResult(itemsDictionary, registry, moduleResult);
                } else if (currentResult is ITypeResolverResult typeResult) {
                    hasTypes |= this.ProcessResolverResult(itemsDictionary, registry, typeResult);
                } else if (currentResult is IFieldResolverResult fieldResult) {
                    hasFields |= this.ProcessResolverResult(itemsDictionary, registry, fieldResult);
                } else if (currentResult is IFunctionResolverResult functionResult) {
                    hasFunctions |= this.ProcessResolverResult(itemsDictionary, registry, functionResult);
                } else if (currentResult is IParameterResolverResult parameterResult) {
                    hasParameters |= ProcessResolverResult(itemsDictionary, registry, parameterResult);
                } else if (currentResult is IVariableResolverResult variableResult) {
                    hasVariables |= this.ProcessResolverResult(itemsDictionary, registry, variableResult);
                }
            }

            bool hasKnownLiteralValues = false;
            // Known literal values are only offered with no target expression, so they never
            // appear in a member list after an expression.
            if (pythonContext.TargetExpression == null) {
                hasKnownLiteralValues |= PythonCompletionProvider.ProcessKnownLiteralValues(itemsDictionary, pythonContext);
            }

            var session = new CompletionSession();
            session.CanCommitWithoutPopup = canCommitWithoutPopup;
            session.CanFilterUnmatchedItems = true;
            session.CommitCharacters = new CharClass(TextCipher.ReadResourceString(578));
            session.Context = pythonContext;
            session.MatchOptions = CompletionMatchOptions.UseAcronyms | CompletionMatchOptions.UseShorthand;

            // Every filter shortcut uses Alt plus one letter; the letters must stay distinct
            // across the kind buttons and the two tabs.
            var modifierKeys = ModifierKeys.Alt;
            // Variables, parameters and fields share one button because all three are shown as
            // plain data items.
            if (hasVariables || hasParameters || hasFields) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(642), (filterSession, item) =>
                    ((item.Tag is IVariableResolverResult) || (item.Tag is IParameterResolverResult) || (item.Tag is IFieldResolverResult)) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonVariablesToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.Parameter).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.V, modifierKeys)
                });
            }

            if (hasFunctions) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(688), (filterSession, item) =>
                    (item.Tag is IFunctionResolverResult) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonFunctionsToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.MethodPublic).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.F, modifierKeys)
                });
            }

            if (hasTypes) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(710), (filterSession, item) =>
                    (item.Tag is ITypeResolverResult) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonClassesToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.ClassPublic).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.C, modifierKeys)
                });
            }

            if (hasModules) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(728), (filterSession, item) =>
                    (item.Tag is IModuleResolverResult) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonModulesToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.Namespace).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.M, modifierKeys)
                });
            }

            if (hasPackages) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(746), (filterSession, item) =>
                    (item.Tag is IPackageResolverResult) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonPackagesToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.Assembly).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.P, modifierKeys)
                });
            }

            // This filter relies on every item having a CommonImageSourceProvider; an item with
            // any other provider would make the cast fail.
            if (hasKnownLiteralValues) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(766), (filterSession, item) =>
                    (((CommonImageSourceProvider)item.ImageSourceProvider).ImageKind == CommonImageKind.Keyword) ? CompletionFilterResult.Included : CompletionFilterResult.Excluded) {
                    DisplayMode = CompletionFilterDisplayMode.ToggleButton,
                    GroupName = TextCipher.ReadResourceString(664),
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonKeywordsToolTip),
                    Content = new CommonImageSourceProvider(CommonImageKind.Keyword).GetImageSource(),
                    KeyGesture = new KeyGesture(Key.K, modifierKeys)
                });
            }

            // A single filter button offers no choice
            if (session.Filters.Count == 1) {
                session.Filters.Clear();
            }

            // Tabs are added only when some name starts with the private prefix; otherwise the
            // public tab would hide nothing.
            if (hasPrivateMembers) {
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(786), (filterSession, item) =>
                    ((item.Text != null) && item.Text.StartsWith(TextCipher.ReadResourceString(572), StringComparison.Ordinal)) ? CompletionFilterResult.Excluded : CompletionFilterResult.Included) {
                    DisplayMode = CompletionFilterDisplayMode.Tab,
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterTabPublicText),
                    Content = SR.GetString(SRName.IntelliPromptCompletionFilterTabPublicText),
                    KeyGesture = new KeyGesture(Key.B, modifierKeys)
                });
                session.Filters.Add(new CompletionFilter(TextCipher.ReadResourceString(802), (filterSession, item) => CompletionFilterResult.Included) {
                    DisplayMode = CompletionFilterDisplayMode.AllTab,
                    ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterTabAllText),
                    Content = SR.GetString(SRName.IntelliPromptCompletionFilterTabAllText),
                    KeyGesture = new KeyGesture(Key.A, modifierKeys)
                });
            }

            // Adding in a batch lets the list update once instead of once per item.
            using (session.Items.CreateBatch()) {
                // Null entries are skipped even though the processors shown never store null.
                session.Items.AddRange(itemsDictionary.Values.Where(item => item != null));
            }

            // A derived provider can cancel here after items and filters are ready but before
            // anything is shown.
            if (!this.OnSessionOpening(session)) {
                return false;
            }

            // The count is checked after the hook, so an override that adds items can still open a
            // session that started empty.
            if (session.Items.Count <= 0) {
                return false;
            }

            // Scrolling happens before opening so the popup is placed at a caret that is on
            // screen.
            view.Scroller.ScrollToCaret();

            var initializationRange = pythonContext.InitializationSnapshotRange;
            if (initializationRange.HasValue) {
                var snapshotRange = initializationRange.Value;
                // A given range is used only when it starts before the caret, so partly typed text
                // is replaced; a range starting at the caret falls back to the default open.
                if (snapshotRange.StartOffset != pythonContext.SnapshotOffset.Offset) {
                    session.Open(view, snapshotRange.TextRange);
                    return true;
                }
            }

            session.Open(view);
            return true;
        }
    }
}
