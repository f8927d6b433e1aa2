/*
 * Turns a parsed Python compilation unit into reflection definitions for a module, its classes,
 * functions, parameters, variables and fields. GetImplicitModuleDefinition builds top-level
 * classes and functions through GetTypeDefinition and GetFunctionDefinition. It passes every other
 * top-level statement to CollectDocumentExports, which recurses into nested blocks and gathers
 * imports, variables, instance fields, return expressions and the names given to __all__. Each
 * definition is cached in reflectionDefinitionByAstNode under its AST node, so a node is built at
 * most once per builder. The expression each definition came from is kept in
 * expressionByReflectionDefinition, and BuildModule hands that map out with the module and the
 * base-class map.
 */
namespace QuaneniaSoftware.Internal;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Parsing;

/// <summary>
/// Builds reflection definitions for modules, classes, functions, parameters and variables from their AST nodes.
/// </summary>
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
internal class AstModuleBuilder
{
	/// <summary>
	/// Holds the base-class expressions of each class that lists at least one non-null base.
	/// GetTypeDefinition fills it and BuildModule returns it. Entries from earlier builds on the
	/// same instance stay.
	/// </summary>
	private readonly IDictionary<TypeDefinition, IList<Expression>> baseExpressionsByClassName;
	/// <summary>
	/// Cache from AST node to the definition built for it. The keys are the class or function
	/// declaration, the Parameter, or the SimpleName assigned to. Every Get and Create method
	/// except CreateVariableDefinition checks it first, so repeated requests for a node return the
	/// same object.
	/// </summary>
	private readonly IDictionary<IAstNode, IReflectionDefinition> reflectionDefinitionByAstNode;
	/// <summary>
	/// Maps a definition to its source expression. For variables and fields this is the right-hand
	/// side of the defining assignment, for parameters the annotation or default, and for functions
	/// the last return expression seen, which the return annotation then replaces if one is
	/// present.
	/// </summary>
	private readonly IDictionary<IReflectionDefinition, Expression> expressionByReflectionDefinition;

