/*
 * Builds the list of navigable symbols for Python code by walking the parsed syntax tree.
 * GetSymbols first checks that the request comes from the navigable symbol selector context and
 * that the document holds Python parse data with a tree. It then calls OnNodeFound on the tree
 * root at level zero. OnNodeFound recurses through the compilation unit, class and function nodes.
 * It adds one symbol, with an HTML label and a source range, for each named class or function that
 * has a body, and goes one hierarchy level deeper for its child statements. Symbol ranges are
 * built on the parse data's snapshot, not on the snapshot of the requested offset.
 */
#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Text.Languages.Python.Ast;
	using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Text;
	using Windows.Controls.SyntaxEditor.IntelliPrompt;
	using Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

	/// <summary>
	/// An <see cref="INavigableSymbolProvider"/> that provides <see cref="INavigableSymbol">INavigableSymbols</see> for a <see cref="Text.ITextSnapshot"/>.
	/// </summary>
	public class PythonNavigableSymbolProvider : INavigableSymbolProvider
	{
		/// <summary>
		/// These ids are compared with IAstNode.Id to choose how a node is handled; a node with any
		/// other id adds no symbol and is not descended into.
		/// </summary>
		private const int CompilationUnitNodeId = 14000;
		private const int ClassDeclarationNodeId = 14012;
		private const int FunctionDeclarationNodeId = 14030;

		/// <summary>
		/// Occurs when a node has been found.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void OnNodeFound(IList<INavigableSymbol> symbols, Text.ITextSnapshot snapshot, IAstNode node, int level)
		{
			// A null node, such as a null entry in a child statement list, is ignored.
			if (node != null)
			{
				// This stays null unless the node is a compilation unit with statements or a class
				// or function that produced a symbol, so only those nodes are recursed into.
				IList<Statement> childStatements = null;
				switch (node.Id)
				{
					case CompilationUnitNodeId:
						var compilationUnit = node as CompilationUnit;
						if ((compilationUnit != null) && (compilationUnit.HasStatements))
							childStatements = compilationUnit.Statements;
						break;
					case ClassDeclarationNodeId:
						var classDeclaration = node as ClassDeclaration;
						// A class with no name, an empty name or no body produces no symbol, and
						// its members are not walked.
						if ((classDeclaration != null) && (classDeclaration.Name != null) && (!String.IsNullOrEmpty(classDeclaration.Name.Text)) && (classDeclaration.Body != null))
						{
							if (classDeclaration.StartOffset.HasValue)
							{
								if (classDeclaration.EndOffset.HasValue)
								{
									// Names starting with "@" get a different colour from other
									// class names.
									var html = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "<b><font color=\"{0}\">", classDeclaration.Name.Text.StartsWith("@", StringComparison.Ordinal) ? "#660099" : "#0000FF"));
									html.Append(HtmlContentProvider.Escape(classDeclaration.Name.Text));
									var symbol = new NavigableSymbol()
									{
										ContentProvider = new HtmlContentProvider(html.ToString()),
										HierarchyLevel = level,
										SnapshotRange = new Text.TextSnapshotRange(snapshot, classDeclaration.StartOffset.Value, classDeclaration.EndOffset.Value)
									};
									symbols.Add(symbol);

									// Class members are visited at level + 1, so methods are
									// listed as children of their class.
									if (classDeclaration.Body.HasChildStatements)
										childStatements = classDeclaration.Body.ChildStatements;
								}
							}
						}
						break;
					case FunctionDeclarationNodeId:
						var functionDeclaration = node as FunctionDeclaration;
						if ((functionDeclaration != null) && (functionDeclaration.Name != null) && (!String.IsNullOrEmpty(functionDeclaration.Name.Text)) && (functionDeclaration.Body != null))
						{
							if (functionDeclaration.StartOffset.HasValue)
							{
								if (functionDeclaration.EndOffset.HasValue)
								{
									var html = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "<b><font color=\"{0}\">", functionDeclaration.Name.Text.StartsWith("@", StringComparison.Ordinal) ? "#990099" : "#6633FF"));
									html.Append(HtmlContentProvider.Escape(functionDeclaration.Name.Text));
									html.Append("<font color=\"#000000\"> (");
									if (functionDeclaration.HasParameters)
									{
										// This is cleared only after a parameter is written, so
										// skipped null or nameless parameters never cause a
										// leading or doubled ", ".
										var isFirstParam = true;
										foreach (var param in functionDeclaration.Parameters)
										{
											if ((param != null) && (param.Name != null) && (!String.IsNullOrEmpty(param.Name.Text)))
											{
												if (!isFirstParam)
													html.Append(", ");
												isFirstParam = false;

												// List parameters get a "*" prefix and keyword
												// parameters get "**"; any other kind is written
												// with only its name. For example, parameters a,
												// args (list) and kw (keyword) give "(a, *args,
												// **kw)".
												switch (param.Kind)
												{
													case ParameterKind.List:
														html.Append("*");
														break;
													case ParameterKind.Keyword:
														html.Append("**");
														break;
												}

												html.Append(HtmlContentProvider.Escape(param.Name.Text));
											}
										}
									}
									html.Append(")</font></i>");
									var symbol = new NavigableSymbol()
									{
										ContentProvider = new HtmlContentProvider(html.ToString()),
										HierarchyLevel = level,
										SnapshotRange = new Text.TextSnapshotRange(snapshot, functionDeclaration.StartOffset.Value, functionDeclaration.EndOffset.Value)
									};
									symbols.Add(symbol);

									if (functionDeclaration.Body.HasChildStatements)
										childStatements = functionDeclaration.Body.ChildStatements;
								}
							}
						}
						break;
				}

				// Depth follows nesting: a method in a top-level class gets level 1, and a
				// function defined inside that method gets level 2.
				if (childStatements != null)
					foreach (var childNode in childStatements)
						OnNodeFound(symbols, snapshot, childNode, level + 1);
			}
		}

		/// <summary>
		/// Gets symbols from the provider that match the specified context.
		/// </summary>
		/// <param name="context">The <see cref="INavigableRequestContext"/> that provides context.</param>
		/// <param name="snapshotOffset">The <see cref="Text.TextSnapshotOffset"/> from which symbols are sought.</param>
		/// <param name="parentSymbol">An optional parent <see cref="INavigableSymbol"/> being resolved.</param>
		/// <returns>A set of <see cref="INavigableSymbol"/> items.</returns>
		public virtual INavigableSymbolSet GetSymbols(INavigableRequestContext context, Text.TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (snapshotOffset.IsDeleted)
				throw new ArgumentOutOfRangeException("snapshotOffset");

			// Any other context falls through to the set built from null at the end.
			if (context == NavigableRequestContexts.NavigableSymbolSelector)
			{
				var document = snapshotOffset.Snapshot.Document as Text.ICodeDocument;
				if (document != null)
				{
					var parseData = document.ParseData as IPythonParseData;
					if (parseData != null)
					{
						if (parseData.Ast != null)
						{
							var resultSymbols = new List<INavigableSymbol>();
							// Symbols are produced only when no parent symbol is given, so the
							// whole tree comes back at once as a flat list ordered by hierarchy
							// level; a request with a parent gets an empty list.
							if (parentSymbol == null)
								this.OnNodeFound(resultSymbols, parseData.Snapshot, parseData.Ast, 0);
							return new NavigableSymbolSet(resultSymbols);
						}
					}
				}
			}

			// Reached when the context differs or when the document, the Python parse data or the
			// tree is missing.
			return new NavigableSymbolSet(null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonNavigableSymbolProvider"/> class.
		/// </summary>
		public PythonNavigableSymbolProvider()
		{
		}
	}
}
