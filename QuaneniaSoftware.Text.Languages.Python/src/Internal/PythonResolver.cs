using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// IResolver implementation that holds the project, the import recursion limit and an optional
	/// callback for types the source does not declare. All per-resolution state lives in
	/// ResolverScope objects created for each call, and the only instance state changed after
	/// construction is the two settable properties.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class PythonResolver : IResolver
	{
		/// <summary>
		/// Lock taken for the whole body of every Resolve call, so only one resolution runs at a
		/// time on one instance. ResolveDeclaredType and ApplyInferredTypes call Resolve again on
		/// the same thread, which works because C# lock statements are re-entrant for the owning
		/// thread.
		/// </summary>
		private object syncRoot;
		/// <summary>
		/// Upper bound that AddImportMembers compares its recursionLevel against. The constructor
		/// sets it to 10.
		/// </summary>
		private int maximumImportRecursionLevel;
		private IProject project;
		/// <summary>
		/// Optional hook read by ResolveUnknownReturnType. While it is null, InferElementType
		/// returns nothing and ResolveDeclaredType falls back to the builtin object type.
		/// </summary>
		private Func<IReflectionDefinition, ITypeReference> unknownReturnTypeReferenceCallback;

		/// <summary>
		/// Adds a class declaration as a class-level result (TypeIsInstance false). This happens
		/// when the declaration has a non-empty name, that name node is not excludedNode (the child
		/// the upward walk in ResolveName came from), and the name equals the requested name or no
		/// name was requested. The definition comes from the active module through
		/// FindReflectedDefinition when it can be found there; otherwise the host builds one from
		/// the declaration. Returns true only when a type was added.
		/// </summary>
		private bool ResolveClassDeclaration(ResolverScope scope, ClassDeclaration classDecl, IAstNode excludedNode, string name)
		{
			bool resolved = false;
			if ((classDecl != null) && (classDecl.Name != null) && (classDecl.Name != excludedNode) && !string.IsNullOrEmpty(classDecl.Name.Text) && ((name == null) || ((classDecl.Name != null) && (classDecl.Name.Text == name))))
			{
				ITypeDefinition type = (FindReflectedDefinition(scope, classDecl) as ITypeDefinition) ?? scope.Host().CreateModuleClass(scope.SourcePath(), classDecl);
				if (type != null)
				{
					resolved = true;
					scope.AddType(type, null, false);
					if (name != null) { return resolved; }
				}
			}
			return resolved;
		}
		/// <summary>
		/// Finds the bindings visible at the request position and adds them to the scope. A
		/// non-null name is looked up; a null name lists everything. The walk starts at the parent
		/// of the request expression, or at the context's containing node when there is no
		/// expression, and climbs parent by parent. Each enclosing construct contributes the names
		/// it binds. With a name, the walk returns at the first construct that yields it, so inner
		/// bindings shadow outer ones and builtins are consulted only after every enclosing scope
		/// has failed.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveName(ResolverScope scope, string name)
		{
			if (scope == null) { throw new ArgumentNullException(ResourceCipher.ReadString(240)); }
			bool resolved = false;
			IResolverRequest request = scope.Request();
			if (request != null)
			{
				// Becomes true once the walk has climbed past a function or class declaration. It
				// is passed as includeFollowing to ResolveStatements, so from inside a body,
				// classes and functions declared later in an enclosing block are also visible;
				// Python code inside a body can refer to them once the body runs. The body's own
				// block is visited before its declaration node, so that innermost block still sees
				// only preceding statements.
				bool isInsideDeclaration = false;
				IAstNode startNode = (request.Expression != null) ? request.Expression.Parent : null;
				if (startNode == null) { startNode = (request.Context != null) ? request.Context.ContainingAstNode : null; }
				IAstNode node = startNode;
				if (node != null)
				{
					// The position used to find the current statement when the walk starts at a
					// list level where the child node is not one of the statements. It is the
					// expression start, or else the context's target offset, and may stay null.
					int? offset = (request.Expression != null) ? request.Expression.StartOffset : (int?)null;
					if (!offset.HasValue)
					{
						offset = ((request.Context != null) && request.Context.TargetSnapshotOffset.HasValue) ? request.Context.TargetSnapshotOffset.Value.Offset : (int?)null;
					}
					// The child the walk just came from. ResolveStatements uses it to scan only
					// the statements before it, and the for, with and declaration cases use it to
					// skip the very name node being resolved.
					IAstNode previousNode = null;
					while (node != null)
					{
						switch (node.Id)
						{
							// An enclosing block contributes the statements before the current
							// one, plus later declarations once the walk is inside a declaration.
							case PythonAstNodeId.BlockStatement:
								BlockStatement blockStatement = node as BlockStatement;
								if ((blockStatement != null) && blockStatement.HasChildStatements)
								{
									resolved |= ResolveStatements(scope, blockStatement.ChildStatements, previousNode, offset, name, isInsideDeclaration);
									if (resolved && (name != null)) { return resolved; }
								}
								break;
							// The loop variable is visible only when climbing into the for
							// statement from its body or other parts, not from the element
							// expression itself. Its type is inferred from the enumerable
							// expression by InferElementType.
							case PythonAstNodeId.ForStatement:
								ForStatement forStatement = node as ForStatement;
								if ((forStatement != null) && (forStatement.ElementExpression != null) && (forStatement.ElementExpression != previousNode) && (forStatement.ElementExpression.Id == PythonAstNodeId.SimpleName))
								{
									resolved |= ResolveVariableName(scope, forStatement.ElementExpression as SimpleName, name, null, forStatement.EnumerableExpression);
									if (resolved && (name != null)) { return resolved; }
								}
								break;
							// An except target is bound to the type of the except condition. The
							// condition is inferred with typeIsInstance false, so it must resolve
							// to a class; for example, a condition naming class E gives the target
							// variable type E. Any other result leaves the variable untyped.
							case PythonAstNodeId.TryStatementExceptClause:
								TryStatementExceptClause exceptClause = node as TryStatementExceptClause;
								if ((exceptClause != null) && (exceptClause.TargetExpression != null) && (exceptClause.TargetExpression.Id == PythonAstNodeId.SimpleName))
								{
									ITypeDefinition exceptionType = (exceptClause.ConditionExpression != null) ? InferExpressionType(scope, exceptClause.ConditionExpression, false) : null;
									resolved |= ResolveVariableName(scope, exceptClause.TargetExpression as SimpleName, name, exceptionType, null);
									if (resolved && (name != null)) { return resolved; }
								}
								break;
							// A with target gets a variable with no type, so member completion on
							// it depends on later inference.
							case PythonAstNodeId.WithStatement:
								WithStatement withStatement = node as WithStatement;
								if ((withStatement != null) && (withStatement.TargetExpression != null) && (withStatement.TargetExpression != previousNode) && (withStatement.TargetExpression.Id == PythonAstNodeId.SimpleName))
								{
									resolved |= ResolveVariableName(scope, withStatement.TargetExpression as SimpleName, name, null, null);
									if (resolved && (name != null)) { return resolved; }
								}
								break;
							// Climbing out of a function makes its parameters visible
							// (includeParameters true). The function's own name is visible too,
							// unless the function is a method.
							case PythonAstNodeId.FunctionDeclaration:
								resolved |= ResolveFunctionDeclaration(scope, node as FunctionDeclaration, previousNode, name, true);
								if (resolved && (name != null)) { return resolved; }
								isInsideDeclaration = true;
								break;
							// Climbing out of a class makes the class name visible.
							case PythonAstNodeId.ClassDeclaration:
								resolved |= ResolveClassDeclaration(scope, node as ClassDeclaration, previousNode, name);
								if (resolved && (name != null)) { return resolved; }
								isInsideDeclaration = true;
								break;
							// Top-level statements are scanned last among source scopes, backward
							// from the statement that contains the start node.
							case PythonAstNodeId.CompilationUnit:
								CompilationUnit compilationUnit = node as CompilationUnit;
								if ((compilationUnit != null) && compilationUnit.HasStatements)
								{
									resolved |= ResolveStatements(scope, compilationUnit.Statements, previousNode, offset, name, isInsideDeclaration);
									if (resolved && (name != null)) { return resolved; }
								}
								break;
						}
						// Climbs one level up. previousNode keeps the node just left for the
						// checks on the next level.
						previousNode = node;
						node = previousNode.Parent;
					}
				}
				// Builtins come after every source scope, so a module-level definition with the
				// same name as a builtin wins when a name is given. With a null name, builtins are
				// appended to everything already collected.
				resolved |= AddBuiltins(scope, name);
				if (resolved) { return resolved; }
			}
			return resolved;
		}
		/// <summary>
		/// Adds a function's parameters, its own name, or both. Methods never match by name here
		/// (isFunctionMatch stays false); they are reached through AddMembers on their type. With
		/// includeParameters, each parameter named name (or every parameter when name is null) is
		/// added, and a matching parameter returns before the function name is considered. The
		/// definition comes from the active module when FindReflectedDefinition finds it; otherwise
		/// the host creates one from the declaration.
		/// </summary>
		private bool ResolveFunctionDeclaration(ResolverScope scope, FunctionDeclaration functionDecl, IAstNode excludedNode, string name, bool includeParameters)
		{
			bool resolved = false;
			if ((functionDecl != null) && (functionDecl.Name != null) && (functionDecl.Name != excludedNode) && !string.IsNullOrEmpty(functionDecl.Name.Text))
			{
				bool isFunctionMatch = false;
				if (!functionDecl.IsMethod) { isFunctionMatch = (name == null) || ((functionDecl.Name != null) && (functionDecl.Name.Text == name)); }
				if (includeParameters || isFunctionMatch)
				{
					IFunctionDefinition function = (FindReflectedDefinition(scope, functionDecl) as IFunctionDefinition) ?? scope.Host().CreateModuleFunction(scope.SourcePath(), functionDecl);
					if (function != null)
					{
						if (includeParameters)
						{
							IParameterDefinitionCollection parameters = function.Parameters;
							if (parameters != null)
							{
								for (int index = 0; index < ((ICollection<IParameterDefinition>)parameters).Count; index++)
								{
									IParameterDefinition parameter = ((IList<IParameterDefinition>)parameters)[index];
									if (parameter != null)
									{
										if ((name == null) || (parameter.Name == name))
										{
											resolved = true;
											ITypeDefinition parameterType = null;
											bool typeIsInstance = true;
											// The first parameter of a non-static method is typed
											// as the declaring type. For class C, the first
											// parameter of an ordinary method becomes a C instance
											// (TypeIsInstance true), while in a class method it
											// becomes the class C itself (TypeIsInstance false).
											// All other parameters are added untyped, marked as
											// instances.
											if ((index == 0) && !function.IsStaticMethod)
											{
												parameterType = function.DeclaringType;
												typeIsInstance = !function.IsClassMethod;
											}
											scope.AddParameter(parameter, null, parameterType, typeIsInstance);
											if (name != null) { return resolved; }
										}
									}
								}
							}
						}
						// The function's own name is added after its parameters as a plain,
						// uninvoked function reference.
						if (isFunctionMatch)
						{
							resolved = true;
							scope.AddFunction(function, null, FunctionReferenceKind.FunctionReference, null, null);
							return resolved;
						}
					}
				}
			}
			return resolved;
		}
		/// <summary>
		/// Creates a variable definition for one simple name through the host and adds it to the
		/// scope. The text is trimmed before it is compared with name. When enumerableExpression is
		/// given, the type argument is replaced by InferElementType's result, which may be null.
		/// Returns true only when a variable was created and added.
		/// </summary>
		private bool ResolveVariableName(ResolverScope scope, SimpleName simpleName, string name, ITypeDefinition type, Expression enumerableExpression)
		{
			bool resolved = false;
			string text;
			if ((simpleName != null) && !string.IsNullOrEmpty(text = simpleName.Text.Trim()) && ((name == null) || (text == name)))
			{
				IVariableDefinition variable = scope.Host().CreateVariableDefinition(scope.SourcePath(), simpleName);
				if (variable != null)
				{
					if (enumerableExpression != null) { type = InferElementType(scope, enumerableExpression); }
					scope.AddVariable(variable, null, type);
					resolved = true;
				}
			}
			return resolved;
		}
		/// <summary>
		/// Adds names bound by a statement list, scanning backward from the current statement so
		/// the nearest preceding binding is found first. The current index is the position of
		/// currentNode in the list. If currentNode is not in the list, the current statement is the
		/// first one whose end offset lies beyond offset. For example, with statements ending at
		/// 10, 20 and 30 and offset 15, index 1 is current and only index 0 is scanned backward.
		/// With no offset, the index runs to Count and every statement is scanned.
		/// </summary>
		private bool ResolveStatements(ResolverScope scope, IList<Statement> statements, IAstNode currentNode, int? offset, string name, bool includeFollowing)
		{
			bool resolved = false;
			if (statements != null)
			{
				int currentIndex = (currentNode != null) ? statements.IndexOf(currentNode as Statement) : -1;
				if (currentIndex == -1)
				{
					// Clearing currentNode here changes the start of the forward scan below: it
					// starts at currentIndex itself, so a declaration that contains the offset
					// also counts as following.
					currentNode = null;
					for (currentIndex = 0; currentIndex < statements.Count; currentIndex++)
					{
						Statement statement = statements[currentIndex];
						if ((statement != null) && statement.EndOffset.HasValue && offset.HasValue && (statement.EndOffset.Value > offset)) { break; }
					}
				}
				for (int index = currentIndex - 1; index >= 0; index--)
				{
					Statement previousStatement = statements[index];
					if (previousStatement != null)
					{
						resolved |= ResolveStatement(scope, previousStatement, name);
						if (resolved && (name != null)) { return resolved; }
					}
				}
				// Only class and function declarations are taken from statements after the current
				// one; assignments and imports that follow do not bind yet.
				if (includeFollowing)
				{
					for (int index = currentIndex + ((currentNode != null) ? 1 : 0); index < statements.Count; index++)
					{
						Statement followingStatement = statements[index];
						if (followingStatement == null) { continue; }
						switch (followingStatement.Id)
						{
							case PythonAstNodeId.ClassDeclaration:
								ClassDeclaration classDecl = followingStatement as ClassDeclaration;
								resolved |= ResolveClassDeclaration(scope, classDecl, null, name);
								if (resolved && (name != null)) { return resolved; }
								break;
							case PythonAstNodeId.FunctionDeclaration:
								FunctionDeclaration functionDecl = followingStatement as FunctionDeclaration;
								resolved |= ResolveFunctionDeclaration(scope, functionDecl, null, name, false);
								if (resolved && (name != null)) { return resolved; }
								break;
						}
					}
				}
			}
			return resolved;
		}
		/// <summary>
		/// Adds the names one statement binds and recurses into the bodies of compound statements
		/// (blocks, loops, if, try, with). With a name, it returns as soon as a binding is found.
		/// Each branch returns a Boolean that tells whether anything was added, and callers combine
		/// those with OR.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveStatement(ResolverScope scope, Statement statement, string name)
		{
			bool resolved = false;
			if (statement != null)
			{
				switch (statement.Id)
				{
					// Assert statements can add a type hint for a name through
					// ResolveAssertCondition. With a null name they contribute nothing.
					case PythonAstNodeId.AssertStatement:
						AssertStatement assertStatement = statement as AssertStatement;
						if ((assertStatement != null) && (assertStatement.ConditionExpression != null))
						{
							resolved |= ResolveAssertCondition(scope, assertStatement.ConditionExpression, name);
							if (resolved) { return resolved; }
						}
						break;
					// Type inference from the right-hand side runs only for a targeted lookup
					// (non-null name). Listings built with a null name carry assigned variables
					// without inferred types. ApplyAssignmentType reads the result that
					// ResolveAssignmentTarget has just added, so the two calls must stay in this
					// order.
					case PythonAstNodeId.AssignmentStatement:
						AssignmentStatement assignmentStatement = statement as AssignmentStatement;
						if ((assignmentStatement != null) && (assignmentStatement.LeftExpression != null) && (assignmentStatement.RightExpression != null))
						{
							resolved |= ResolveAssignmentTarget(scope, assignmentStatement.LeftExpression, name);
							if (resolved && (name != null)) { ApplyAssignmentType(scope, assignmentStatement.LeftExpression, assignmentStatement.RightExpression); return resolved; }
						}
						break;
					case PythonAstNodeId.BlockStatement:
						BlockStatement blockStatement = statement as BlockStatement;
						if ((blockStatement != null) && blockStatement.HasChildStatements)
						{
							foreach (Statement childStatement in blockStatement.ChildStatements)
							{
								resolved |= ResolveStatement(scope, childStatement, name);
								if (resolved && (name != null)) { return resolved; }
							}
						}
						break;
					case PythonAstNodeId.ClassDeclaration:
						resolved |= ResolveClassDeclaration(scope, statement as ClassDeclaration, null, name);
						if (resolved) { return resolved; }
						break;
					// A for statement binds its element variable, typed from the enumerable, and
					// then any names bound in its loop body and else body.
					case PythonAstNodeId.ForStatement:
						ForStatement forStatement = statement as ForStatement;
						if (forStatement != null)
						{
							if ((forStatement.ElementExpression != null) && (forStatement.ElementExpression.Id == PythonAstNodeId.SimpleName))
							{
								resolved |= ResolveVariableName(scope, forStatement.ElementExpression as SimpleName, name, null, forStatement.EnumerableExpression);
								if (resolved && (name != null)) { return resolved; }
							}
							resolved |= ResolveStatement(scope, forStatement.LoopStatement, name);
							if (resolved && (name != null)) { return resolved; }
							resolved |= ResolveStatement(scope, forStatement.ElseStatement, name);
							if (resolved) { return resolved; }
						}
						break;
					// The module is resolved into a child scope, so the import result itself never
					// reaches the caller's scope; only the members taken from it do. The final
					// ResolveImport argument is true only for a from-import without identifiers.
					case PythonAstNodeId.FromImportStatement:
						FromImportStatement fromImportStatement = statement as FromImportStatement;
						if ((fromImportStatement != null) && (fromImportStatement.ModuleName != null))
						{
							ResolverScope importScope = scope.CreateChild();
							if (ImportPathResolver.ResolveImport(importScope, Project, fromImportStatement.ModuleName.Original, fromImportStatement.ModuleName.Binding, false, !fromImportStatement.HasIdentifiers))
							{
								IResolverResult importResult = importScope.LastResult();
								if (importResult != null)
								{
									IPackageResolverResult packageResult = (importResult.Kind == ResolverResultKind.Package) ? importResult as IPackageResolverResult : null;
									IModuleResolverResult moduleResult = (importResult.Kind == ResolverResultKind.Module) ? importResult as IModuleResolverResult : null;
									// When the scope is not enabled, a from-import only counts if
									// its package or module has the same package path as the
									// current module (compared case-insensitively). Anything else,
									// or a missing current module, ends the statement with false
									// before any member is added.
									if (!scope.IsEnabled())
									{
										IModuleDefinition currentModule = scope.Module();
										if (currentModule != null)
										{
											if (packageResult != null)
											{
												if (string.Compare(currentModule.PackagePath, packageResult.Package.Path, StringComparison.OrdinalIgnoreCase) != 0) { return false; }
											}
											else
											{
												if ((moduleResult != null) && (string.Compare(currentModule.PackagePath, moduleResult.Module.PackagePath, StringComparison.OrdinalIgnoreCase) != 0)) { return false; }
											}
										}
										else { return false; }
									}
									// Explicit identifiers are matched against name through their
									// resolved binding. For a package, the members of its
									// initialization module (AddPackageMembers) are tried first,
									// then the package's own contents (AddFromPackage), using each
									// identifier's original text and binding.
									if (fromImportStatement.HasIdentifiers)
									{
										foreach (BoundName identifier in fromImportStatement.Identifiers)
										{
											if ((identifier != null) && ((name == null) || (identifier.ResolvedBinding == name)))
											{
												if (packageResult != null)
												{
													IPackageDefinition identifierPackage = GetPackageDefinition(scope, packageResult.Package);
													resolved |= AddPackageMembers(scope, identifierPackage, identifier.Original, identifier.Binding, false, 0);
													if (resolved && (name != null)) { return resolved; }
													if (identifierPackage != null)
													{
														resolved |= ImportPathResolver.AddFromPackage(scope, identifierPackage, identifier.Original, identifier.Binding, null, false, false);
														if (resolved && (name != null)) { return resolved; }
													}
												}
												else if ((moduleResult != null) && (moduleResult.Module != null))
												{
													IModuleDefinition identifierModule = GetModuleDefinition(scope, moduleResult.Module);
													if (identifierModule != null)
													{
														resolved |= AddModuleMembers(scope, null, identifierModule, identifier.Original, identifier.Binding, false, 0);
														if (resolved && (name != null)) { return resolved; }
													}
												}
											}
										}
									}
									else
									{
										// With no identifiers, every member of the imported module
										// or package is added, limited to its public names
										// (filterByPublicNames true), and still filtered by name
										// when one is given.
										if (packageResult != null)
										{
											IPackageDefinition importedPackage = GetPackageDefinition(scope, packageResult.Package);
											resolved |= AddPackageMembers(scope, importedPackage, name, null, true, 0);
											if (resolved) { return resolved; }
										}
										else if ((moduleResult != null) && (moduleResult.Module != null))
										{
											IModuleDefinition importedModule = GetModuleDefinition(scope, moduleResult.Module);
											if (importedModule != null)
											{
												resolved |= AddModuleMembers(scope, null, importedModule, name, null, true, 0);
												if (resolved) { return resolved; }
											}
										}
									}
								}
							}
						}
						break;
					case PythonAstNodeId.FunctionDeclaration:
						resolved |= ResolveFunctionDeclaration(scope, statement as FunctionDeclaration, null, name, false);
						if (resolved) { return resolved; }
						break;
					// With a null name, every imported module name is resolved through its
					// ResolvedFirstName. With a name, only the entry whose ResolvedBinding equals
					// it is resolved: an aliased entry (Binding set) resolves its full original
					// text, and an unaliased one only its first name.
					case PythonAstNodeId.ImportStatement:
						ImportStatement importStatement = statement as ImportStatement;
						if ((importStatement != null) && importStatement.HasModuleNames)
						{
							foreach (BoundName moduleName in importStatement.ModuleNames)
							{
								if (moduleName == null) { continue; }
								if (name == null)
								{
									if (ImportPathResolver.ResolveImport(scope, Project, moduleName.ResolvedFirstName, moduleName.Binding, false, false)) { resolved = true; }
								}
								else
								{
									if (moduleName.ResolvedBinding == name)
									{
										string importName = (moduleName.Binding != null) ? moduleName.Original : moduleName.ResolvedFirstName;
										if (ImportPathResolver.ResolveImport(scope, Project, importName, moduleName.Binding, false, false)) { resolved = true; return resolved; }
									}
								}
							}
						}
						break;
					case PythonAstNodeId.IfStatement:
						IfStatement ifStatement = statement as IfStatement;
						if ((ifStatement != null) && ifStatement.HasConditions)
						{
							foreach (IfStatementCondition condition in ifStatement.Conditions)
							{
								if (condition != null)
								{
									resolved |= ResolveStatement(scope, condition.Statement, name);
									if (resolved && (name != null)) { return resolved; }
								}
							}
							Statement ifElseStatement = ifStatement.ElseStatement;
							resolved |= ResolveStatement(scope, ifElseStatement, name);
							if (resolved) { return resolved; }
						}
						break;
					// The try body, each except body, the else body and the finally body are all
					// scanned, in that order. Except targets are not bound here; ResolveName binds
					// them only while climbing through the clause.
					case PythonAstNodeId.TryStatement:
						TryStatement tryStatement = statement as TryStatement;
						if (tryStatement != null)
						{
							resolved |= ResolveStatement(scope, tryStatement.ExecutedStatement, name);
							if (tryStatement.HasExceptClauses)
							{
								foreach (TryStatementExceptClause exceptClause in tryStatement.ExceptClauses)
								{
									if (exceptClause != null)
									{
										resolved |= ResolveStatement(scope, exceptClause.Statement, name);
										if (resolved && (name != null)) { return resolved; }
									}
								}
							}
							Statement tryElseStatement = tryStatement.ElseStatement;
							resolved |= ResolveStatement(scope, tryElseStatement, name);
							if (resolved && (name != null)) { return resolved; }
							Statement finallyStatement = tryStatement.FinallyStatement;
							resolved |= ResolveStatement(scope, finallyStatement, name);
							if (resolved) { return resolved; }
						}
						break;
					case PythonAstNodeId.WhileStatement:
						WhileStatement whileStatement = statement as WhileStatement;
						if (whileStatement != null)
						{
							resolved |= ResolveStatement(scope, whileStatement.LoopStatement, name);
							if (resolved && (name != null)) { return resolved; }
							resolved |= ResolveStatement(scope, whileStatement.ElseStatement, name);
							if (resolved) { return resolved; }
						}
						break;
					case PythonAstNodeId.WithStatement:
						WithStatement withStatement = statement as WithStatement;
						if (withStatement != null)
						{
							resolved |= ResolveStatement(scope, withStatement.ChildStatement, name);
							if (resolved) { return resolved; }
						}
						break;
				}
			}
			return resolved;
		}
		/// <summary>
		/// Only simple names, and simple-name items of a tuple target, create variables. Attribute,
		/// subscription and nested tuple targets bind nothing here.
		/// </summary>
		private bool ResolveAssignmentTarget(ResolverScope scope, Expression target, string name)
		{
			bool resolved = false;
			if (target != null)
			{
				switch (target.Id)
				{
					case PythonAstNodeId.SimpleName:
						resolved |= ResolveVariableName(scope, target as SimpleName, name, null, null);
						break;
					case PythonAstNodeId.TupleExpression:
						TupleExpression tupleExpression = target as TupleExpression;
						if ((tupleExpression != null) && tupleExpression.HasItems)
						{
							foreach (Expression item in tupleExpression.Items)
							{
								if ((item != null) && (item.Id == PythonAstNodeId.SimpleName))
								{
									resolved |= ResolveVariableName(scope, item as SimpleName, name, null, null);
									if (resolved && (name != null)) { return resolved; }
								}
							}
						}
						break;
				}
				if (resolved) { return resolved; }
			}
			return resolved;
		}
		/// <summary>
		/// Adds builtin constants as typed variables. Every entry of the variable cache is cast to
		/// ConstantDefinition, so the cache is expected to hold only that type.
		/// </summary>
		private static bool AddBuiltinVariables(ResolverScope scope, string name)
		{
			bool resolved = false;
			foreach (IVariableDefinition variable in (IEnumerable<IVariableDefinition>)PythonBuiltins.GetTypeCache().GetVariableDefinitions())
			{
				ConstantDefinition constant = (ConstantDefinition)variable;
				if ((name != null) && (constant.Name != name)) { continue; }
				resolved = true;
				scope.AddVariable(constant, null, constant.Type);
				if (name != null) { return resolved; }
			}
			return resolved;
		}
		/// <summary>
		/// Adds builtin functions as plain function references. Each entry is cast to
		/// ReflectionFunctionDefinition.
		/// </summary>
		private static bool AddBuiltinFunctions(ResolverScope scope, string name)
		{
			bool resolved = false;
			foreach (IFunctionDefinition function in (IEnumerable<IFunctionDefinition>)PythonBuiltins.GetFunctionRegistry().GetFunctionDefinitions())
			{
				ReflectionFunctionDefinition builtinFunction = (ReflectionFunctionDefinition)function;
				if ((name != null) && (builtinFunction.Name != name)) { continue; }
				resolved = true;
				scope.AddFunction(builtinFunction, null, FunctionReferenceKind.FunctionReference, null, null);
				if (name != null) { return resolved; }
			}
			return resolved;
		}
		/// <summary>
		/// Builtin kinds are checked in a fixed order: types, then variables, then functions. With
		/// a name, the first kind that matches ends the search, so a builtin type hides a builtin
		/// function of the same name.
		/// </summary>
		private static bool AddBuiltins(ResolverScope scope, string name)
		{
			bool resolved = false;
			resolved |= AddBuiltinTypes(scope, name);
			if (resolved && (name != null)) { return resolved; }
			resolved |= AddBuiltinVariables(scope, name);
			if (resolved && (name != null)) { return resolved; }
			resolved |= AddBuiltinFunctions(scope, name);
			if (resolved) { return resolved; }
			return resolved;
		}
		/// <summary>
		/// Builtin classes are added as classes (TypeIsInstance false), not as instances, so
		/// calling one goes through the class branch of ResolveInvocation.
		/// </summary>
		private static bool AddBuiltinTypes(ResolverScope scope, string name)
		{
			bool resolved = false;
			foreach (ITypeDefinition type in (IEnumerable<ITypeDefinition>)PythonBuiltins.GetBuiltinTypes().GetTypeDefinitions())
			{
				PythonClassDefinition classDefinition = (PythonClassDefinition)type;
				if ((name == null) || (classDefinition.Name == name))
				{
					resolved = true;
					scope.AddType(classDefinition, null, false);
					if (name != null) { return resolved; }
				}
			}
			return resolved;
		}
		/// <summary>
		/// Lists what may follow the import keyword of a from-import by reading the module name
		/// from the token stream instead of the AST. From the initialization range it steps back to
		/// the previous import keyword or line terminator, then to the previous from keyword or
		/// line terminator. The module name is the trimmed text between the end of the second token
		/// and the first token's position. Nothing is added when that span is empty or the import
		/// does not resolve, and the scope's current results are returned either way.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private IResolverResultSet ResolveFromImportIdentifiers(ResolverScope scope)
		{
			if ((scope.Request() != null) && (scope.Request().Context != null))
			{
				TextSnapshotRange? initializationRange = scope.Request().Context.InitializationSnapshotRange;
				if (initializationRange.HasValue)
				{
					TextSnapshotRange range = initializationRange.Value;
					ITextSnapshotReader reader = range.Snapshot.GetReader(range.StartOffset);
					if (reader.GoToPreviousTokenWithId(new int[] { PythonTokenId.KeywordImport, PythonTokenId.LineTerminator }))
					{
						int endOffset = reader.Offset;
						if (reader.GoToPreviousTokenWithId(new int[] { PythonTokenId.KeywordFrom, PythonTokenId.LineTerminator }))
						{
							int startOffset = reader.Token.EndOffset;
							if (startOffset < endOffset)
							{
								string moduleName = reader.BufferReader.GetSubstring(startOffset, endOffset - startOffset);
								moduleName = moduleName.Trim();
								if (!string.IsNullOrEmpty(moduleName))
								{
									ResolverScope importScope = scope.CreateChild();
									if (ImportPathResolver.ResolveImport(importScope, Project, moduleName, null, false, false))
									{
										IResolverResult result = importScope.LastResult();
										if (result != null)
										{
											switch (result.Kind)
											{
												// For a package, its contents and all members of its
												// initialization module are added, with no name or
												// public-name filter.
												case ResolverResultKind.Package:
													IPackageResolverResult packageResult = result as IPackageResolverResult;
													if ((packageResult != null) && (packageResult.Package != null))
													{
														ImportPathResolver.AddFromPackage(scope, packageResult.Package, null, null, null, false, false);
														IPackageDefinition package = GetPackageDefinition(scope, packageResult.Package);
														AddPackageMembers(scope, package, null, null, false, 0);
													}
													break;
												// For a module, every type, function and variable is
												// added directly. Unlike AddModuleMembers, this path
												// neither applies public names nor follows the
												// module's own imports.
												case ResolverResultKind.Module:
													IModuleResolverResult moduleResult = result as IModuleResolverResult;
													if ((moduleResult != null) && (moduleResult.Module != null))
													{
														IModuleDefinition module = GetModuleDefinition(scope, moduleResult.Module);
														if (module != null)
														{
															if (module.Types != null)
															{
																foreach (ITypeDefinition type in (IEnumerable<ITypeDefinition>)module.Types)
																{
																	if (type != null) { scope.AddType(type, null, false); }
																}
															}
															if (module.Functions != null)
															{
																foreach (IFunctionDefinition function in (IEnumerable<IFunctionDefinition>)module.Functions)
																{
																	if (function != null) { scope.AddFunction(function, null, FunctionReferenceKind.FunctionReference, null, null); }
																}
															}
															if (module.Variables != null)
															{
																foreach (IVariableDefinition variable in (IEnumerable<IVariableDefinition>)module.Variables)
																{
																	if (variable != null) { scope.AddVariable(variable, null, null); }
																}
															}
														}
													}
													break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return scope.ToResultSet();
		}
		/// <summary>
		/// Lists every importable name found on the project's search paths, for import and
		/// from-import name positions.
		/// </summary>
		private IResolverResultSet ResolveImportNames(ResolverScope scope)
		{
			ImportPathResolver.AddFromSearchPaths(scope, Project);
			return scope.ToResultSet();
		}
		/// <summary>
		/// Collects every name visible at the request position (a null name means everything), then
		/// drops the results that the context location does not allow. Removal runs from the end so
		/// RemoveAt does not shift entries that have not been checked yet.
		/// </summary>
		private IResolverResultSet ResolveInScope(ResolverScope scope)
		{
			ResolveName(scope, null);
			IResolverResultSet resultSet = scope.ToResultSet();
			IPythonContextLocation location = ((scope.Request() != null) && (scope.Request().Context != null)) ? scope.Request().Context.Location : null;
			if (location != null)
			{
				for (int index = resultSet.Results.Count - 1; index >= 0; index--)
				{
					if (!location.IsAllowed(resultSet.Results[index])) { resultSet.Results.RemoveAt(index); }
				}
			}
			return resultSet;
		}
		/// <summary>
		/// Chooses a strategy from the context location: import or from-import names, from-import
		/// identifiers, or otherwise the ordinary scope listing. A missing request, context or
		/// location also falls to the scope listing.
		/// </summary>
		private IResolverResultSet ResolveFromContext(ResolverScope scope)
		{
			if (scope.Request() != null)
			{
				if (scope.Request().Context != null)
				{
					if (scope.Request().Context.Location != null)
					{
						if ((scope.Request().Context.Location == PythonContextLocations.ImportName) || (scope.Request().Context.Location == PythonContextLocations.FromImportName))
						{
							return ResolveImportNames(scope);
						}

						if (scope.Request().Context.Location == PythonContextLocations.FromImportIdentifier)
						{
							return ResolveFromImportIdentifiers(scope);
						}
					}
				}
			}

			return ResolveInScope(scope);
		}
		/// <summary>
		/// Maps a class or function declaration node to its definition in the active module by the
		/// chain of enclosing declaration names. Climbing from the node, each class or function
		/// name is appended, so names[0] is the innermost and the last entry the outermost. Blocks
		/// are allowed only directly under a class or function, and any other node kind ends with
		/// null; a declaration nested in an if statement, for example, is not mapped. Returns null
		/// when the source path is empty or no module is found.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private IReflectionDefinition FindReflectedDefinition(ResolverScope scope, IAstNode node)
		{
			if (!string.IsNullOrEmpty(scope.SourcePath()) && (Project.ActiveModules != null))
			{
				// The scope's own module wins. Otherwise the active module registered under the
				// source path is used.
				IModuleDefinition module = scope.Module() ?? ((IKeyedObservableCollection<IModuleDefinition>)Project.ActiveModules)[scope.SourcePath()];
				if (module != null)
				{
					List<string> names = new List<string>();
					while (node != null)
					{
						switch (node.Id)
						{
							case PythonAstNodeId.ClassDeclaration:
								ClassDeclaration classDecl = node as ClassDeclaration;
								if ((classDecl == null) || (classDecl.Name == null) || string.IsNullOrEmpty(classDecl.Name.Text)) { return null; }
								names.Add(classDecl.Name.Text);
								break;
							case PythonAstNodeId.FunctionDeclaration:
								FunctionDeclaration functionDecl = node as FunctionDeclaration;
								if ((functionDecl == null) || (functionDecl.Name == null) || string.IsNullOrEmpty(functionDecl.Name.Text)) { return null; }
								names.Add(functionDecl.Name.Text);
								break;
							case PythonAstNodeId.CompilationUnit:
								break;
							case PythonAstNodeId.BlockStatement:
								IAstNode parent = node.Parent;
								if (parent == null) { return null; }
								if ((parent.Id != PythonAstNodeId.ClassDeclaration) && (parent.Id != PythonAstNodeId.FunctionDeclaration)) { return null; }
								break;
							default:
								return null;
						}
						node = node.Parent;
					}

					// Descends from the module: the outermost name is tried as a function, then as
					// a type, and each inner name is tried as a method, then as a nested type.
					// After a function matches, the type becomes null, so a function can only be
					// the last step. For class A containing method m, names is [m, A]: A is found
					// as a type and m as A's method, so m's definition is returned.
					if (names.Count <= 0) { return null; }
					IFunctionDefinition function = module.Functions[names[names.Count - 1]];
					ITypeDefinition type = (function == null) ? module.Types[names[names.Count - 1]] : null;
					for (int index = names.Count - 2; index >= 0; index--)
					{
						if (type == null) { return null; }
						function = type.Methods[names[index]];
						type = (function == null) ? type.NestedTypes[names[index]] : null;
					}

					if (function != null) { return function; }
					return type;
				}
			}
			return null;
		}
		/// <summary>
		/// Uses an assert condition as a type hint for name. A null or empty name returns false, so
		/// listings ignore asserts. ImplicitTypeResolver's result is cached in the scope per name,
		/// so each name is derived at most once per scope, and only successful results are stored.
		/// The type is added as an instance.
		/// </summary>
		private bool ResolveAssertCondition(ResolverScope scope, Expression expression, string name)
		{
			if ((expression == null) || string.IsNullOrEmpty(name)) { return false; }

			ITypeResolverResult typeResult;
			if (scope.GetTypeResults().ContainsKey(name))
			{
				if (!scope.GetTypeResults().TryGetValue(name, out typeResult)) { return false; }
			}
			else
			{
				typeResult = new ImplicitTypeResolver(this, expression, name).Resolve(scope);
				if (typeResult == null) { return false; }
				scope.GetTypeResults()[name] = typeResult;
			}

			scope.AddType(typeResult.Type, null, true);
			return true;
		}
		/// <summary>
		/// Tells whether a simple name's text equals a parameter name of the nearest enclosing
		/// function. The climb stops with false at a class or the compilation unit, so a name in a
		/// class body nested in a function is not checked against that function's parameters. Only
		/// the nearest function is checked, never outer ones.
		/// </summary>
		internal static bool IsFunctionParameterName(SimpleName simpleName)
		{
			if ((simpleName != null) && !string.IsNullOrEmpty(simpleName.Text))
			{
				IAstNode node = simpleName.Parent;
				while (node != null)
				{
					switch (node.Id)
					{
						case PythonAstNodeId.ClassDeclaration:
							return false;

						case PythonAstNodeId.CompilationUnit:
							return false;

						case PythonAstNodeId.FunctionDeclaration:
							FunctionDeclaration functionDecl = node as FunctionDeclaration;
							if ((functionDecl == null) || !functionDecl.HasParameters) { return false; }
							return functionDecl.Parameters.Any(parameter => (parameter != null) && (parameter.Name != null) && (parameter.Name.Text == simpleName.Text));
					}

					node = node.Parent;
				}
			}
			return false;
		}
		/// <summary>
		/// Resolves the target into the same scope, then AddMembers replaces those results with the
		/// target's members that carry the attribute's name. For a.b, where a is a variable holding
		/// a C instance, the result becomes C's field or method named b.
		/// </summary>
		private bool ResolveAttributeReference(ResolverScope scope, AttributeReferenceExpression expression)
		{
			if ((expression != null) && (expression.TargetExpression != null) && ResolveExpression(scope, expression.TargetExpression) && (expression.Name != null) && !string.IsNullOrEmpty(expression.Name.Text))
			{
				return AddMembers(scope, expression.Name.Text, 0);
			}
			return false;
		}
		/// <summary>
		/// Infers the result type of a binary operation from builtin types only. Arithmetic and
		/// bitwise operators need both operands to infer as instances.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveBinaryOperator(ResolverScope scope, BinaryOperatorExpression expression)
		{
			if (expression != null)
			{
				switch (expression.Operator)
				{
					case OperatorKind.Addition:
					case OperatorKind.Subtraction:
					case OperatorKind.Multiplication:
					case OperatorKind.Power:
					case OperatorKind.Division:
					case OperatorKind.FloorDivision:
					case OperatorKind.Modulus:
					case OperatorKind.BitwiseAnd:
					case OperatorKind.BitwiseOr:
					case OperatorKind.ExclusiveOr:
					case OperatorKind.LeftShift:
					case OperatorKind.RightShift:
					case OperatorKind.MatrixMultiplication:
						if (expression.LeftExpression == null) { return false; }
						ITypeDefinition leftType = InferExpressionType(scope, expression.LeftExpression, true);
						if ((leftType == null) || (expression.RightExpression == null)) { return false; }
						ITypeDefinition rightType = InferExpressionType(scope, expression.RightExpression, true);
						if (rightType == null) { return false; }

						// For strings and bytes, only addition keeps the type. Every other
						// operator on two strings or two bytes values yields nothing.
						if ((leftType == PythonBuiltins.GetBuiltinTypes().GetStrType()) && (rightType == PythonBuiltins.GetBuiltinTypes().GetStrType()))
						{
							if (expression.Operator != OperatorKind.Addition) { return false; }
							scope.AddType(PythonBuiltins.GetBuiltinTypes().GetStrType(), null, true);
							return true;
						}
						if ((leftType == PythonBuiltins.GetBuiltinTypes().GetBytesType()) && (rightType == PythonBuiltins.GetBuiltinTypes().GetBytesType()))
						{
							if (expression.Operator != OperatorKind.Addition) { return false; }
							scope.AddType(PythonBuiltins.GetBuiltinTypes().GetBytesType(), null, true);
							return true;
						}

						// Numeric promotion. int with int gives int, int with float gives float,
						// float with int gives float, and float with float gives float. For 1 +
						// 2.0 the left side is int and the right side float, so the result is
						// float. Any other pair, such as a string times an int, leaves resultType
						// null and the method returns false.
						ITypeDefinition resultType = null;
						if (leftType == PythonBuiltins.GetBuiltinTypes().GetIntType())
						{
							if ((rightType == PythonBuiltins.GetBuiltinTypes().GetIntType()) || (rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType()) || (rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType())) { resultType = rightType; }
						}
						else if (rightType == PythonBuiltins.GetBuiltinTypes().GetIntType())
						{
							if ((leftType == PythonBuiltins.GetBuiltinTypes().GetFloatType()) || (leftType == PythonBuiltins.GetBuiltinTypes().GetFloatType())) { resultType = leftType; }
						}
						else if (leftType == PythonBuiltins.GetBuiltinTypes().GetFloatType())
						{
							if ((rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType()) || (rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType())) { resultType = rightType; }
						}
						else if (rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType())
						{
							if (leftType == PythonBuiltins.GetBuiltinTypes().GetFloatType()) { resultType = leftType; }
						}
						else if ((leftType == PythonBuiltins.GetBuiltinTypes().GetFloatType()) && (rightType == PythonBuiltins.GetBuiltinTypes().GetFloatType()))
						{
							resultType = PythonBuiltins.GetBuiltinTypes().GetFloatType();
						}

						if (resultType == null) { return false; }
						scope.AddType(resultType, null, true);
						return true;

					// Comparison, membership and the conditional operators always give a bool
					// instance, without resolving either operand.
					case OperatorKind.LessThan:
					case OperatorKind.GreaterThan:
					case OperatorKind.ValueEquality:
					case OperatorKind.ValueInequality:
					case OperatorKind.ReferenceEquality:
					case OperatorKind.ReferenceInequality:
					case OperatorKind.LessThanOrEqual:
					case OperatorKind.GreaterThanOrEqual:
					case OperatorKind.ConditionalOr:
					case OperatorKind.ConditionalAnd:
					case OperatorKind.In:
					case OperatorKind.NotIn:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetBoolType(), null, true);
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A bound name (a dotted name) is resolved as an import path, with the fourth
		/// ResolveImport argument set to true.
		/// </summary>
		private bool ResolveBoundName(ResolverScope scope, BoundName boundName)
		{
			return (boundName != null) && !string.IsNullOrEmpty(boundName.Original) && ImportPathResolver.ResolveImport(scope, Project, boundName.Original, boundName.Binding, true, false);
		}
		/// <summary>
		/// Only the true branch is resolved, and its result stands for the whole conditional
		/// expression.
		/// </summary>
		private bool ResolveConditional(ResolverScope scope, ConditionalExpression expression)
		{
			if (expression != null)
			{
				Expression trueExpression = expression.TrueExpression;
				if (trueExpression != null)
				{
					return ResolveExpression(scope, trueExpression);
				}
			}
			return false;
		}
		/// <summary>
		/// A dictionary display always yields a dict instance, whatever its entries.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveDictionary(ResolverScope scope, DictionaryExpression expression)
		{
			if (expression != null)
			{
				scope.AddType(PythonBuiltins.GetBuiltinTypes().GetDictType(), null, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Dispatches on the node kind. Each handler adds its results to the same scope and returns
		/// whether it added any; callers read them back through LastResult or ToResultSet. Node
		/// kinds not listed resolve to nothing.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveExpression(ResolverScope scope, Expression expression)
		{
			if (expression != null)
			{
				switch (expression.Id)
				{
					case PythonAstNodeId.AttributeReferenceExpression:
						return ResolveAttributeReference(scope, expression as AttributeReferenceExpression);
					case PythonAstNodeId.BinaryOperatorExpression:
						return ResolveBinaryOperator(scope, expression as BinaryOperatorExpression);
					case PythonAstNodeId.BoundName:
						return ResolveBoundName(scope, expression as BoundName);
					case PythonAstNodeId.ConditionalExpression:
						return ResolveConditional(scope, expression as ConditionalExpression);
					case PythonAstNodeId.DictionaryExpression:
						return ResolveDictionary(scope, expression as DictionaryExpression);
					case PythonAstNodeId.InvocationExpression:
						return ResolveInvocation(scope, expression as InvocationExpression);
					case PythonAstNodeId.LambdaExpression:
						return ResolveLambda(scope, expression as LambdaExpression);
					case PythonAstNodeId.ListExpression:
						return ResolveList(scope, expression as ListExpression);
					case PythonAstNodeId.LiteralExpression:
						return ResolveLiteral(scope, expression as LiteralExpression);
					case PythonAstNodeId.ParenthesizedExpression:
						return ResolveParenthesized(scope, expression as ParenthesizedExpression);
					case PythonAstNodeId.SetExpression:
						return ResolveSet(scope, expression as SetExpression);
					case PythonAstNodeId.SimpleName:
						return ResolveSimpleName(scope, expression as SimpleName);
					case PythonAstNodeId.StarExpression:
						return ResolveStar(scope, expression as StarExpression);
					case PythonAstNodeId.StringConversionExpression:
						return ResolveStringConversion(scope, expression as StringConversionExpression);
					case PythonAstNodeId.SubscriptionExpression:
						return ResolveSubscription(scope, expression as SubscriptionExpression);
					case PythonAstNodeId.TupleExpression:
						return ResolveTuple(scope, expression as TupleExpression);
					case PythonAstNodeId.TypeAnnotationExpression:
						return ResolveTypeAnnotation(scope, expression as TypeAnnotationExpression);
					case PythonAstNodeId.UnaryOperatorExpression:
						return ResolveUnaryOperator(scope, expression as UnaryOperatorExpression);
					case PythonAstNodeId.YieldExpression:
						return ResolveYield(scope, expression as YieldExpression);
				}
			}
			return false;
		}
		/// <summary>
		/// Replaces the callee's results with the call's result. The callee is resolved into the
		/// same scope and its first result is read; the scope is then reset before any checks, so a
		/// call that cannot be resolved leaves the scope empty. The builtin class type stands for a
		/// type not yet known, and ResolveDeclaredType turns it into the declared return type. A
		/// null return type, which a declared None produces, yields no result.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveInvocation(ResolverScope scope, InvocationExpression expression)
		{
			bool resolved = false;
			if ((expression != null) && ResolveExpression(scope, expression.TargetExpression))
			{
				IResolverResultSet resultSet = scope.ToResultSet();
				if (resultSet != null)
				{
					IResolverResult result = resultSet.Results.FirstOrDefault();
					if (result != null)
					{
						switch (result.Kind)
						{
							case ResolverResultKind.Function:
								scope.Reset();
								IFunctionResolverResult functionResult = result as IFunctionResolverResult;
								if ((functionResult != null) && (functionResult.Function != null))
								{
									switch (functionResult.ReferenceKind)
									{
										case FunctionReferenceKind.FunctionReference:
											ITypeDefinition functionReturnType = ResolveDeclaredType(scope, functionResult.Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), functionResult.Function, expression.Arguments);
											if (functionReturnType != null)
											{
												scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.FunctionInvocation, functionReturnType, expression.Arguments);
												resolved = true;
											}
											break;
										case FunctionReferenceKind.MethodReference:
											ITypeDefinition methodReturnType = ResolveDeclaredType(scope, functionResult.Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), functionResult.Function, expression.Arguments);
											if (methodReturnType != null)
											{
												scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.MethodInvocation, methodReturnType, expression.Arguments);
												resolved = true;
											}
											break;
									}
								}
								break;
							// Calling a class, or a parameter that holds a class (TypeIsInstance
							// false), produces an instance of that class. Every method of the
							// class named by resource entry 676 is added as a method invocation
							// whose type is the class. When there is none, a synthetic definition
							// with one plain parameter is added so the call still resolves.
							case ResolverResultKind.Parameter:
							case ResolverResultKind.Type:
								scope.Reset();
								ITypeDefinition classType = null;
								switch (result.Kind)
								{
									case ResolverResultKind.Parameter:
										IParameterResolverResult parameterResult = result as IParameterResolverResult;
										classType = ((parameterResult != null) && !parameterResult.TypeIsInstance) ? parameterResult.Type : null;
										break;
									case ResolverResultKind.Type:
										ITypeResolverResult typeResult = result as ITypeResolverResult;
										classType = (typeResult != null) ? typeResult.Type : null;
										break;
								}
								if (classType != null)
								{
									IEnumerable<IFunctionDefinition> constructors = ((IEnumerable<IFunctionDefinition>)classType.Methods).Where(candidate => candidate.Name == ResourceCipher.ReadString(676));
									if ((constructors != null) && constructors.Any())
									{
										foreach (IFunctionDefinition constructor in constructors)
										{
											if (constructor != null)
											{
												scope.AddFunction(constructor, null, FunctionReferenceKind.MethodInvocation, classType, expression.Arguments);
												resolved = true;
											}
										}
									}
									if (resolved) { return true; }
									scope.AddFunction(new ReflectionFunctionDefinition(ResourceCipher.ReadString(676), (string)null, classType, new IParameterDefinition[] { ParameterDefinition.PlainParameter }), null, FunctionReferenceKind.MethodInvocation, classType, expression.Arguments);
									resolved = true;
								}
								break;
							// Calling a variable, module, package or any other kind gives no
							// result.
							default:
								scope.Reset();
								break;
						}
					}
				}
			}
			return resolved;
		}
		/// <summary>
		/// A lambda takes the type of its body expression.
		/// </summary>
		private bool ResolveLambda(ResolverScope scope, LambdaExpression expression)
		{
			if (expression != null)
			{
				Expression childExpression = expression.ChildExpression;
				if (childExpression != null) { return ResolveExpression(scope, childExpression); }
			}
			return false;
		}
		/// <summary>
		/// A list display always yields a list instance.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveList(ResolverScope scope, ListExpression expression)
		{
			if (expression != null)
			{
				scope.AddType(PythonBuiltins.GetBuiltinTypes().GetListType(), null, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Maps literal kinds to builtin instance types: the integer kinds to int, the real and
		/// imaginary kinds to float, the string kinds to str, and bytes to bytes. Other kinds yield
		/// nothing.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveLiteral(ResolverScope scope, LiteralExpression expression)
		{
			if (expression != null)
			{
				switch (expression.Kind)
				{
					case LiteralExpressionKind.BinaryInteger:
					case LiteralExpressionKind.DecimalInteger:
					case LiteralExpressionKind.HexadecimalInteger:
					case LiteralExpressionKind.OctalInteger:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetIntType(), null, true);
						return true;

					case LiteralExpressionKind.Real:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetFloatType(), null, true);
						return true;

					case LiteralExpressionKind.Imaginary:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetFloatType(), null, true);
						return true;

					case LiteralExpressionKind.SingleQuoteString:
					case LiteralExpressionKind.DoubleQuoteString:
					case LiteralExpressionKind.SingleQuoteLongString:
					case LiteralExpressionKind.DoubleQuoteLongString:
					case LiteralExpressionKind.ConcatenatedString:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetStrType(), null, true);
						return true;

					case LiteralExpressionKind.Bytes:
						scope.AddType(PythonBuiltins.GetBuiltinTypes().GetBytesType(), null, true);
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Parentheses are transparent: the inner expression's results are used as they are.
		/// </summary>
		private bool ResolveParenthesized(ResolverScope scope, ParenthesizedExpression expression)
		{
			if (expression != null)
			{
				Expression childExpression = expression.ChildExpression;
				if (childExpression != null) { return ResolveExpression(scope, childExpression); }
			}
			return false;
		}
		/// <summary>
		/// A set display always yields a set instance.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveSet(ResolverScope scope, SetExpression expression)
		{
			if (expression != null)
			{
				scope.AddType(PythonBuiltins.GetBuiltinTypes().GetSetType(), null, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// A simple name is looked up through ResolveName, so the nearest binding wins and builtins
		/// come last.
		/// </summary>
		private bool ResolveSimpleName(ResolverScope scope, SimpleName simpleName)
		{
			if ((simpleName != null) && !string.IsNullOrEmpty(simpleName.Text))
			{
				if (ResolveName(scope, simpleName.Text)) { return true; }
			}
			return false;
		}
		/// <summary>
		/// A starred expression takes the results of its operand.
		/// </summary>
		private bool ResolveStar(ResolverScope scope, StarExpression expression)
		{
			if (expression != null)
			{
				Expression childExpression = expression.ChildExpression;
				if (childExpression != null) { return ResolveExpression(scope, childExpression); }
			}
			return false;
		}
		/// <summary>
		/// A string conversion always yields a str instance.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveStringConversion(ResolverScope scope, StringConversionExpression expression)
		{
			if (expression != null)
			{
				scope.AddType(PythonBuiltins.GetBuiltinTypes().GetStrType(), null, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Models subscription as a method call on the target's type. The method name is resource
		/// entry 734 for an instance target and entry 696 for a class target. The first matching
		/// method is added as a method invocation whose type is the target type and whose single
		/// argument is the index expression. Its return type is worked out later, when that result
		/// is expanded. Without a matching method, nothing is added and false is returned, while
		/// the target's results stay in the scope.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveSubscription(ResolverScope scope, SubscriptionExpression expression)
		{
			if (expression != null)
			{
				Expression targetExpression = expression.TargetExpression;
				if (targetExpression != null)
				{
					if (ResolveExpression(scope, targetExpression))
					{
						IResolverResultSet resultSet = scope.ToResultSet();
						if (resultSet != null)
						{
							IResolverResult result = resultSet.Results.FirstOrDefault();
							if ((result != null) && (result.Type != null))
							{
								string methodName = result.TypeIsInstance ? ResourceCipher.ReadString(734) : ResourceCipher.ReadString(696);
								IEnumerable<IFunctionDefinition> methods = ((IEnumerable<IFunctionDefinition>)result.Type.Methods).Where(candidate => candidate.Name == methodName);
								if ((methods != null) && methods.Any())
								{
									foreach (IFunctionDefinition method in methods)
									{
										if (method != null)
										{
											scope.Reset();
											List<Argument> arguments = new List<Argument>();
											arguments.Add(new Argument() { Expression = expression.IndexExpression });
											scope.AddFunction(method, null, FunctionReferenceKind.MethodInvocation, result.Type, arguments);
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// A tuple display always yields a tuple instance, whatever its items.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveTuple(ResolverScope scope, TupleExpression expression)
		{
			if (expression != null)
			{
				scope.AddType(PythonBuiltins.GetBuiltinTypes().Tuple, null, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Unary plus, minus, negation and ones' complement keep their operand's results, so -x has
		/// x's type. Other unary operators yield nothing.
		/// </summary>
		private bool ResolveUnaryOperator(ResolverScope scope, UnaryOperatorExpression expression)
		{
			if (expression != null)
			{
				switch (expression.Operator)
				{
					case OperatorKind.Addition:
					case OperatorKind.Subtraction:
					case OperatorKind.Negation:
					case OperatorKind.OnesComplement:
						if (expression.ChildExpression != null)
						{
							return ResolveExpression(scope, expression.ChildExpression);
						}
						break;
				}
			}
			return false;
		}
		/// <summary>
		/// A yield expression takes its operand's results, except when UseSubiterator is set, in
		/// which case it yields nothing.
		/// </summary>
		private bool ResolveYield(ResolverScope scope, YieldExpression expression)
		{
			if (expression != null)
			{
				Expression childExpression = expression.ChildExpression;
				if ((childExpression != null) && !expression.UseSubiterator) { return ResolveExpression(scope, childExpression); }
			}
			return false;
		}
		/// <summary>
		/// Resolves the expression inside a type annotation. Only attribute references and simple
		/// names are accepted. The two simple names read from resource entries 760 and 772 map
		/// straight to a builtin None instance, replacing anything in the scope. Other names go
		/// through normal lookup.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool ResolveAnnotationTarget(ResolverScope scope, Expression expression)
		{
			if (expression != null)
			{
				switch (expression.Id)
				{
					case PythonAstNodeId.AttributeReferenceExpression:
						return ResolveAttributeReference(scope, expression as AttributeReferenceExpression);
					case PythonAstNodeId.SimpleName:
						SimpleName simpleName = expression as SimpleName;
						if (simpleName != null)
						{
							string text = simpleName.Text;
							if ((text == ResourceCipher.ReadString(760)) || (text == ResourceCipher.ReadString(772)))
							{
								scope.Reset();
								scope.AddType(PythonBuiltins.GetBuiltinTypes().None, null, true);
								return true;
							}
							return ResolveSimpleName(scope, simpleName);
						}
						break;
				}
			}
			return false;
		}
		/// <summary>
		/// Keeps an annotation's result only when it is a type, and re-adds it as an instance,
		/// because an annotation naming class C describes values that are C instances. For x: C, C
		/// first resolves to the class (TypeIsInstance false) and is replaced by a C instance. Any
		/// other result kind gives false and leaves the scope as the annotation target left it.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private bool ResolveTypeAnnotation(ResolverScope scope, TypeAnnotationExpression expression)
		{
			if (expression != null)
			{
				Expression childExpression = expression.ChildExpression;
				if ((childExpression != null) && ResolveAnnotationTarget(scope, childExpression))
				{
					IResolverResultSet resultSet = scope.ToResultSet();
					if (resultSet != null)
					{
						IResolverResult result = resultSet.Results.FirstOrDefault();
						if (result != null)
						{
							if (result.Kind == ResolverResultKind.Type)
							{
								if (result.Type != null)
								{
									scope.Reset();
									scope.AddType(result.Type, null, true);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Requires a project and sets the import recursion limit to 10.
		/// </summary>
		public PythonResolver(IProject project)
		{
			syncRoot = new object();
			if (project == null) { throw new ArgumentNullException(ResourceCipher.ReadString(340)); }
			Project = project;
			MaximumImportRecursionLevel = 10;
		}
		/// <summary>
		/// Adds a module's types, functions and variables that match name (all of them when name is
		/// null), optionally limited to its public names. alias is applied to every added item.
		/// TryEnterScope with the module path and a key of path, name and filter flag, joined by
		/// the resource 814 separator, prevents re-entering the same module lookup; PopScope must
		/// follow every successful enter. The module's own imports are followed one level deeper,
		/// and package contents are added when a package is given. Throws when module is null.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool AddModuleMembers(ResolverScope scope, IPackageDefinition package, IModuleDefinition module, string name, string alias, bool filterByPublicNames, int recursionLevel)
		{
			if (module == null) { throw new ArgumentNullException(ResourceCipher.ReadString(792)); }
			string scopeKey = !string.IsNullOrEmpty(name) ? module.Path + ResourceCipher.ReadString(814) + name + ResourceCipher.ReadString(814) + filterByPublicNames.ToString() : null;
			if (!scope.TryEnterScope(module.Path, scopeKey)) { return false; }
			bool added = false;
			// A null public-name list means no filter. GetPublicNames returns null when the module
			// declares no public names, so every member then passes.
			IEnumerable<string> publicNames = filterByPublicNames ? GetPublicNames(scope, module, null) : null;
			if (module.Types != null)
			{
				foreach (ITypeDefinition type in (IEnumerable<ITypeDefinition>)module.Types)
				{
					if ((type != null) && ((name == null) || (type.Name == name)) && ((publicNames == null) || publicNames.Contains(type.Name)))
					{
						scope.AddType(type, alias, false);
						added = true;
					}
				}
			}
			if (module.Functions != null)
			{
				foreach (IFunctionDefinition function in (IEnumerable<IFunctionDefinition>)module.Functions)
				{
					if ((function != null) && ((name == null) || (function.Name == name)) && ((publicNames == null) || publicNames.Contains(function.Name)))
					{
						scope.AddFunction(function, alias, FunctionReferenceKind.FunctionReference, null, null);
						added = true;
					}
				}
			}
			if (module.Variables != null)
			{
				foreach (IVariableDefinition variable in (IEnumerable<IVariableDefinition>)module.Variables)
				{
					if ((variable != null) && ((name == null) || (variable.Name == name)) && ((publicNames == null) || publicNames.Contains(variable.Name)))
					{
						scope.AddVariable(variable, alias, null);
						added = true;
					}
				}
			}
			// Names a module imports count as its members, so a re-exported name is found through
			// the module. Each hop raises recursionLevel by one toward
			// MaximumImportRecursionLevel.
			if (module.Imports != null)
			{
				foreach (IImportDefinition import in (IEnumerable<IImportDefinition>)module.Imports) { if (import != null) { added |= AddImportMembers(scope, module.Path, import, name, alias, publicNames, recursionLevel + 1); } }
			}
			if (package != null) { added |= ImportPathResolver.AddFromPackage(scope, package, name, alias, publicNames, false, filterByPublicNames); }
			// Closes the scope opened by TryEnterScope and records the outcome for scopeKey. The
			// first argument is true only for a listing with a null name.
			scope.PopScope(name == null, scopeKey, added);
			return added;
		}
		/// <summary>
		/// Adds the names that one import of a module brings in. With merged names (a from-style
		/// import) it adds members of the imported module or package; otherwise it adds the
		/// imported module or package itself. The work stops once recursionLevel exceeds
		/// MaximumImportRecursionLevel. Imports are resolved in a child scope whose source path is
		/// the importing module's path, so paths are resolved relative to that module and not to
		/// the request.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool AddImportMembers(ResolverScope scope, string sourcePath, IImportDefinition import, string name, string alias, IEnumerable<string> allowedNames, int recursionLevel)
		{
			bool added = false;
			if ((recursionLevel <= MaximumImportRecursionLevel) && !string.IsNullOrEmpty(sourcePath) && (import != null) && (import.Source != null) && !string.IsNullOrEmpty(import.Source.Text))
			{
				if ((import.MergedNames != null) && (((ICollection<IAliasedText>)import.MergedNames).Count > 0))
				{
					// A merged name whose text equals resource entry 1406 marks an import of every
					// name. Such an import matches any requested name and is resolved with
					// public-name filtering.
					bool importsAll = ((IEnumerable<IAliasedText>)import.MergedNames).Any(candidate => (candidate != null) && (candidate.Text == ResourceCipher.ReadString(1406)));
					bool isMatch = (name == null) || importsAll;
					if (!isMatch)
					{
						foreach (IAliasedText mergedName in (IEnumerable<IAliasedText>)import.MergedNames)
						{
							if (mergedName != null)
							{
								if ((mergedName.Alias ?? mergedName.Text) == name)
								{
									isMatch = true;
									break;
								}
							}
						}
					}

					if (isMatch)
					{
						ResolverScope importScope = scope.CreateChild();
						importScope.SetSourcePath(sourcePath);
						if (ImportPathResolver.ResolveImport(importScope, Project, import.Source.Text, import.Source.Alias, true, importsAll))
						{
							IResolverResult importResult = importScope.LastResult();
							if (importResult != null)
							{
								// The filter maps original text to alias for the members being
								// added, and is limited to allowedNames when those are given.
								// Duplicate texts are collapsed to their first entry, which
								// ToDictionary would otherwise reject with an exception. For an
								// import of a as x and b, the filter is {a: x, b: null}. An import
								// of every name gets a filter only when allowedNames restricts it.
								Dictionary<string, string> filter = null;
								if (!importsAll)
								{
									IEnumerable<IAliasedText> mergedNames = import.MergedNames;
									if (allowedNames != null) { mergedNames = mergedNames.Where(candidate => allowedNames.Contains(candidate.Alias ?? candidate.Text)); }
									filter = new Dictionary<string, string>(mergedNames.GroupBy(candidate => new ValueKey<string>(candidate.Text)).Select(group => group.First()).ToDictionary(candidate => candidate.Text, candidate => candidate.Alias));
								}
								else
								{
									if (allowedNames != null) { filter = new Dictionary<string, string>(allowedNames.ToDictionary(allowedName => allowedName, allowedName => (string)null)); }
								}
								// The filter is set on the caller's scope only while the members
								// are added, and is cleared right after.
								scope.SetCurrentFilter(filter);
								switch (importResult.Kind)
								{
									case ResolverResultKind.Module:
										IModuleResolverResult moduleResult = importResult as IModuleResolverResult;
										if (moduleResult != null)
										{
											IModuleDefinition module = GetModuleDefinition(scope, moduleResult.Module);
											if (module != null) { added |= AddModuleMembers(scope, null, module, name, alias, importsAll, recursionLevel); }
										}
										break;
									case ResolverResultKind.Package:
										IPackageResolverResult packageResult = importResult as IPackageResolverResult;
										if (packageResult != null)
										{
											IPackageDefinition package = GetPackageDefinition(scope, packageResult.Package);
											if (package != null) { added |= AddPackageMembers(scope, package, name, alias, importsAll, recursionLevel); }
										}
										break;
								}
								scope.ClearCurrentFilter();
							}
						}
					}
				}
				else
				{
					// A plain import binds the alias when there is one, else the source text. Only
					// that binding is compared with name.
					string importName = import.Source.Alias ?? import.Source.Text;
					if ((name == null) || (importName == name))
					{
						ResolverScope importScope = scope.CreateChild();
						importScope.SetSourcePath(sourcePath);
						if (ImportPathResolver.ResolveImport(importScope, Project, import.Source.Text, import.Source.Alias, true, false))
						{
							IResolverResult importResult = importScope.LastResult();
							if (importResult != null)
							{
								switch (importResult.Kind)
								{
									case ResolverResultKind.Module:
										IModuleResolverResult moduleResult = importResult as IModuleResolverResult;
										if (moduleResult != null)
										{
											// The module result is rebuilt under the caller's
											// alias or the import's alias, and is added when it
											// matches name and any allowed names.
											moduleResult = new ModuleResolverResult(moduleResult.Module, alias ?? import.Source.Alias, false, false);
											if (((name == null) || (moduleResult.Name == name)) && ((allowedNames == null) || ((allowedNames != null) && allowedNames.Contains(moduleResult.Name)))) { scope.AddResultItem(moduleResult); added = true; }
											// An aliased module is also added under its own module
											// name when the importing source path ends with the
											// resource 290 text, no allowed-name filter applies,
											// and the name matches.
											if ((moduleResult.Name != moduleResult.Module.Name) && sourcePath.EndsWith(ResourceCipher.ReadString(290), StringComparison.OrdinalIgnoreCase) && ((name == null) || (moduleResult.Module.Name == name)) && (allowedNames == null)) { moduleResult = new ModuleResolverResult(moduleResult.Module, null, false, false); scope.AddResultItem(moduleResult); added = true; }
										}
										break;
									case ResolverResultKind.Package:
										IPackageResolverResult packageResult = importResult as IPackageResolverResult;
										if (packageResult != null)
										{
											packageResult = new PackageResolverResult(packageResult.Package, alias ?? import.Source.Alias, false, false);
											if (((name == null) || (packageResult.Name == name)) && ((allowedNames == null) || ((allowedNames != null) && allowedNames.Contains(packageResult.Name)))) { scope.AddResultItem(packageResult); added = true; }
										}
										break;
								}
							}
						}
					}
				}
			}
			return added;
		}
		/// <summary>
		/// A package's members are those of its module keyed by resource entry 676. A package
		/// without that module contributes nothing here.
		/// </summary>
		private bool AddPackageMembers(ResolverScope scope, IPackageDefinition package, string name, string alias, bool filterByPublicNames, int recursionLevel)
		{
			if (package != null)
			{
				IModuleDefinition initModule = package.Modules[ResourceCipher.ReadString(676)];
				if (initModule != null)
				{
					return AddModuleMembers(scope, package, initModule, name, alias, filterByPublicNames, recursionLevel);
				}
			}
			return false;
		}
		/// <summary>
		/// Turns the first result into what a call at that position refers to, for the
		/// ContainingInvocation context. Function and method references become invocations that
		/// keep their Type. Fields, variables, parameters and instance types are accepted
		/// unchanged. A class becomes an instance of that class. Any other kind resets the scope
		/// and returns false.
		/// </summary>
		private static bool ResolveContainingInvocation(ResolverScope scope)
		{
			bool resolved = false;
			IResolverResultSet resultSet = scope.ToResultSet();
			if (resultSet != null)
			{
				IResolverResult result = resultSet.Results.FirstOrDefault();
				if (result != null)
				{
					switch (result.Kind)
					{
						case ResolverResultKind.Function:
							IFunctionResolverResult functionResult = result as IFunctionResolverResult;
							if ((functionResult == null) || (functionResult.Function == null))
							{
								scope.Reset();
								break;
							}
							switch (functionResult.ReferenceKind)
							{
								case FunctionReferenceKind.FunctionReference:
									scope.Reset();
									scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.FunctionInvocation, functionResult.Type, null);
									break;
								case FunctionReferenceKind.MethodReference:
									scope.Reset();
									scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.MethodInvocation, functionResult.Type, null);
									break;
							}
							resolved = true;
							break;
						case ResolverResultKind.Field:
						case ResolverResultKind.Variable:
						case ResolverResultKind.Parameter:
							resolved = true;
							break;
						case ResolverResultKind.Type:
							ITypeResolverResult typeResult = result as ITypeResolverResult;
							if ((typeResult != null) && (typeResult.Type != null))
							{
								if (typeResult.TypeIsInstance)
								{
									resolved = true;
								}
								else
								{
									scope.Reset();
									scope.AddType(typeResult.Type, null, true);
									resolved = true;
								}
							}
							break;
						default:
							scope.Reset();
							break;
					}
				}
			}

			return resolved;
		}
		/// <summary>
		/// Asks the optional callback for a type the source does not declare. A definition the
		/// callback returns is used as it is, and a null reference gives null. Any other reference
		/// is looked up by name: without a declaring module in the builtin type table, otherwise in
		/// that module's types.
		/// </summary>
		private ITypeDefinition ResolveUnknownReturnType(ResolverScope scope, IReflectionDefinition definition)
		{
			if (UnknownReturnTypeReferenceCallback != null)
			{
				ITypeReference typeReference = UnknownReturnTypeReferenceCallback(definition);
				ITypeDefinition type = typeReference as ITypeDefinition;
				if ((type != null) || (typeReference == null)) { return type; }
				if (typeReference.DeclaringModule == null)
				{
					return PythonBuiltins.GetBuiltinTypes().GetTypeDefinitions()[typeReference.Name];
				}
				IModuleDefinition module = GetModuleDefinition(scope, typeReference.DeclaringModule);
				if (module != null) { return module.Types[typeReference.Name]; }
			}
			return null;
		}
		/// <summary>
		/// For the request's own source module, the AST root of the request expression is reused
		/// instead of parsing the file. This returns null when the request has no expression. Any
		/// other path is parsed through FileBasedPackageRepository.
		/// </summary>
		private CompilationUnit GetCompilationUnit(ResolverScope scope, string path)
		{
			if (!string.IsNullOrEmpty(path) && (path == scope.Request()?.SourceModulePath))
			{
				Expression expression = scope.Request().Expression;
				IAstNode root = (expression != null) ? expression.Root : null;
				return root as CompilationUnit;
			}
			return FileBasedPackageRepository.ParseCompilationUnit(Project, path);
		}
		/// <summary>
		/// Returns a type followed by its base types, depth-first in declaration order, with the
		/// builtin object type appended when absent. For class B(A), the list is [B, A, object], so
		/// AddMembers lists B's members before A's.
		/// </summary>
		private IEnumerable<ITypeDefinition> GetTypeHierarchy(ResolverScope scope, ITypeDefinition type)
		{
			List<ITypeDefinition> types = new List<ITypeDefinition>();
			CollectTypeHierarchy(scope, types, type);
			if (!types.Contains(PythonBuiltins.GetBuiltinTypes().GetObjectType()))
			{
				types.Add(PythonBuiltins.GetBuiltinTypes().GetObjectType());
			}
			return types;
		}
		/// <summary>
		/// Base references that are not definitions themselves are looked up by name in their
		/// declaring module. The Contains check on entry stops cyclic or repeated bases from being
		/// visited twice.
		/// </summary>
		private void CollectTypeHierarchy(ResolverScope scope, List<ITypeDefinition> types, ITypeDefinition type)
		{
			if ((type != null) && !types.Contains(type))
			{
				types.Add(type);
				if ((type.BaseTypes != null) && (((ICollection<ITypeReference>)type.BaseTypes).Count > 0))
				{
					foreach (ITypeReference baseTypeReference in (IEnumerable<ITypeReference>)type.BaseTypes)
					{
						ITypeDefinition baseType = baseTypeReference as ITypeDefinition;
						if ((baseType == null) && (baseTypeReference != null) && (baseTypeReference.DeclaringModule != null) && !string.IsNullOrEmpty(baseTypeReference.Name))
						{
							IModuleDefinition module = GetModuleDefinition(scope, baseTypeReference.DeclaringModule);
							if (module != null)
							{
								baseType = module.Types[baseTypeReference.Name];
							}
						}

						if (baseType != null) { CollectTypeHierarchy(scope, types, baseType); }
					}
				}
			}
		}
		/// <summary>
		/// Returns the module's public names. When the module has external public-name references
		/// and a package path, the result is the union of its own public names and the public names
		/// of each referenced module or package initialization module, gathered recursively.
		/// visitedPaths records the modules already expanded; a revisited module returns null and
		/// adds nothing. A null result means no filter to AddModuleMembers.
		/// </summary>
		private IEnumerable<string> GetPublicNames(ResolverScope scope, IModuleDefinition module, HashSet<string> visitedPaths)
		{
			if ((visitedPaths != null) && visitedPaths.Contains(module.Path)) { return null; }
			if ((module.ExternalPublicNameReferences != null) && !string.IsNullOrEmpty(module.PackagePath) && module.ExternalPublicNameReferences.Any())
			{
				HashSet<string> publicNames = new HashSet<string>();
				ResolverScope importScope = scope.CreateChild();
				importScope.SetSourcePath(module.Path);
				foreach (string reference in module.ExternalPublicNameReferences)
				{
					if (ImportPathResolver.ResolveImport(importScope, Project, reference, null, true, true))
					{
						IResolverResult result = importScope.LastResult();
						if (result != null)
						{
							IModuleDefinition referencedModule = null;
							switch (result.Kind)
							{
								case ResolverResultKind.Module:
									IModuleResolverResult moduleResult = result as IModuleResolverResult;
									if (moduleResult != null) { referencedModule = GetModuleDefinition(importScope, moduleResult.Module); }
									break;
								case ResolverResultKind.Package:
									IPackageResolverResult packageResult = result as IPackageResolverResult;
									if (packageResult != null)
									{
										IPackageDefinition package = GetPackageDefinition(importScope, packageResult.Package);
										if (package != null) { referencedModule = package.Modules[ResourceCipher.ReadString(676)]; }
									}
									break;
							}

							if (referencedModule != null)
							{
								if (visitedPaths == null) { visitedPaths = new HashSet<string>(); }
								visitedPaths.Add(module.Path);
								IEnumerable<string> referencedNames = GetPublicNames(importScope, referencedModule, visitedPaths);
								if (referencedNames != null)
								{
									foreach (string referencedName in referencedNames) { publicNames.Add(referencedName); }
								}
							}
							// The child scope is reset after each reference so that LastResult on
							// the next pass reads that reference's result.
							importScope.Reset();
						}
					}
				}
				if (module.PublicNames != null)
				{
					foreach (string publicName in module.PublicNames) { publicNames.Add(publicName); }
				}
				return publicNames;
			}
			return module.PublicNames;
		}
		/// <summary>
		/// Replaces the builtin class type, which marks a type not yet known, with a definition's
		/// declared type. Any other type, or any type when the scope is not enabled, is returned
		/// unchanged. The declared type expression is found by its text range in the compilation
		/// unit of the declaring module, or of the scope's source when there is no declaring
		/// module. It is then resolved through a nested Resolve. Parameters have no range here and
		/// go straight to the callback.
		/// </summary>
		private ITypeDefinition ResolveDeclaredType(ResolverScope scope, ITypeDefinition type, IReflectionDefinition definition, IList<Argument> arguments)
		{
			if ((type != PythonBuiltins.GetBuiltinTypes().GetClassType()) || !scope.IsEnabled()) { return type; }

			string path = null;
			TextRange typeExpressionRange = TextRange.Deleted;
			IFunctionDefinition function = definition as IFunctionDefinition;
			if (function != null)
			{
				path = (function.DeclaringModule != null) ? function.DeclaringModule.Path : null;
				typeExpressionRange = function.ReturnTypeExpressionTextRange;
			}
			else
			{
				IFieldDefinition field = definition as IFieldDefinition;
				if (field != null)
				{
					path = (field.DeclaringModule != null) ? field.DeclaringModule.Path : null;
					typeExpressionRange = field.TypeExpressionTextRange;
				}
				else
				{
					IVariableDefinition variable = definition as IVariableDefinition;
					if (variable != null)
					{
						path = (variable.DeclaringModule != null) ? variable.DeclaringModule.Path : null;
						typeExpressionRange = variable.TypeExpressionTextRange;
					}
				}
			}
			if (string.IsNullOrEmpty(path)) { path = scope.SourcePath(); }
			if (!string.IsNullOrEmpty(path) && !typeExpressionRange.IsDeleted)
			{
				Expression typeExpression = GetCompilationUnit(scope, path)?.FindDescendantNode(typeExpressionRange.FirstOffset) as Expression;
				if (typeExpression != null)
				{
					// The node found at the range's first offset may be the innermost part of the
					// expression. Climbing while the parent starts at the same offset reaches the
					// whole expression; for a.b the lookup lands on a and climbs to a.b.
					while ((typeExpression != null) && (typeExpression.Parent?.StartOffset == typeExpression.StartOffset)) { typeExpression = typeExpression.Parent as Expression; }
					if (typeExpression != null)
					{
						ResolverRequest request = new ResolverRequest(typeExpression) { SourceModulePath = path };
						IResolverResultSet resultSet = Resolve(request);
						if (resultSet.Results.Count > 0)
						{
							ITypeDefinition declaredType = resultSet.Results[0].Type;
							if (declaredType != null)
							{
								// A declared None gives null, which callers treat as "no result";
								// a function declared to return None therefore offers no members
								// after a call.
								if (declaredType == PythonBuiltins.GetBuiltinTypes().None) { return null; }
								return declaredType;
							}
						}
					}
				}
			}
			// When no declared type is found, the callback is asked. The builtin object type is
			// the final fallback, so member listing still shows object's members.
			type = ResolveUnknownReturnType(scope, definition);
			if (type != null) { return type; }
			return PythonBuiltins.GetBuiltinTypes().GetObjectType();
		}
		/// <summary>
		/// Infers a loop element type by asking the callback for the return type of a synthetic
		/// method on the enumerable's type, named by resource entry 820. It returns null without a
		/// callback, when the enumerable cannot be inferred, or when its type is only the unknown
		/// class marker.
		/// </summary>
		private ITypeDefinition InferElementType(ResolverScope scope, Expression enumerableExpression)
		{
			if ((enumerableExpression != null) && (UnknownReturnTypeReferenceCallback != null))
			{
				ITypeDefinition enumerableType = InferExpressionType(scope, enumerableExpression);
				if ((enumerableType != null) && (enumerableType != PythonBuiltins.GetBuiltinTypes().GetClassType()))
				{
					ReflectedFunctionDefinition iteratorFunction = new ReflectedFunctionDefinition()
					{
						ModuleReference = enumerableType.DeclaringModule,
						OwnerType = enumerableType,
						FunctionName = ResourceCipher.ReadString(820),
					};
					return ResolveUnknownReturnType(scope, iteratorFunction);
				}
			}
			return null;
		}
		/// <summary>
		/// Writes the types that the builder left as expressions back onto the built definitions.
		/// One request object and one scope are created lazily and shared by every expression; only
		/// request.Expression changes between them, so scope caches such as ExpressionTypes carry
		/// over. The loops run over copies of the dictionaries.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		internal void ApplyInferredTypes(AstModuleBuilder builder, IDictionary<string, IModuleDefinition> modules, string sourcePath, IModuleDefinition module, IDictionary<TypeDefinition, IList<Expression>> baseTypeExpressions, IDictionary<IReflectionDefinition, Expression> typeExpressions, bool isEnabled)
		{
			ResolverRequest request = null;
			ResolverScope scope = null;
			if (baseTypeExpressions != null)
			{
				foreach (KeyValuePair<TypeDefinition, IList<Expression>> entry in baseTypeExpressions.ToArray())
				{
					TypeDefinition typeDefinition = entry.Key;
					IList<Expression> expressions = entry.Value;
					if ((expressions != null) && (expressions.Count > 0))
					{
						List<ITypeReference> baseTypes = null;
						foreach (Expression baseTypeExpression in expressions)
						{
							if (baseTypeExpression != null)
							{
								if (request != null) { request.Expression = baseTypeExpression; }
								else { request = new ResolverRequest(baseTypeExpression); request.SourceModulePath = sourcePath; }
								if (scope == null)
								{
									scope = new ResolverScope(request, builder, module, sourcePath, 0);
									scope.SetIsEnabled(isEnabled);
									scope.SetModules(modules);
								}
								// Base classes are inferred with typeIsInstance false because a
								// base must resolve to a class, not to an instance.
								ITypeReference baseType = InferExpressionType(scope, baseTypeExpression, false);
								if (baseType == null)
								{
									// Fallback for a base written as name.Name that does not
									// infer. If the first name resolves to a module, a type
									// reference to that module's path and the second name is
									// created. Otherwise a reference is built from the module's
									// package path, the first name and the resource 840 and 268
									// texts.
									AttributeReferenceExpression attributeReference = baseTypeExpression as AttributeReferenceExpression;
									if ((attributeReference != null) && (attributeReference.TargetExpression != null) && (attributeReference.TargetExpression.Id == PythonAstNodeId.SimpleName) && (attributeReference.Name != null) && (attributeReference.Name.Id == PythonAstNodeId.SimpleName))
									{
										SimpleName moduleName = attributeReference.TargetExpression as SimpleName;
										SimpleName typeName = attributeReference.Name;
										if ((moduleName != null) && !string.IsNullOrEmpty(moduleName.Text) && (typeName != null) && !string.IsNullOrEmpty(typeName.Text))
										{
											string moduleText = moduleName.Text;
											if (!string.IsNullOrEmpty(moduleText))
											{
												IModuleResolverResult moduleResult = Resolve(new ResolverRequest(moduleName) { SourceModulePath = scope.Request()?.SourceModulePath }).Results.FirstOrDefault() as IModuleResolverResult;
												if (moduleResult != null)
												{
													string modulePath = moduleResult.Module?.Path;
													if (!string.IsNullOrEmpty(modulePath)) { baseType = new TypeReference(modulePath, typeName.Text); }
												}
											}

											if (baseType == null)
											{
												baseType = new TypeReference(module.PackagePath + ResourceCipher.ReadString(840) + moduleText + ResourceCipher.ReadString(268), typeName.Text);
											}
										}
									}
								}

								if (baseType != null)
								{
									if (baseTypes == null) { baseTypes = new List<ITypeReference>(); }
									baseTypes.Add(baseType);
								}
							}
						}

						// The base type collection is replaced only when at least one base was
						// found. When none resolve, the existing collection is kept.
						if (baseTypes != null)
						{
							typeDefinition.baseTypeCollection = TypeReferenceCollection.Create(baseTypes);
						}
					}
				}
			}
			if (typeExpressions != null)
			{
				foreach (KeyValuePair<IReflectionDefinition, Expression> entry in typeExpressions.ToArray())
				{
					IReflectionDefinition definition = entry.Key;
					if (definition != null)
					{
						Expression typeExpression = entry.Value;
						if (typeExpression != null)
						{
							if (request != null) { request.Expression = typeExpression; }
							else { request = new ResolverRequest(typeExpression); request.SourceModulePath = sourcePath; }
							if (scope == null)
							{
								scope = new ResolverScope(request, builder, module, sourcePath, 0);
								scope.SetIsEnabled(isEnabled);
								scope.SetModules(modules);
							}
							// An annotation that cannot be inferred is stored as the builtin class
							// type, the unknown marker. The recorded range then lets
							// ResolveDeclaredType resolve it again later.
							ITypeDefinition inferredType = InferExpressionType(scope, typeExpression, true);
							if (inferredType == null) { inferredType = PythonBuiltins.GetBuiltinTypes().GetClassType(); }
							TextRange typeRange = TextRange.Deleted;
							if (typeExpression.StartOffset.HasValue && typeExpression.EndOffset.HasValue) { typeRange = new TextRange(typeExpression.StartOffset.Value, typeExpression.EndOffset.Value); }
							// The inferred type and the expression's range go to whichever
							// definition kind the entry holds: function return, parameter, field
							// or variable. Other kinds are left untouched.
							ReflectedFunctionDefinition functionDefinition = definition as ReflectedFunctionDefinition;
							if (functionDefinition != null)
							{
								functionDefinition.ReturnTypeValue = inferredType;
								functionDefinition.ReturnTypeRange = typeRange;
							}
							else
							{
								ParameterDefinition parameterDefinition = definition as ParameterDefinition;
								if (parameterDefinition != null) { parameterDefinition.type = inferredType; parameterDefinition.typeExpressionRange = typeRange; }
								else
								{
									ReflectedFieldDefinition fieldDefinition = definition as ReflectedFieldDefinition;
									if (fieldDefinition != null)
									{
										fieldDefinition.FieldType = inferredType;
										fieldDefinition.TypeExpressionRange = typeRange;
									}
									else
									{
										ReflectedVariable variable = definition as ReflectedVariable;
										if (variable != null) { variable.VariableType = inferredType; variable.TypeExprRange = typeRange; }
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Finds a module definition for a reference. When the scope is not enabled, only modules
		/// with the current module's package path (compared case-insensitively) are allowed. The
		/// lookup then tries builtins, then the project's active module at that path, then the
		/// ambient repository's package by package path and its module by name, and last the
		/// scope's module dictionary by path. A package that is found but lacks the module gives
		/// null without trying the dictionary.
		/// </summary>
		private IModuleDefinition GetModuleDefinition(ResolverScope scope, IModuleReference moduleReference)
		{
			if (moduleReference == null) { return null; }
			if (!scope.IsEnabled())
			{
				IModuleDefinition currentModule = scope.Module();
				if (currentModule == null) { return null; }
				if (string.Compare(currentModule.PackagePath, moduleReference.PackagePath, StringComparison.OrdinalIgnoreCase) != 0) { return null; }
			}
			if (moduleReference.IsBuiltin) { return PythonBuiltins.ResolveModule(this, moduleReference); }
			if (!string.IsNullOrEmpty(moduleReference.Path) && (Project.ActiveModules != null))
			{
				IModuleDefinition activeModule = ((IKeyedObservableCollection<IModuleDefinition>)Project.ActiveModules)[moduleReference.Path];
				if (activeModule != null) { return activeModule; }
			}
			if ((AmbientPackageRepositoryProvider.Repository == null) || string.IsNullOrEmpty(moduleReference.PackagePath) || string.IsNullOrEmpty(moduleReference.Name)) { return null; }
			IPackageDefinition package = FindPackageDefinition(scope, moduleReference.PackagePath);
			if (package != null) { return ((IEnumerable<IModuleDefinition>)package.Modules).FirstOrDefault(candidate => ((IReflectionDefinition)candidate).Name == moduleReference.Name); }
			IDictionary<string, IModuleDefinition> modules = scope.Modules();
			if (modules != null)
			{
				IModuleDefinition cachedModule;
				if (modules.TryGetValue(moduleReference.Path, out cachedModule)) { return cachedModule; }
			}
			return null;
		}
		/// <summary>
		/// A reference that already is a package definition is returned as it is. Otherwise the
		/// package is looked up by path.
		/// </summary>
		private IPackageDefinition GetPackageDefinition(ResolverScope scope, IPackageReference packageReference)
		{
			if (packageReference != null) { return (packageReference as IPackageDefinition) ?? FindPackageDefinition(scope, packageReference.Path); }
			return null;
		}
		/// <summary>
		/// Looks up a package by path through a per-scope cache keyed by the upper-cased path, so
		/// lookups ignore case. A null answer from the ambient repository is cached as well, so a
		/// miss is not asked again in that scope.
		/// </summary>
		private IPackageDefinition FindPackageDefinition(ResolverScope scope, string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				string key = path.ToUpperInvariant();
				if (scope.Packages().TryGetValue(key, out IPackageDefinition package)) { return package; }
				if (AmbientPackageRepositoryProvider.Repository != null)
				{
					package = AmbientPackageRepositoryProvider.Repository.GetPackageDefinition(path);
					scope.Packages()[key] = package;
					return package;
				}
			}
			return null;
		}
		/// <summary>
		/// Infers an expression's type, memoized in scope.ExpressionTypes. A null entry is stored
		/// before resolving, so a recursive inference of the same expression, as in x = x + 1,
		/// returns null instead of recursing. Resolution runs in a child scope, leaving the
		/// caller's results untouched. The result counts only when its TypeIsInstance equals
		/// typeIsInstance; a result with no type becomes the class marker. A failed inference stays
		/// cached as null and is not retried in that scope.
		/// </summary>
		internal ITypeDefinition InferExpressionType(ResolverScope scope, Expression expression, bool typeIsInstance = true)
		{
			if (expression != null)
			{
				ITypeDefinition type;
				if (!scope.ExpressionTypes().TryGetValue(expression, out type))
				{
					scope.ExpressionTypes()[expression] = null;
					ResolverScope childScope = scope.CreateChild();
					if (ResolveExpression(childScope, expression) && (childScope.LastResult() != null) && (childScope.LastResult().TypeIsInstance == typeIsInstance))
					{
						type = childScope.LastResult().Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType();
						scope.ExpressionTypes()[expression] = type;
					}
				}
				return type;
			}
			return null;
		}
		/// <summary>
		/// Gives the result just added for an assignment target a type inferred from the assigned
		/// value, but only when it has none yet. A tuple target gets object, because items are not
		/// matched against the value. The inference runs lazily through inferType, only on the
		/// branches that need it. The typed result replaces the untyped one.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void ApplyAssignmentType(ResolverScope scope, Expression target, Expression value)
		{
			IResolverResult result = scope.LastResult();
			if (result == null) { return; }
			Func<ITypeDefinition> inferType = () => ((target != null) && (target.Id == PythonAstNodeId.TupleExpression)) ? PythonBuiltins.GetBuiltinTypes().GetObjectType() : InferExpressionType(scope, value, true);
			switch (result.Kind)
			{
				case ResolverResultKind.Field:
					IFieldResolverResult fieldResult = result as IFieldResolverResult;
					if ((fieldResult != null) && (fieldResult.Type == null))
					{
						ITypeDefinition fieldType = inferType();
						if (fieldType != null)
						{
							scope.Reset();
							scope.AddField(fieldResult.Field, null, fieldType);
						}
					}
					break;
				case ResolverResultKind.Function:
					IFunctionResolverResult functionResult = result as IFunctionResolverResult;
					if ((functionResult != null) && (functionResult.Type == null))
					{
						ITypeDefinition functionType = inferType();
						if (functionType != null)
						{
							scope.Reset();
							scope.AddFunction(functionResult.Function, null, functionResult.ReferenceKind, functionType, null);
						}
					}
					break;
				case ResolverResultKind.Parameter:
					IParameterResolverResult parameterResult = result as IParameterResolverResult;
					if ((parameterResult != null) && (parameterResult.Type == null))
					{
						ITypeDefinition parameterType = inferType();
						if (parameterType != null)
						{
							scope.Reset();
							scope.AddParameter(parameterResult.Parameter, null, parameterType, true);
						}
					}
					break;
				case ResolverResultKind.Variable:
					IVariableResolverResult variableResult = result as IVariableResolverResult;
					if ((variableResult != null) && (variableResult.Type == null))
					{
						// A variable with no type range takes the assigned value's range.
						// ResolveDeclaredType can then later resolve the right-hand side as if it
						// were the variable's type expression.
						ReflectedVariable reflectedVariable = variableResult.Variable as ReflectedVariable;
						if ((reflectedVariable != null) && reflectedVariable.TypeExpressionTextRange.IsDeleted && (value != null) && value.StartOffset.HasValue && value.EndOffset.HasValue)
						{
							reflectedVariable.TypeExprRange = new TextRange(value.StartOffset.Value, value.EndOffset.Value);
						}
						ITypeDefinition variableType = inferType();
						if (variableType != null)
						{
							scope.Reset();
							scope.AddVariable(variableResult.Variable, null, variableType);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Replaces the last result with its members named name, or all members when name is null.
		/// Functions, fields, parameters and variables are first turned into their types and
		/// expanded by recursion. Modules and packages list their members unless the result lies
		/// within an import statement. Types list fields, methods and nested types across their
		/// hierarchy. depth counts the hops through function results; at depth 0 any function's
		/// return type is expanded, while deeper hops expand only a function whose own name is
		/// name.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool AddMembers(ResolverScope scope, string name, int depth = 0)
		{
			bool added = false;
			IResolverResult result = scope.LastResult();
			if (result != null)
			{
				scope.Reset();
				switch (result.Kind)
				{
					case ResolverResultKind.Function:
						IFunctionResolverResult functionResult = result as IFunctionResolverResult;
						if ((functionResult != null) && (functionResult.Function != null))
						{
							// A function named by resource entry 676 that has a declaring type
							// stands for an instance of that type, and that type's members are
							// listed.
							if ((functionResult.Name == ResourceCipher.ReadString(676)) && (functionResult.Function.DeclaringType != null))
							{
								scope.AddType(functionResult.Function.DeclaringType, null, true);
								added |= AddMembers(scope, name, depth + 1);
							}
							else if ((depth == 0) || (name == null) || (functionResult.Function.Name == name))
							{
								ITypeDefinition returnType = ResolveDeclaredType(scope, functionResult.Function.ReturnType ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), functionResult.Function, functionResult.InvocationArguments);
								if (returnType != null)
								{
									scope.AddType(returnType, null, true);
									added |= AddMembers(scope, name, depth + 1);
								}
							}
						}
						break;
					case ResolverResultKind.Field:
						IFieldResolverResult fieldResult = result as IFieldResolverResult;
						if (fieldResult != null)
						{
							ITypeDefinition fieldType = ResolveDeclaredType(scope, fieldResult.Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), fieldResult.Field, null);
							if (fieldType != null)
							{
								scope.AddType(fieldType, null, fieldResult.TypeIsInstance);
								added |= AddMembers(scope, name, 0);
							}
						}
						break;
					case ResolverResultKind.Module:
						IModuleResolverResult moduleResult = result as IModuleResolverResult;
						if ((moduleResult != null) && (moduleResult.Module != null))
						{
							if (!moduleResult.IsWithinImportStatement)
							{
								IModuleDefinition module = GetModuleDefinition(scope, moduleResult.Module);
								if (module != null)
								{
									added |= AddModuleMembers(scope, null, module, name, null, moduleResult.FilterByPublicNames, 0);
								}
							}
						}
						break;
					case ResolverResultKind.Package:
						IPackageResolverResult packageResult = result as IPackageResolverResult;
						if ((packageResult != null) && (packageResult.Package != null))
						{
							if (!packageResult.IsWithinImportStatement)
							{
								IPackageDefinition package = GetPackageDefinition(scope, packageResult.Package);
								added |= AddPackageMembers(scope, package, name, null, packageResult.FilterByPublicNames, 0);
							}
							// A package result always adds its contents through AddFromPackage,
							// even within an import statement, passing along whether it is within
							// one.
							added |= ImportPathResolver.AddFromPackage(scope, packageResult.Package, name, null, null, packageResult.IsWithinImportStatement, packageResult.FilterByPublicNames);
						}
						break;
					case ResolverResultKind.Parameter:
						IParameterResolverResult parameterResult = result as IParameterResolverResult;
						if (parameterResult != null)
						{
							ITypeDefinition parameterType = ResolveDeclaredType(scope, parameterResult.Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), parameterResult.Parameter, null);
							if (parameterType != null)
							{
								scope.AddType(parameterType, null, parameterResult.TypeIsInstance);
								added |= AddMembers(scope, name, 0);
							}
						}
						break;
					case ResolverResultKind.Type:
						ITypeResolverResult typeResult = result as ITypeResolverResult;
						if ((typeResult != null) && (typeResult.Type != null))
						{
							foreach (ITypeDefinition hierarchyType in GetTypeHierarchy(scope, typeResult.Type))
							{
								foreach (IFieldDefinition field in (IEnumerable<IFieldDefinition>)hierarchyType.Fields)
								{
									// On an instance, every field is listed; on a class, only
									// static fields are.
									if ((field != null) && ((name == null) || (field.Name == name)) && (typeResult.TypeIsInstance || field.IsStatic))
									{
										scope.AddField(field, null, null);
										added = true;
									}
								}
								foreach (IFunctionDefinition method in (IEnumerable<IFunctionDefinition>)hierarchyType.Methods)
								{
									if ((method != null) && ((name == null) || (method.Name == name)))
									{
										// A method is a bound method reference when it is reached
										// through an instance, or when it is a class method,
										// unless it is static. Otherwise it is a plain function
										// reference. c.m on an instance gives MethodReference; C.m
										// for an ordinary method on the class gives
										// FunctionReference.
										FunctionReferenceKind referenceKind = ((typeResult.TypeIsInstance || method.IsClassMethod) && !method.IsStaticMethod) ? FunctionReferenceKind.MethodReference : FunctionReferenceKind.FunctionReference;
										scope.AddFunction(method, null, referenceKind, null, null);
										added = true;
									}
								}
								foreach (ITypeDefinition nestedType in (IEnumerable<ITypeDefinition>)hierarchyType.NestedTypes)
								{
									if ((nestedType != null) && ((name == null) || (nestedType.Name == name)))
									{
										scope.AddType(nestedType, null, false);
										added = true;
									}
								}
							}
						}
						break;
					case ResolverResultKind.Variable:
						IVariableResolverResult variableResult = result as IVariableResolverResult;
						if (variableResult != null)
						{
							ITypeDefinition variableType = ResolveDeclaredType(scope, variableResult.Type ?? PythonBuiltins.GetBuiltinTypes().GetClassType(), variableResult.Variable, null);
							if (variableType != null)
							{
								scope.AddType(variableType, null, variableResult.TypeIsInstance);
								added |= AddMembers(scope, name, 0);
							}
						}
						break;
				}
			}
			return added;
		}
		/// <summary>
		/// Builds a module definition from a parsed compilation unit, then resolves the base-class
		/// and type expressions the builder recorded and stores the results on the definitions. No
		/// module dictionary is passed, so this resolution has no cache to fall back on. Returns
		/// null when the builder produces no module.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		public IModuleDefinition LoadAndResolveModule(string path, CompilationUnit compilationUnit, bool isEnabled)
		{
			AstModuleBuilder builder = new AstModuleBuilder();
			Tuple<IModuleDefinition, IDictionary<TypeDefinition, IList<Expression>>, IDictionary<IReflectionDefinition, Expression>> buildResult = builder.BuildModule(path, compilationUnit);
			if (buildResult != null)
			{
				IModuleDefinition module = buildResult.Item1;
				if (module != null)
				{
					ApplyInferredTypes(builder, null, path, module, buildResult.Item2, buildResult.Item3, isEnabled);
					return module;
				}
			}
			return null;
		}
		/// <summary>
		/// Maximum number of import hops AddImportMembers follows. Each module re-export raises the
		/// level by one, starting at 1, so the default 10 allows ten nested hops and rejects the
		/// eleventh.
		/// </summary>
		public int MaximumImportRecursionLevel
		{
			get
			{
				return maximumImportRecursionLevel;
			}
			set
			{
				maximumImportRecursionLevel = value;
			}
		}
		/// <summary>
		/// The project whose active modules and search paths every lookup uses. It is set only by
		/// the constructor.
		/// </summary>
		public IProject Project
		{
			get
			{
				return project;
			}
			private set
			{
				project = value;
			}
		}
		/// <summary>
		/// Entry point. It throws on a null request and always returns a result set, which is empty
		/// when nothing resolved. Each call gets a fresh scope with a new module builder and no
		/// current module. With no expression, only the SelfAndSiblings context is served, through
		/// ResolveFromContext. With an expression, SelfAndSiblings lists the expression's members,
		/// ContainingInvocation converts the callee into its invocation, and any other context
		/// returns the expression's own results.
		/// </summary>
		public IResolverResultSet Resolve(IResolverRequest request)
		{
			if (request == null) { throw new ArgumentNullException(ResourceCipher.ReadString(846)); }
			IResolverResultSet resultSet = null;
			lock (syncRoot)
			{
				ResolverScope scope = new ResolverScope(request, new AstModuleBuilder(), null, request.SourceModulePath, 0);
				if (request.Expression == null)
				{
					if ((request.Context != null) && (request.Context.Kind == PythonContextKind.SelfAndSiblings))
					{
						resultSet = ResolveFromContext(scope);
					}
				}
				else if (ResolveExpression(scope, request.Expression))
				{
					if ((request.Context != null) && (request.Context.Kind == PythonContextKind.SelfAndSiblings))
					{
						AddMembers(scope, null, 0);
						resultSet = scope.ToResultSet();
					}
					else if ((request.Context != null) && (request.Context.Kind == PythonContextKind.ContainingInvocation))
					{
						if (ResolveContainingInvocation(scope)) { resultSet = scope.ToResultSet(); }
					}
					else { resultSet = scope.ToResultSet(); }
				}
			}

			if (resultSet != null) { return resultSet; }
			return new ResolverResultSet();
		}
		/// <summary>
		/// Optional hook supplying the type reference for a definition whose type the source does
		/// not give. Setting it to null disables loop element inference, and the object type then
		/// serves as the fallback.
		/// </summary>
		public Func<IReflectionDefinition, ITypeReference> UnknownReturnTypeReferenceCallback
		{
			get
			{
				return unknownReturnTypeReferenceCallback;
			}
			set
			{
				unknownReturnTypeReferenceCallback = value;
			}
		}
	}
}