	/// <summary>
	/// Collects the names exported by a module from an expression assigned to or added to <c>__all__</c>.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void CheckDocumentExports(ModuleImportState? bag, Expression? expression, bool clear, List<IImportDefinition>? importDefinitions)
	{
		// Function bodies pass a null bag, so __all__ handling inside functions records nothing.
		if (bag == null)
			return;

		// This is set before the expression is checked. Even an __all__ whose value is null or of
		// an unrecognized kind makes the module publish its (possibly empty) name lists.
		bag.HasAllAssignment = true;

		// clear is true only for the outermost call made for a non-Addition assignment. For
		// example, `__all__ = ['a']` followed by `__all__ = ['b']` leaves [b], while `__all__ +=
		// ['b']` leaves [a, b]. Nested calls always pass false so that names accumulate.
		if (clear)
		{
			bag.ExportedNames.Clear();
			bag.FromImportNames.Clear();
		}

		// The flag and the clearing above have already taken effect, so an assignment of nothing
		// still empties the lists.
		if (expression == null)
			return;

		switch (expression.Id)
		{
			// Handles `__all__ = mod.__all__`. It looks for the first import whose alias, or
			// module text when there is no alias, equals the target name, and records that
			// module's text rather than its alias. For example, `import pkg.sub as s` followed by
			// `__all__ = s.__all__` adds "pkg.sub" to ExportedNames.
			case NodeIds.AttributeReferenceExpression:
				// __all__ = module.__all__
				if (expression is AttributeReferenceExpression target &&
						target.TargetExpression is {
							Id: NodeIds.SimpleName
						} &&
						target.Name is {
							Id: NodeIds.SimpleName,
							Text: "__all__"
						} &&
						target.TargetExpression is SimpleName s1 &&
						!string.IsNullOrEmpty(s1.Text))
				{
					foreach (var importDefinition in importDefinitions!)
					{
						if (importDefinition?.Source == null)
							continue;

						if ((importDefinition.Source.Alias ?? importDefinition.Source.Text) == s1.Text)
						{
							bag.ExportedNames.Add(importDefinition.Source.Text);
							break;
						}
					}
				}
				break;
			// Only the addition operator is followed. Both operands are scanned without clearing,
			// so `__all__ = ['a'] + m.__all__` yields one literal name and one exported module.
			case NodeIds.BinaryOperatorExpression:
				// __all__ = ? + ?
				if (expression is BinaryOperatorExpression { Operator: OperatorKind.Addition } binaryOperatorExpression)
				{
					CheckDocumentExports(bag, binaryOperatorExpression.LeftExpression, false, importDefinitions);
					CheckDocumentExports(bag, binaryOperatorExpression.RightExpression, false, importDefinitions);
				}
				break;
			// Only calls to a simple name equal to module_path or schema_registry are followed,
			// and each non-null argument is scanned as part of __all__. Calls to any other
			// function contribute nothing.
			case NodeIds.InvocationExpression:
				// __all__ = module_path(?)
				if (expression is InvocationExpression { HasArguments: true, TargetExpression: { Id: NodeIds.SimpleName } and SimpleName simpleName1 } invocationExpression && (simpleName1.Text == "module_path" || simpleName1.Text == "schema_registry"))
				{
					foreach (Argument argument in invocationExpression.Arguments)
					{
						if (argument != null)
							CheckDocumentExports(bag, argument.Expression, false, importDefinitions);
					}
				}
				break;
			// Each item is scanned on its own, so nested lists, tuples and parentheses inside the
			// list are unwrapped recursively.
			case NodeIds.ListExpression:
				// Sequence of ?
				ListExpression listExpression = (ListExpression)expression;
				foreach (Expression childExpression in listExpression.Items)
					CheckDocumentExports(bag, childExpression, false, importDefinitions);
				break;
			// Only the four string kinds contribute names. Numbers and other literals fall through
			// without effect.
			case NodeIds.LiteralExpression:
				// __all__ = 'foo' or "foo"
				LiteralExpression literalExpression = (LiteralExpression)expression;
				switch (literalExpression.Kind)
				{
					case LiteralExpressionKind.String:
					case LiteralExpressionKind.UnicodeString:
					case LiteralExpressionKind.LongString:
					case LiteralExpressionKind.LongUnicodeString:
						// StringValue still holds the prefix and quotes here. The steps below
						// strip them in the same way as GetLiteralString, without trimming or
						// escape handling.
						string name = literalExpression.StringValue;

						// Stop if the name is null or empty
						if (string.IsNullOrEmpty(name))
							break;

						// Remove leading 'u'
						if (name!.StartsWith("u", StringComparison.OrdinalIgnoreCase))
							name = name.Substring(1);

						// Triple quotes must be tested before single quotes because `"""a"""` also
						// starts with `"`. Testing the single quote first would leave `""a""`
						// instead of `a`. The closing quotes are removed only when present.
						if (name!.StartsWith("\"\"\"", StringComparison.OrdinalIgnoreCase))
						{
							name = name.Substring(3);
							if (name.EndsWith("\"\"\"", StringComparison.OrdinalIgnoreCase))
								name = name.Substring(0, name.Length - 3);
						}
						else if (name!.StartsWith("'''", StringComparison.OrdinalIgnoreCase))
						{
							name = name.Substring(3);
							if (name.EndsWith("'''", StringComparison.OrdinalIgnoreCase))
								name = name.Substring(0, name.Length - 3);
						}
						else if (name!.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
						{
							name = name.Substring(1);
							if (name.EndsWith("\"", StringComparison.OrdinalIgnoreCase))
								name = name.Substring(0, name.Length - 1);
						}
						else if (name!.StartsWith("'", StringComparison.OrdinalIgnoreCase))
						{
							name = name.Substring(1);
							if (name.EndsWith("'", StringComparison.OrdinalIgnoreCase))
								name = name.Substring(0, name.Length - 1);
						}

						// The stripped text is added as it is, so duplicates are kept. For
						// example, `'spam'` adds `spam`.
						bag.FromImportNames.Add(name!);
						break;
				}
				break;
			// Parentheses are unwrapped so that `__all__ = ('a')` is treated like the bare
			// literal.
			case NodeIds.ParenthesizedExpression:
				// (?), etc. found in __all__
				ParenthesizedExpression parenthesizedExpression = (ParenthesizedExpression)expression;
				CheckDocumentExports(bag, parenthesizedExpression.ChildExpression, false, importDefinitions);
				break;
			// A tuple is treated like a list, which covers `__all__ = 'a', 'b'`.
			case NodeIds.TupleExpression:
				// Tuple of ?
				TupleExpression tupleExpression = (TupleExpression)expression;
				foreach (Expression childExpression in tupleExpression.Items)
					CheckDocumentExports(bag, childExpression, false, importDefinitions);
				break;
		}
	}

	/// <summary>
	/// Collects the imports, variables, instance fields, return expressions and exported names found in the statement.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	[SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
	private void CollectDocumentExports(IModuleReference? module, List<IImportDefinition>? importDefinitions, Dictionary<string, IReflectionDefinition> symbolBag, ModuleImportState? exportBag, IFunctionDefinition? functionDefinition, ITypeDefinition? typeDefinition, string? selfName, IAstNode? element)
	{
		// A null element, such as a missing else or finally branch, ends recursion here. This lets
		// the callers below pass optional child statements without checking them first.
		if (element is not { Id: var elementId })
			return;

		// Statement kinds without a case add nothing. This includes class and function
		// declarations reached through nested blocks.
		switch (elementId)
		{
			case NodeIds.AssignmentStatement:
			{
				// __all__ = ?, module variables and instance variables
				if (element is not AssignmentStatement assignmentStatement || assignmentStatement.LeftExpression is not { })
					break;

				// Collect all variable definitions in left-hand expression (could be a tuple-wrapped expressions of this form a, (b, c)
				var leftExpressions = new List<Expression>();
				// Only one level of tuple unpacking is flattened. In `a, (b, c) = ...` the inner
				// tuple reaches the else branch below and defines nothing.
				if (assignmentStatement.LeftExpression.Id == NodeIds.TupleExpression)
				{
					if (assignmentStatement.LeftExpression is TupleExpression tupleExpression &&
							tupleExpression.HasItems)
					{
						foreach (Expression expression in tupleExpression.Items)
						{
							if (expression != null)
								leftExpressions.Add(expression);
						}
					}
				}
				else
				{
					leftExpressions.Add(assignmentStatement.LeftExpression);
				}

				foreach (Expression leftExpression in leftExpressions)
				{
					string? variableName = null;
					// Inside a method (selfName set), only `self.x = ...` targets are recorded and
					// plain names are skipped. At module level or in a plain function, only plain
					// names are recorded.
					if (selfName != null)
					{
						if (leftExpression.Id == NodeIds.AttributeReferenceExpression)
						{
							// Instance variables
							if (leftExpression is AttributeReferenceExpression { TargetExpression: { Id: NodeIds.SimpleName } and SimpleName targetName, Name: { Id: NodeIds.SimpleName } simpleName1 } &&
									targetName.Text == selfName)
							{
								// For example, `def __init__(me): me.count = 0` gives selfName
								// "me" and records a field "count" whose owner is typeDefinition.
								variableName = simpleName1.Text.Trim();
								// The bag is shared by a class body and all its methods, so the
								// first assignment to a name in traversal order defines the field.
								// Later assignments to the same name, and assignments without a
								// right-hand side, are skipped.
								if (!string.IsNullOrEmpty(variableName) && !symbolBag.ContainsKey(variableName) && assignmentStatement.RightExpression != null)
								{
									// The cache is keyed on the SimpleName node, so building the
									// same method body again reuses this field object.
									if (!reflectionDefinitionByAstNode.TryGetValue(simpleName1, out IReflectionDefinition? fieldDefinition))
									{
										fieldDefinition = new ReflectedFieldDefinition()
										{
											FieldName = variableName,
											DocumentationText = GetTrailingDocumentationComment(assignmentStatement),
											ModuleReference = module,
											OwnerType = typeDefinition
										};
										reflectionDefinitionByAstNode[simpleName1] = fieldDefinition;
										expressionByReflectionDefinition[fieldDefinition] = assignmentStatement.RightExpression;
									}

									symbolBag[variableName] = fieldDefinition;
								}
							}
						}
					}
					else if (leftExpression.Id == NodeIds.SimpleName)
					{
						if (leftExpression is SimpleName simpleName)
						{
							variableName = simpleName.Text.Trim();
							if (!string.IsNullOrEmpty(variableName) && !symbolBag.ContainsKey(variableName) && assignmentStatement.RightExpression != null)
							{
								if (!reflectionDefinitionByAstNode.TryGetValue(simpleName, out IReflectionDefinition? variableDefinition))
								{
									var variable = new ReflectedVariable();
									variable.VariableName = variableName;
									variable.DocumentationText = GetTrailingDocumentationComment(assignmentStatement);
									variable.ModuleReference = module;
									// TypeExprRange spans the right-hand side text when both of
									// its offsets are known, and is left unset otherwise.
									if (assignmentStatement.RightExpression.StartOffset.HasValue && assignmentStatement.RightExpression.EndOffset.HasValue)
										variable.TypeExprRange = new TextRange(assignmentStatement.RightExpression.StartOffset.Value, assignmentStatement.RightExpression.EndOffset.Value);

									variableDefinition = variable;
									reflectionDefinitionByAstNode[simpleName] = variableDefinition;
									expressionByReflectionDefinition[variableDefinition] = assignmentStatement.RightExpression;
								}

								// A function body gets a fresh bag from GetFunctionDefinition, so
								// its locals are dropped afterwards. They stay in the two caches.
								symbolBag[variableName] = variableDefinition;
							}

							// This runs even when __all__ was already in the bag, so every
							// assignment to __all__ is processed and not just the first.
							if (variableName == "__all__")
								CheckDocumentExports(exportBag, assignmentStatement.RightExpression, !(assignmentStatement.Operator == OperatorKind.Addition), importDefinitions);
						}
					}
					else
					{
						// Assignment to anything but names and attribute references do not define a variable (generally)
					}
				}
				break;
			}
			// Every child statement is scanned with the same module, function, type and self
			// context.
			case NodeIds.BlockStatement:
			{
				var blockStatement = (BlockStatement)element;
				if (!blockStatement.HasChildStatements)
					break;

				foreach (Statement childStatement in blockStatement.ChildStatements)
					CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, childStatement);

				break;
			}
			// Handles calls of the form `__all__.method(args)`. Each argument is scanned without
			// clearing, so the names add to any earlier __all__ value.
			case NodeIds.ExpressionStatement:
			{
				// __all__.?(?) calls that add exported names
				if (exportBag == null)
					break;

				var expressionStatement = (ExpressionStatement)element;
				if (expressionStatement.Expression is not { Id: NodeIds.InvocationExpression })
					break;

				var invocationExpression = (InvocationExpression)expressionStatement.Expression;
				if (!invocationExpression.HasArguments || invocationExpression.TargetExpression is not { Id: NodeIds.AttributeReferenceExpression })
					break;

				var attributeReferenceExpression = (AttributeReferenceExpression)invocationExpression.TargetExpression;
				if (!(attributeReferenceExpression.TargetExpression is { } && attributeReferenceExpression.TargetExpression.Id == NodeIds.SimpleName &&
						attributeReferenceExpression.Name is { } && attributeReferenceExpression.Name.Id == NodeIds.SimpleName))
					break;

				if (attributeReferenceExpression.TargetExpression is not SimpleName { Text: "__all__" })
					break;

				// The method name must equal one of two strings read from ResourceCipher. A call
				// to any other method on __all__ adds nothing.
				string methodName = attributeReferenceExpression.Name.Text;
				if (methodName != ResourceCipher.ReadString(47386) && methodName != ResourceCipher.ReadString(47602))
					break;

				foreach (Argument argument in invocationExpression.Arguments!)
				{
					if (argument is { })
						CheckDocumentExports(exportBag, argument.Expression, false, importDefinitions);
				}
				break;
			}
			// Only the loop body and the else branch are scanned. The loop target and the iterable
			// define nothing here.
			case NodeIds.ForStatement:
			{
				var forStatement = (ForStatement)element;
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, forStatement.LoopStatement);
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, forStatement.ElseStatement);
				break;
			}
			// Records the module text with no alias. Each listed name keeps its binding as its
			// alias, and names with empty text are dropped.
			case NodeIds.FromImportStatement:
			{
				// from X import Y
				if (importDefinitions == null)
					break;
				var fromImportStatement = (FromImportStatement)element;
				if (fromImportStatement.ModuleName is not { } ||
					string.IsNullOrEmpty(fromImportStatement.ModuleName.Original))
					break;

				var importDefinition = new ImportDefinition();
				importDefinition.source = new AliasedText(fromImportStatement.ModuleName.Original, null);

				if (fromImportStatement.HasIdentifiers)
				{
					var targets = new List<IAliasedText>();
					foreach (BoundName identifier in fromImportStatement.Identifiers!)
					{
						if (identifier is { } && !string.IsNullOrEmpty(identifier.Original))
							targets.Add(new AliasedText(identifier.Original, identifier.Binding));
					}

					// If every listed name was empty, the statement adds no import at all.
					if (targets.Count == 0)
						break;

					importDefinition.mergedNames = AliasedTextCollection.FromEnumerable(targets);
				}
				else
				{
					// When the statement lists no identifiers, the name list holds only
					// AliasedText.Default.
					importDefinition.mergedNames = AliasedTextCollection.FromEnumerable(new IAliasedText[] { AliasedText.Default });
				}

				importDefinitions.Add(importDefinition);
				break;
			}
			// All branch bodies and the else branch are scanned without evaluating the conditions.
			// Names defined in any branch are collected, and the first one in source order wins.
			case NodeIds.IfStatement:
			{
				// if x: (common in platform-specific modules), etc.
				var ifStatement = (IfStatement)element;
				if (ifStatement.HasConditions is false)
					break;

				foreach (IfStatementCondition ifStatementCondition in ifStatement.Conditions!)
				{
					if (ifStatementCondition is not null)
					{
						CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, ifStatementCondition.Statement);
					}
				}

				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, ifStatement.ElseStatement);
				break;
			}
			// Each non-empty dotted name becomes its own import, with its binding as the alias.
			// For example, `import a.b as c, d` adds (a.b, c) and then d.
			case NodeIds.ImportStatement:
			{
				// import X
				if (importDefinitions == null)
					break;
				var importStatement = (ImportStatement)element;
				if (importStatement.HasModuleNames is false)
					break;

				foreach (BoundName boundName in importStatement.ModuleNames!)
				{
					if (boundName is { } && !string.IsNullOrEmpty(boundName.Original))
					{
						var importDefinition = new ImportDefinition();
						importDefinition.source = new AliasedText(boundName.Original, boundName.Binding);
						importDefinitions.Add(importDefinition);
					}
				}
				break;
			}
			// A return is recorded only inside a function body. A later return overwrites an
			// earlier one, so the last in traversal order is kept until GetFunctionDefinition
			// replaces it with the return annotation, if there is one.
			case NodeIds.ReturnStatement:
			{
				if (functionDefinition == null)
					break;

				var returnStatement = (ReturnStatement)element;
				if (returnStatement.Expression == null)
					break;

				expressionByReflectionDefinition[functionDefinition] = returnStatement.Expression;
				break;
			}
			// The parts are scanned in the order try body, except clauses, else, finally. That
			// order decides which assignment wins in the bag and which return is kept.
			case NodeIds.TryStatement:
			{
				// try: import X
				var tryStatement = (TryStatement)element;
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, tryStatement.ExecutedStatement);
				if (tryStatement.HasExceptClauses)
				{
					foreach (TryStatementExceptClause tryStatementExceptClause in tryStatement.ExceptClauses!)
					{
						if (tryStatementExceptClause is not null)
						{
							CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, tryStatementExceptClause.Statement);
						}
					}
				}

				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, tryStatement.ElseStatement);
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, tryStatement.FinallyStatement);
				break;
			}
			// The loop body and else branch are scanned, and the condition is not.
			case NodeIds.WhileStatement:
			{
				var whileStatement = (WhileStatement)element;
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, whileStatement.LoopStatement);
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, whileStatement.ElseStatement);
				break;
			}
			// Only the body is scanned. Names bound by the with items are not recorded.
			case NodeIds.WithStatement:
			{
				var withStatement = (WithStatement)element;
				CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, functionDefinition, typeDefinition, selfName, withStatement.ChildStatement);
				break;
			}
		}
	}

	/// <summary>
	/// Returns the documentation string in the statement that directly follows the specified <see cref="AssignmentStatement"/>.
	/// </summary>
	/// <param name="assignmentStatement">An <see cref="AssignmentStatement"/>.</param>
	/// <returns>The documentation string that follows the assignment, if any.</returns>
	private static string? GetTrailingDocumentationComment(AssignmentStatement? assignmentStatement)
	{
		// The assignment must be a direct child of its parent, because the lookup uses the
		// parent's Children list.
		var parentNode = assignmentStatement?.Parent;
		if (parentNode is not { HasChildren: true })
			return null;

		// For example, children [assignment, "doc string", ...] give index 0, and the literal at
		// index 1 is returned. If the assignment is the last child, the result is null.
		var assignmentStatementIndex = parentNode.Children.IndexOf(assignmentStatement);
		if (assignmentStatementIndex == -1 || (assignmentStatementIndex + 1) >= parentNode.Children.Count)
			return null;

		var nextNode = parentNode.Children[assignmentStatementIndex + 1];
		// Only an expression statement can supply the text, and GetLiteralString still returns
		// null unless it is a string literal.
		if (nextNode is { Id: NodeIds.ExpressionStatement })
			return GetLiteralString(nextNode as ExpressionStatement);

		return null;
	}

	/// <summary>
	/// Returns the documentation string at the start of the specified <see cref="BlockStatement"/>.
	/// </summary>
	/// <param name="blockStatement">An <see cref="BlockStatement"/>.</param>
	/// <returns>The documentation string at the start of the block, if any.</returns>
	private static string? GetAssociatedComment(BlockStatement? blockStatement)
	{
		// Only the first statement of the block is examined, following the Python docstring
		// position. A later string literal is ignored.
		if (blockStatement is { HasChildStatements: true })
		{
			Statement? firstStatement = blockStatement.ChildStatements.FirstOrDefault();
			if (firstStatement is { Id: var firstStatementId })
			{
				if (firstStatementId == NodeIds.ExpressionStatement)
					return GetLiteralString(firstStatement as ExpressionStatement);
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the cleaned-up text of the string literal if the expression statement's expression is a string literal.
	/// </summary>
	/// <param name="expressionStatement">An <see cref="ExpressionStatement"/>.</param>
	/// <returns>The cleaned-up string literal text, if the statement is a string literal expression statement.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private static string? GetLiteralString(ExpressionStatement? expressionStatement)
	{
		if (expressionStatement is not { Expression: { Id: NodeIds.LiteralExpression } })
			return null;

		if (expressionStatement.Expression is not LiteralExpression { StringValue: { } } literalExpression)
			return null;

		// Non-string literals, such as numbers, give null rather than text.
		switch (literalExpression.Kind)
		{
			case LiteralExpressionKind.String:
			case LiteralExpressionKind.UnicodeString:
			case LiteralExpressionKind.LongString:
			case LiteralExpressionKind.LongUnicodeString:
				break;
			default:
				return null;
		}

		string text = literalExpression.StringValue;
		// An empty value is returned as an empty string, not null.
		if (string.IsNullOrEmpty(text))
			return text;

		// Remove leading 'u'
		bool isUnicode = text.StartsWith("u", StringComparison.OrdinalIgnoreCase);
		if (isUnicode)
			text = text.Substring(1);

		// Remove the quotes
		if (text.StartsWith("\"\"\"", StringComparison.OrdinalIgnoreCase))
		{
			// The length check stops a lone `"""` (length 3, which both starts and ends with the
			// quotes) from being cut with a negative length, and it gives an empty string instead.
			// For example, `"""abc"""` has length 9, so Substring(3, 3) gives `abc`.
			if (text.EndsWith("\"\"\"", StringComparison.OrdinalIgnoreCase) && text.Length >= 6)
				text = text.Substring(3, text.Length - 6);
			else
				text = text.Substring(3);
		}
		else if (text.StartsWith("'''", StringComparison.OrdinalIgnoreCase))
		{
			if (text.EndsWith("'''", StringComparison.OrdinalIgnoreCase) && text.Length >= 6)
				text = text.Substring(3, text.Length - 6);
			else
				text = text.Substring(3);
		}
		else if (text.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
		{
			// For example, `"x"` has length 3, so Substring(1, 1) gives `x`. A lone `"` has length
			// 1, so only the opening quote is dropped, which gives an empty string.
			if (text.EndsWith("\"", StringComparison.OrdinalIgnoreCase) && text.Length >= 2)
				text = text.Substring(1, text.Length - 2);
			else
				text = text.Substring(1);
		}
		else if (text.StartsWith("'", StringComparison.OrdinalIgnoreCase))
		{
			if (text.EndsWith("'", StringComparison.OrdinalIgnoreCase) && text.Length >= 2)
				text = text.Substring(1, text.Length - 2);
			else
				text = text.Substring(1);
		}

		// Skip a first line that holds only whitespace
		int lineBreakIndex = text.IndexOfAny(new[] { '\r', '\n' });
		if (lineBreakIndex != -1 && string.IsNullOrWhiteSpace(text.Substring(0, lineBreakIndex)))
		{
			// A CR followed by LF is skipped as one break, so no stray LF is left at the start.
			if (text[lineBreakIndex] == '\r' && lineBreakIndex + 1 < text.Length && text[lineBreakIndex + 1] == '\n')
				lineBreakIndex++;

			text = text.Substring(lineBreakIndex + 1);
		}

		// Measure the leading whitespace of the first line
		int indentLength = 0;
		// Counts the whitespace before the first visible character. It stops at a line break so
		// that an all-blank line does not count into the next one.
		foreach (char ch in text)
		{
			if (!char.IsWhiteSpace(ch) || ch == '\r' || ch == '\n')
				break;

			indentLength++;
		}

		// Every occurrence of either ResourceCipher string followed by this indent is replaced by
		// that string alone. Text after those strings therefore loses the same indent that the
		// first line had.
		if (indentLength > 0)
		{
			string indent = text.Substring(0, indentLength);
			text = text.Replace(ResourceCipher.ReadString(66844) + indent, ResourceCipher.ReadString(66844)).Replace(ResourceCipher.ReadString(66850) + indent, ResourceCipher.ReadString(66850));
		}

		text = text.Trim();
		// Escape processing is skipped for empty text, for u-prefixed text, and for text that has
		// no backslash.
		if (string.IsNullOrEmpty(text) || isUnicode || text.IndexOf('\\') == -1)
			return text;

		// Process backslash sequences
		return text
			.Replace(ResourceCipher.ReadString(66856), ResourceCipher.ReadString(66864))
			.Replace(ResourceCipher.ReadString(66904), "'")
			.Replace(ResourceCipher.ReadString(66912), "\"")
			.Replace(ResourceCipher.ReadString(66920), string.Empty)
			.Replace(ResourceCipher.ReadString(66928), string.Empty)
			.Replace(ResourceCipher.ReadString(66936), string.Empty)
			.Replace(ResourceCipher.ReadString(66944), string.Empty)
			.Replace(ResourceCipher.ReadString(66952), string.Empty)
			.Replace(ResourceCipher.ReadString(66960), string.Empty)
			.Replace(ResourceCipher.ReadString(66968), string.Empty)
			.Replace(ResourceCipher.ReadString(66864), ResourceCipher.ReadString(840));
	}

	/// <summary>
	/// Returns the name of the first method argument.
	/// </summary>
	/// <param name="functionDeclaration">An <see cref="FunctionDeclaration"/>.</param>
	/// <returns>The name of the first method argument.</returns>
	private static string? GetNameOfFirstMethodArgument(FunctionDeclaration? functionDeclaration)
	{
		// This takes whatever the first parameter is called, not only `self`. It returns null when
		// there are no parameters or the first name is blank, and the name is trimmed.
		if (functionDeclaration is { HasParameters: true })
		{
			var firstParameter = functionDeclaration.Parameters![0];
			if (firstParameter is { Name: { } } && !string.IsNullOrEmpty(firstParameter.Name.Text))
				return firstParameter.Name.Text.Trim();
		}

		return null;
	}

	/// <summary>
	/// Collects the function parameters for the function definition.
	/// </summary>
	/// <param name="functionDefinition">The <see cref="ReflectedFunctionDefinition"/>.</param>
	/// <param name="functionDeclaration">An <see cref="FunctionDeclaration"/>.</param>
	private void CollectFunctionParameters(ReflectedFunctionDefinition functionDefinition, FunctionDeclaration functionDeclaration)
	{
		// Null parameters, and those CreateParameterDefinition rejects for an empty name, are
		// skipped. ParameterCollection stays unset when none remain.
		if (functionDeclaration.HasParameters)
		{
			var list = new List<IParameterDefinition>();
			foreach (Parameter parameter in functionDeclaration.Parameters!)
			{
				if (parameter == null)
					continue;

				var parameterDefinition = CreateParameterDefinition(parameter);
				if (parameterDefinition != null)
					list.Add(parameterDefinition);
			}

			if (list.Count > 0)
				functionDefinition.ParameterCollection = ParameterDefinitionCollection.Create(list);
		}
	}

	/// <summary>
	/// Returns an <see cref="IModuleDefinition"/> for the module name and compilation unit.
	/// </summary>
	/// <param name="moduleName">The name of the module.</param>
	/// <param name="compilationUnit">A <see cref="CompilationUnit"/>.</param>
	/// <returns>An <see cref="IModuleDefinition"/>.</returns>
	private IModuleDefinition GetImplicitModuleDefinition(string moduleName, CompilationUnit? compilationUnit)
	{
		var importDefinitions = new List<IImportDefinition>();
		var classDefinitions = new List<ITypeDefinition>();
		var functionDefinitions = new List<IFunctionDefinition>();
		var symbolBag = new Dictionary<string, IReflectionDefinition>();
		var exportBag = new ModuleImportState();
		var moduleDefinition = new ModuleDefinition(moduleName);
		IModuleReference module = new FileModuleReference(moduleName);

		// Only top-level statements are checked for declarations. Classes and functions nested in
		// if or try blocks are not built, because CollectDocumentExports has no case for them.
		if (compilationUnit is { HasStatements: true })
		{
			foreach (Statement childStatement in compilationUnit.Statements)
			{
				if (childStatement == null)
					continue;

				switch (childStatement.Id)
				{
					case NodeIds.ClassDeclaration:
						var typeDefinition = GetTypeDefinition(module, childStatement as ClassDeclaration);
						if (typeDefinition != null)
							classDefinitions.Add(typeDefinition);
						break;
					case NodeIds.FunctionDeclaration:
						var functionDefinition = GetFunctionDefinition(module, childStatement as FunctionDeclaration);
						if (functionDefinition != null)
							functionDefinitions.Add(functionDefinition);
						break;
					default:
						// With no function, type or self name given, only plain-name assignments
						// become module variables, and the import list and export bag are filled
						// here.
						CollectDocumentExports(module, importDefinitions, symbolBag, exportBag, null, null, null, childStatement);
						break;
				}
			}
		}

		// Each collection is assigned only when it has entries, and it keeps its default
		// otherwise.
		if (importDefinitions.Count > 0)
			moduleDefinition.imports = ImportCollection.FromItems(importDefinitions);

		if (classDefinitions.Count > 0)
			moduleDefinition.types = TypeDefinitionCollection.Create(classDefinitions);

		if (functionDefinitions.Count > 0)
			moduleDefinition.functions = FunctionCollection.FromItems(functionDefinitions);

		// At module level the bag holds only ReflectedVariable objects, and OfType keeps those
		// that implement IVariableDefinition.
		if (symbolBag.Count > 0)
			moduleDefinition.variables = VariableDefinitionCollection.WrapOrEmpty(symbolBag.Values.OfType<IVariableDefinition>());

		// The public names are set only when __all__ was assigned or extended, even if the lists
		// ended up empty. Otherwise both are left untouched. The bag's own lists are handed over
		// directly.
		if (exportBag.HasAllAssignment)
		{
			moduleDefinition.externalPublicNames = exportBag.ExportedNames;
			moduleDefinition.publicNames = exportBag.FromImportNames;
		}

		return moduleDefinition;
	}

	/// <summary>
	/// Returns an <see cref="IFunctionDefinition"/> from the module and AST element.
	/// </summary>
	/// <param name="module">An <see cref="IModuleReference"/>.</param>
	/// <param name="element">An <see cref="FunctionDeclaration"/>.</param>
	/// <returns>An <see cref="IFunctionDefinition"/>.</returns>
	private IFunctionDefinition? GetFunctionDefinition(IModuleReference? module, FunctionDeclaration? element)
	{
		// Functions without a name, or with an empty name, yield null and are not cached.
		if (element is { Name: { } } && !string.IsNullOrEmpty(element.Name.Text))
		{
			if (!reflectionDefinitionByAstNode.TryGetValue(element, out IReflectionDefinition? reflectionDefinition))
			{
				var functionDefinition = new ReflectedFunctionDefinition();
				functionDefinition.FunctionName = element.Name.Text.Trim();
				functionDefinition.ModuleReference = module;
				// For a method, this builds or fetches its declaring class first, and building a
				// class also builds its methods through the other overload. A null DeclaringClass
				// gives a null owner.
				functionDefinition.OwnerType = GetTypeDefinition(module, element.DeclaringClass);
				functionDefinition.DocumentationText = GetAssociatedComment(element.Body);
				// The class and static flags are copied only when the declaration is a method.
				if (element.IsMethod)
				{
					functionDefinition.ClassMethodFlag = element.IsClassMethod;
					functionDefinition.StaticMethodFlag = element.IsStaticMethod;
				}
				if (element.StartOffset.HasValue && element.EndOffset.HasValue)
					functionDefinition.FunctionRange = new TextRange(element.StartOffset.Value, element.EndOffset.Value);

				CollectFunctionParameters(functionDefinition, element);

				// A throwaway bag is used, and the null import list and export bag mean that
				// imports and __all__ in the body are ignored. The scan still records local
				// variables in the caches and the last return expression for this function.
				var symbolBag = new Dictionary<string, IReflectionDefinition>();
				CollectDocumentExports(module, null, symbolBag, null, functionDefinition, null, null, element.Body);
				reflectionDefinition = functionDefinition;
				// The function is cached only after its parameters and body have been processed.
				reflectionDefinitionByAstNode[element] = reflectionDefinition;
				// A return annotation overwrites any return expression recorded during the body
				// scan, so the annotation takes precedence.
				if (element.ReturnAnnotationExpression != null)
					expressionByReflectionDefinition[reflectionDefinition] = element.ReturnAnnotationExpression;
			}

			return reflectionDefinition as IFunctionDefinition;
		}

		return null;
	}

	/// <summary>
	/// Returns an <see cref="IFunctionDefinition"/> from the module and AST element.
	/// </summary>
	/// <param name="module">An <see cref="IModuleReference"/>.</param>
	/// <param name="declaringType">The <see cref="TypeDefinition"/> that declares the method.</param>
	/// <param name="element">An <see cref="FunctionDeclaration"/>.</param>
	/// <param name="symbolBag">The bag of the type's fields, to which instance variables assigned in the method are added.</param>
	/// <returns>An <see cref="IFunctionDefinition"/>.</returns>
	private IFunctionDefinition? GetFunctionDefinition(IModuleReference? module, TypeDefinition declaringType, FunctionDeclaration? element, Dictionary<string, IReflectionDefinition> symbolBag)
	{
		if (element is { Name: { } } && !string.IsNullOrEmpty(element.Name.Text))
		{
			if (!reflectionDefinitionByAstNode.TryGetValue(element, out IReflectionDefinition? reflectionDefinition))
			{
				var functionDefinition = new ReflectedFunctionDefinition();
				functionDefinition.FunctionName = element.Name.Text.Trim();
				functionDefinition.ModuleReference = module;
				// The owner is the class being built, given by the caller, rather than being
				// looked up from DeclaringClass.
				functionDefinition.OwnerType = declaringType;
				functionDefinition.DocumentationText = GetAssociatedComment(element.Body);
				// Unlike the other overload, the flags are copied without checking IsMethod.
				functionDefinition.ClassMethodFlag = element.IsClassMethod;
				functionDefinition.StaticMethodFlag = element.IsStaticMethod;
				if (element.StartOffset.HasValue && element.EndOffset.HasValue)
					functionDefinition.FunctionRange = new TextRange(element.StartOffset.Value, element.EndOffset.Value);

				CollectFunctionParameters(functionDefinition, element);

				// The first parameter name is used as the self name for every method, static ones
				// included. Its `name.x = ...` assignments become fields in the class's shared
				// bag.
				string? selfName = GetNameOfFirstMethodArgument(element);
				CollectDocumentExports(module, null, symbolBag, null, functionDefinition, declaringType, selfName, element.Body);
				reflectionDefinition = functionDefinition;
				reflectionDefinitionByAstNode[element] = reflectionDefinition;
				if (element.ReturnAnnotationExpression != null)
					expressionByReflectionDefinition[reflectionDefinition] = element.ReturnAnnotationExpression;
			}

			return reflectionDefinition as IFunctionDefinition;
		}

		return null;
	}

	/// <summary>
	/// Returns an <see cref="IParameterDefinition"/> from the specified <see cref="Parameter"/>.
	/// </summary>
	/// <param name="parameter">A <see cref="Parameter"/>.</param>
	/// <returns>An <see cref="IParameterDefinition"/>.</returns>
	public IParameterDefinition? CreateParameterDefinition(Parameter parameter)
	{
		if (parameter is null)
		{
			throw new ArgumentNullException(nameof(parameter));
		}

		// Unnamed parameters give null and are not cached.
		if (parameter.Name is null || string.IsNullOrEmpty(parameter.Name.Text))
			return null;

		if (!reflectionDefinitionByAstNode.TryGetValue(parameter, out IReflectionDefinition? reflectionDefinition))
		{
			ParameterDefinitionKind kind;
			// Tuple and Dictionary kinds map directly, and any other kind is Optional when it has
			// a default and Normal otherwise. For example, `b=1` becomes Optional.
			switch (parameter.Kind)
			{
				case ParameterKind.Tuple:
					kind = ParameterDefinitionKind.Tuple;
					break;
				case ParameterKind.Dictionary:
					kind = ParameterDefinitionKind.Dictionary;
					break;
				default:
					if (parameter.InitializerExpression is not null)
						kind = ParameterDefinitionKind.Optional;
					else
						kind = ParameterDefinitionKind.Normal;
					break;
			}
			// The parameter name is used untrimmed, unlike function, class and variable names.
			reflectionDefinition = new ParameterDefinition(parameter.Name.Text, kind);
			reflectionDefinitionByAstNode[parameter] = reflectionDefinition;
			// The annotation takes precedence over the default as the type source, so `x: int = 0`
			// stores `int`.
			if (parameter.AnnotationExpression is not null)
				expressionByReflectionDefinition[reflectionDefinition] = parameter.AnnotationExpression;
			else if (parameter.InitializerExpression is not null)
				expressionByReflectionDefinition[reflectionDefinition] = parameter.InitializerExpression;
		}

		return reflectionDefinition as IParameterDefinition;
	}

	/// <summary>
	/// Returns an <see cref="ITypeDefinition"/> from the module and AST element.
	/// </summary>
	/// <param name="module">An <see cref="IModuleReference"/>.</param>
	/// <param name="element">An <see cref="ClassDeclaration"/>.</param>
	/// <returns>An <see cref="ITypeDefinition"/>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private ITypeDefinition? GetTypeDefinition(IModuleReference? module, ClassDeclaration? element)
	{
		if (element is { Name: { } } && !string.IsNullOrEmpty(element.Name.Text))
		{
			if (!reflectionDefinitionByAstNode.TryGetValue(element, out IReflectionDefinition? reflectionDefinition))
			{
				var typeDefinition = new TypeDefinition();
				typeDefinition.typeName = element.Name.Text.Trim();
				if (element.StartOffset.HasValue && element.EndOffset.HasValue)
					typeDefinition.sourceRange = new TextRange(element.StartOffset.Value, element.EndOffset.Value);

				// Null base entries are dropped, and the class is added to
				// baseExpressionsByClassName only when at least one base remains.
				List<Expression>? baseClassExpressions = null;
				if (element.HasInheritance && element.Inheritance is { })
				{
					var baseClassNameElements = new List<Expression>();
					foreach (Expression? baseClassExpression in element.Inheritance)
					{
						if (baseClassExpression is not { })
							continue;

						baseClassNameElements.Add(baseClassExpression);
					}

					if (baseClassNameElements.Count > 0)
						baseClassExpressions = baseClassNameElements;
				}

				if (baseClassExpressions is not null)
					baseExpressionsByClassName[typeDefinition] = baseClassExpressions;

				var methodDefinitions = new List<IFunctionDefinition>();
				var symbolBag = new Dictionary<string, IReflectionDefinition>();
				var typeDefinitions = new List<ITypeDefinition>();
				// The docstring and module reference are set only when the body has statements. A
				// class with an empty body keeps them unset.
				if (element.Body is { HasChildStatements: true })
				{
					typeDefinition.docstringText = GetAssociatedComment(element.Body);
					typeDefinition.moduleReference = module;

					// Only direct assignments, nested classes and functions in the body are
					// handled. Members inside if or try blocks in the class body are not
					// collected.
					foreach (var childStatement in element.Body.ChildStatements)
					{
						if (childStatement == null)
							continue;

						switch (childStatement.Id)
						{
							// Class-level assignments to plain names become static fields.
							// Attribute targets and nested tuples are skipped.
							case NodeIds.AssignmentStatement:
							{
								// var = x
								if (childStatement is not AssignmentStatement assignmentStatement || assignmentStatement.LeftExpression is null)
									break;

								// Collect all variable definitions in left-hand expression (could be a tuple-wrapped expressions of this form a, (b, c)
								var leftExpressions = new List<Expression>();
								if (assignmentStatement.LeftExpression.Id == NodeIds.TupleExpression)
								{
									if (assignmentStatement.LeftExpression is TupleExpression tupleExpression &&
										tupleExpression.HasItems)
									{
										foreach (Expression expression in tupleExpression.Items)
										{
											if (expression != null)
												leftExpressions.Add(expression);
										}
									}
								}
								else
								{
									leftExpressions.Add(assignmentStatement.LeftExpression);
								}

								foreach (Expression leftExpression in leftExpressions)
								{
									if (leftExpression.Id != NodeIds.SimpleName || leftExpression is not SimpleName simpleName)
										continue;

									string variableName = simpleName.Text.Trim();
									// Because the bag is shared with the methods, an earlier
									// `self.x` in a method that comes first in the body keeps x
									// from being redefined here, and the reverse also holds.
									if (string.IsNullOrEmpty(variableName) || symbolBag.ContainsKey(variableName) || assignmentStatement.RightExpression is null)
										continue;

									if (!reflectionDefinitionByAstNode.TryGetValue(simpleName, out reflectionDefinition))
									{
										reflectionDefinition = new ReflectedFieldDefinition()
										{
											FieldName = variableName,
											DocumentationText = GetTrailingDocumentationComment(assignmentStatement),
											IsStaticFlag = true,
											ModuleReference = module,
											OwnerType = typeDefinition
										};
										reflectionDefinitionByAstNode[simpleName] = reflectionDefinition;
										expressionByReflectionDefinition[reflectionDefinition] = assignmentStatement.RightExpression;
									}

									symbolBag[variableName] = reflectionDefinition;
								}
								break;
							}
							// A nested class is built recursively with its own bag, and it is
							// listed only in this class's nested collection.
							case NodeIds.ClassDeclaration:
							{
								// class x:
								var typeDefinition2 = GetTypeDefinition(module, childStatement as ClassDeclaration);
								if (typeDefinition2 != null)
									typeDefinitions.Add(typeDefinition2);

								break;
							}
							// Methods share this class's bag so that the instance fields they
							// assign join the class's fields.
							case NodeIds.FunctionDeclaration:
							{
								// def x():
								var methodDefinition = GetFunctionDefinition(module, typeDefinition, childStatement as FunctionDeclaration, symbolBag);
								if (methodDefinition != null)
									methodDefinitions.Add(methodDefinition);

								break;
							}
						}
					}
				}

				if (methodDefinitions.Count > 0)
					typeDefinition.methodCollection = FunctionCollection.FromItems(methodDefinitions);

				if (typeDefinitions.Count > 0)
					typeDefinition.nestedTypeCollection = TypeDefinitionCollection.Create(typeDefinitions);

				// OfType keeps only field definitions, and only this class's bag feeds the
				// collection.
				if (symbolBag.Count > 0)
					typeDefinition.fieldCollection = FieldDefinitionCollection.CreateFromItems(symbolBag.Values.OfType<IFieldDefinition>());

				// The class is cached only after its members are built.
				reflectionDefinition = typeDefinition;
				reflectionDefinitionByAstNode[element] = reflectionDefinition;
			}

			return reflectionDefinition as ITypeDefinition;
		}

		return null;
	}

	/// <summary>
	/// Returns an <see cref="IFunctionDefinition"/> for a <see cref="FunctionDeclaration"/>.
	/// </summary>
	/// <param name="containingModuleName">The name of module that contains the statement.</param>
	/// <param name="element">A <see cref="FunctionDeclaration"/>.</param>
	/// <returns>An <see cref="IFunctionDefinition"/>.</returns>
	public IFunctionDefinition? CreateModuleFunction(string containingModuleName, FunctionDeclaration element)
	{
		// A null or empty module name leaves the module reference null rather than creating an
		// empty one.
		IModuleReference? module = null;
		if (!string.IsNullOrEmpty(containingModuleName))
			module = new FileModuleReference(containingModuleName);

		return GetFunctionDefinition(module, element);
	}

	/// <summary>
	/// Returns a <see cref="ITypeDefinition"/>.
	/// </summary>
	/// <param name="containingModuleName">The name of module that contains the statement.</param>
	/// <param name="element">A <see cref="ClassDeclaration"/>.</param>
	/// <returns>A <see cref="ITypeDefinition"/>.</returns>
	public ITypeDefinition? CreateModuleClass(string containingModuleName, ClassDeclaration element)
	{
		// As with functions, an empty module name gives a class with no module reference.
		IModuleReference? module = null;
		if (!string.IsNullOrEmpty(containingModuleName))
			module = new FileModuleReference(containingModuleName);

		return GetTypeDefinition(module, element);
	}

	/// <summary>
	/// Returns an <see cref="IVariableDefinition"/>.
	/// </summary>
	/// <param name="containingModuleName">The name of the module that contains the element.</param>
	/// <param name="element">A <see cref="SimpleName"/>.</param>
	/// <returns>An <see cref="IVariableDefinition"/>.</returns>
	[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
	public IVariableDefinition? CreateVariableDefinition(string containingModuleName, SimpleName element)
	{
		// This path is not cached, so each call returns a new variable object.
		if (element is null)
		{
			throw new ArgumentNullException(nameof(element));
		}

		if (string.IsNullOrEmpty(element.Text))
			return null;

		var name = element.Text.Trim();

		var variableDefinition = new ReflectedVariable();
		variableDefinition.VariableName = name;
		variableDefinition.ModuleReference = new FileModuleReference(containingModuleName);
		// Here TypeExprRange spans the name itself, whereas variables collected from assignments
		// span the right-hand side.
		if (element.StartOffset.HasValue && element.EndOffset.HasValue)
			variableDefinition.TypeExprRange = new TextRange(element.StartOffset.Value, element.EndOffset.Value);

		// The documentation is looked up only when the name is the whole left side of its
		// assignment, so a name inside a tuple target gets none.
		if (element.Parent is AssignmentStatement { } assignmentStatement && assignmentStatement.LeftExpression == element)
			variableDefinition.DocumentationText = GetTrailingDocumentationComment(assignmentStatement);

		return variableDefinition;
	}

	/// <summary>
	/// Builds the module definition for a compilation unit, along with the base class expressions and the expressions associated with reflection definitions.
	/// </summary>
	/// <param name="moduleName">The name of a module.</param>
	/// <param name="element">A <see cref="CompilationUnit"/>.</param>
	/// <returns>The module definition, the base class expressions by class and the expressions by reflection definition.</returns>
	public Tuple<IModuleDefinition, IDictionary<TypeDefinition, IList<Expression>>, IDictionary<IReflectionDefinition, Expression>> BuildModule(string moduleName, CompilationUnit element)
	{
		// The module is built from scratch on each call.
		if (string.IsNullOrEmpty(moduleName))
			throw new ArgumentNullException(nameof(moduleName));

		if (element is null)
			throw new ArgumentNullException(nameof(element));
		
		// The builder's own dictionaries are returned rather than copies, so they also hold
		// entries from earlier builds on this instance.
		return Tuple.Create(GetImplicitModuleDefinition(moduleName, element), baseExpressionsByClassName, expressionByReflectionDefinition);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AstModuleBuilder"/> class.
	/// </summary>
	public AstModuleBuilder()
	{
		// Each builder starts with empty maps, and a fresh builder is needed to keep builds apart.
		baseExpressionsByClassName = new Dictionary<TypeDefinition, IList<Expression>>();
		reflectionDefinitionByAstNode = new Dictionary<IAstNode, IReflectionDefinition>();
		expressionByReflectionDefinition = new Dictionary<IReflectionDefinition, Expression>();
	}

	/// <summary>
	/// Represents the names a module exports through <c>__all__</c>.
	/// </summary>
	private class ModuleImportState
	{
		/// <summary>
		/// Backs ExportedNames, which holds module texts found through `mod.__all__` references.
		/// The list is handed to the module definition without being copied.
		/// </summary>
		private readonly List<string> names;
		/// <summary>
		/// Backs FromImportNames, which holds the stripped string literals listed in __all__.
		/// </summary>
		private readonly List<string> fromImportNames;
		/// <summary>
		/// CheckDocumentExports sets this as soon as any __all__ value is handled.
		/// GetImplicitModuleDefinition publishes the lists only when it is true.
		/// </summary>
		private bool hasAllAssignment;

		/// <summary>
		/// Gets the names exported through the <c>__all__</c> of imported modules.
		/// </summary>
		/// <returns>The exported names.</returns>
		public IList<string> ExportedNames
		{
			get => names;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the module assigns <c>__all__</c>.
		/// </summary>
		public bool HasAllAssignment
		{
			get => hasAllAssignment;
			set => hasAllAssignment = value;
		}

		/// <summary>
		/// Gets the names listed as string literals in <c>__all__</c>.
		/// </summary>
		/// <returns>The listed names.</returns>
		public IList<string> FromImportNames
		{
			get => fromImportNames;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleImportState"/> class.
		/// </summary>
		public ModuleImportState()
		{
			names = new List<string>();
			fromImportNames = new List<string>();
		}
	}

	/// <summary>
	/// The AST node identifiers that are examined.
	/// </summary>
	private static class NodeIds
	{
		/// <summary>
		/// Each constant is compared with a node's Id before the switch cases cast the node. Those
		/// casts rely on each value matching the node type that shares its name.
		/// </summary>
		public const int AssignmentStatement = 14003;
		public const int AttributeReferenceExpression = 14004;
		public const int BinaryOperatorExpression = 14006;
		public const int BlockStatement = 14007;
		public const int ClassDeclaration = 14012;
		public const int ExpressionStatement = 14027;
		public const int ForStatement = 14028;
		public const int FromImportStatement = 14029;
		public const int FunctionDeclaration = 14030;
		public const int IfStatement = 14034;
		public const int ImportStatement = 14036;
		public const int InvocationExpression = 14037;
		public const int ListExpression = 14042;
		public const int LiteralExpression = 14043;
		public const int ParenthesizedExpression = 14049;
		public const int ReturnStatement = 14056;
		public const int SimpleName = 14059;
		public const int TryStatement = 14067;
		public const int TupleExpression = 14069;
		public const int WhileStatement = 14073;
		public const int WithStatement = 14075;
	}
}
