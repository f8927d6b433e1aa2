namespace QuaneniaSoftware.Internal;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Utility;

/// <summary>
/// Presents several type definitions as one type. Base types, fields, methods and nested types are
/// unioned by name, with earlier definitions taking precedence.
/// </summary>
internal class MergedTypeDefinition : ITypeDefinition {
	private ITypeReferenceCollection baseTypes;
	private ITypeDefinitionCollection typeDefinitionCollection;
	private IFieldDefinitionCollection fields;
	private IFunctionDefinitionCollection methods;
	private string name;
	private ITypeDefinitionCollection nestedTypes;

	/// <summary>
	/// Initializes a new instance of the <see cref="MergedTypeDefinition"/> class.
	/// </summary>
	public MergedTypeDefinition(ITypeDefinitionCollection typeDefinitionCollection) {
		if (typeDefinitionCollection == null) {
			throw new System.ArgumentNullException(nameof(typeDefinitionCollection));
		}

		this.typeDefinitionCollection = typeDefinitionCollection;
	}

	/// <summary>
	/// Gets the base <see cref="ITypeReference"/> collection.
	/// </summary>
	public ITypeReferenceCollection BaseTypes {
		get {
			// We combine all references since we don't want to double-up on field/method names as we merge types
			if (baseTypes == null) {
				var baseTypeDictionary = new Dictionary<string, ITypeReference>();
				foreach (var typeDefinition in this.typeDefinitionCollection) {
					if (typeDefinition != null) {
						if (typeDefinition.BaseTypes.Count > 0) {
							foreach (var baseType in typeDefinition.BaseTypes) {
								if (baseType != null) {
									if (!string.IsNullOrEmpty(baseType.Name)) {
										// First occurrence wins. For example, merging A(bases X,
										// Y) with B(bases Y, Z) yields X, Y, Z, and Y keeps the
										// reference from A. Null entries and unnamed bases are
										// dropped.
										if (!baseTypeDictionary.ContainsKey(baseType.Name)) {
											baseTypeDictionary[baseType.Name] = baseType;
										}
									}
								}
							}
						}
					}
				}

				baseTypes = TypeReferenceCollection.Create(baseTypeDictionary.Values);
			}

			return baseTypes;
		}
	}

	/// <summary>
	/// Gets the containing <see cref="IModuleReference"/>.
	/// </summary>
	public IModuleReference DeclaringModule {
		// A merged view has no single module, docstring or source range, so these return null or
		// Deleted.
		get { return null; }
	}

	/// <summary>
	/// Gets the documentation content.
	/// </summary>
	public string Docstring {
		get { return null; }
	}

	/// <summary>
	/// Gets the field <see cref="IFieldDefinition"/> collection.
	/// </summary>
	public IFieldDefinitionCollection Fields {
		get {
			// We combine all members since we don't want to double-up on field/method names as we merge types
			if (fields == null) {
				var fieldDictionary = new Dictionary<string, IFieldDefinition>();
				foreach (var typeDefinition in this.typeDefinitionCollection) {
					if (typeDefinition != null) {
						if (typeDefinition.Fields.Count > 0) {
							foreach (var @field in typeDefinition.Fields) {
								if (@field != null) {
									if (!string.IsNullOrEmpty(@field.Name)) {
										// The earliest type in the collection wins a name clash.
										// If A and B both define field "x", A's field is kept.
										// Order of the input collection therefore decides which
										// member is shown.
										if (!fieldDictionary.ContainsKey(@field.Name)) {
											fieldDictionary[@field.Name] = @field;
										}
									}
								}
							}
						}
					}
				}

				fields = FieldDefinitionCollection.CreateFromItems(fieldDictionary.Values);
			}

			return fields;
		}
	}

	/// <summary>
	/// Gets whether this is a public type.
	/// </summary>
	public bool IsPublic {
		get { return true; }
	}

	/// <summary>
	/// Gets the method <see cref="IFunctionDefinition"/> collection.
	/// </summary>
	public virtual IFunctionDefinitionCollection Methods {
		get {
			// We combine all members since we don't want to double-up on field/method names as we merge types
			if (methods == null) {
				var methodDictionary = new Dictionary<string, IFunctionDefinition>();
				foreach (var typeDefinition in this.typeDefinitionCollection) {
					if (typeDefinition != null) {
						if (typeDefinition.Methods.Count > 0) {
							foreach (var method in typeDefinition.Methods) {
								if (method != null) {
									if (!string.IsNullOrEmpty(method.Name)) {
										// Matching is by name only, so overloads or same-named
										// methods from later types are hidden by the first one
										// found.
										if (!methodDictionary.ContainsKey(method.Name)) {
											methodDictionary[method.Name] = method;
										}
									}
								}
							}
						}
					}
				}

				methods = FunctionCollection.FromItems(methodDictionary.Values);
			}

			return methods;
		}
	}

	/// <summary>
	/// Gets the name.
	/// </summary>
	public string Name {
		get {
			// Caches a comma-joined list of member names. For example, types "A" and "B" give "A,
			// B". Null definitions are skipped, so an all-null collection gives an empty string.
			if (name == null) {
				var sb = new StringBuilder();
				foreach (var typeDefinition in this.typeDefinitionCollection) {
					if (typeDefinition != null) {
						// The separator goes before every name except the first, so there is no
						// trailing comma.
						if (sb.Length > 0) {
							sb.Append(", ");
						}

						sb.Append(typeDefinition.Name);
					}
				}

				name = sb.ToString();
			}

			return name;
		}
	}

	/// <summary>
	/// Gets the nested types.
	/// </summary>
	public ITypeDefinitionCollection NestedTypes {
		get {
			// We combine all nested types since we don't want to double-up on type names as we merge types
			if (nestedTypes == null) {
				var nestedTypeDictionary = new Dictionary<string, ITypeDefinition>();
				foreach (var typeDefinition in this.typeDefinitionCollection) {
					if (typeDefinition != null) {
						if (typeDefinition.NestedTypes.Count > 0) {
							foreach (var nestedType in typeDefinition.NestedTypes) {
								if (nestedType != null) {
									if (!string.IsNullOrEmpty(nestedType.Name)) {
										// Same first-wins rule as fields: a nested type name seen
										// earlier shadows later ones.
										if (!nestedTypeDictionary.ContainsKey(nestedType.Name)) {
											nestedTypeDictionary[nestedType.Name] = nestedType;
										}
									}
								}
							}
						}
					}
				}

				nestedTypes = TypeDefinitionCollection.Create(nestedTypeDictionary.Values);
			}

			return nestedTypes;
		}
	}

	/// <summary>
	/// Gets the <see cref="TextRange"/> of the definition text.
	/// </summary>
	public TextRange TextRange {
		get { return TextRange.Deleted; }
	}

	/// <summary>
	/// Gets a string value indicating the current object.
	/// </summary>
	/// <returns>A string value indicating the current object.</returns>
	public override string ToString() {
		var sb = new StringBuilder();
		sb.Append("Type Name: ");
		sb.Append(this.Name);
		sb.Append(", ");
		// Appends the count of wrapped definitions, including any null entries.
		sb.Append(this.typeDefinitionCollection.Count);
		sb.Append(".");
		return sb.ToString();
	}
}

/// <summary>
/// Variable definition whose data is filled through internal fields by the creating code rather
/// than through constructor arguments.
/// </summary>
internal class ReflectedVariable : IVariableDefinition {
	/// <summary>Initializes a new instance of the ReflectedVariable class.</summary>
	public ReflectedVariable() {
		// Starts with no annotated type expression until a range is assigned.
		this.TypeExprRange = TextRange.Deleted;
	}

	/// <summary>Gets the containing <see cref="IModuleReference"/>.</summary>
	public IModuleReference DeclaringModule {
		get { return this.ModuleReference; }
	}

	/// <summary>Gets the documentation content.</summary>
	public string Docstring {
		get { return this.DocumentationText; }
	}

	/// <summary>Gets whether the variable is a constant.</summary>
	public virtual bool IsConstant {
		get { return false; }
	}

	/// <summary>Gets whether this is a public type.</summary>
	public bool IsPublic {
		// Visibility follows Python naming rules applied to the variable name. It is not stored.
		get { return NameRules.IsPublicName(this.VariableName); }
	}

	/// <summary>Gets the name.</summary>
	public string Name {
		get { return this.VariableName; }
	}

	/// <summary>Gets a string value indicating the current object.</summary>
	/// <returns>A string value indicating the current object.</returns>
	public override string ToString() {
		var sb = new StringBuilder();
		sb.Append("Name: ");
		sb.Append(this.Name);
		sb.Append(".");
		return sb.ToString();
	}

	/// <summary>Gets the variable <see cref="ITypeDefinition"/>.</summary>
	public ITypeDefinition Type {
		get { return this.VariableType; }
	}

	/// <summary>Gets the <see cref="TextRange"/> of the annotated type expression text.</summary>
	public TextRange TypeExpressionTextRange {
		get { return this.TypeExprRange; }
	}

	internal IModuleReference ModuleReference;

	internal string DocumentationText;

	internal string VariableName;

	internal ITypeDefinition VariableType;

	internal TextRange TypeExprRange;
}

internal class VariableDefinitionCollection : SimpleSynchronizedCollection<IVariableDefinition>, IVariableDefinitionCollection {
	private IDictionary<string, IVariableDefinition> dictionary;

	/// <summary>Creates a read-only collection from a specified <see cref="IEnumerable{IVariableDefinition}"/>.</summary>
	/// <param name="collection">The <see cref="IEnumerable{IVariableDefinition}"/> to convert.</param>
	/// <returns>An <see cref="IVariableDefinitionCollection"/> containing values from the <paramref name="collection"/>.</returns>
	internal static IVariableDefinitionCollection WrapOrEmpty(IEnumerable<IVariableDefinition> collection) {
		// Null and empty inputs share the static Empty instance instead of allocating a new
		// collection.
		if (collection != null && collection.Any()) {
			var result = new VariableDefinitionCollection();
			foreach (var definition in collection) {
				result.Add(definition);
			}

			// Marked read-only only after filling, because Add runs before the flag is set.
			result.SetReadOnlyFlag(true);
			return result;
		}

		return VariableDefinitionCollection.Empty;
	}

	private IDictionary<string, IVariableDefinition> GetDictionary() {
		// The name index is built lazily on first lookup and never rebuilt. Items added afterwards
		// won't be found by name, which is why wrapped collections are frozen first.
		if (this.dictionary == null) {
			this.dictionary = new Dictionary<string, IVariableDefinition>();
			foreach (var definition in this) {
				if (definition.Name != null) {
					// With duplicate names the last item wins in lookups, and items with null
					// names are only reachable by enumeration.
					this.dictionary[definition.Name] = definition;
				}
			}
		}

		return this.dictionary;
	}

	#region IsReadOnly Property

	private bool isReadOnly;

	internal bool GetReadOnlyFlag() {
		return this.isReadOnly;
	}

	internal void SetReadOnlyFlag(bool value) {
		this.isReadOnly = value;
	}

	/// <summary>Gets whether the collection is read-only.</summary>
	public override bool IsReadOnly {
		get { return this.GetReadOnlyFlag(); }
	}

	#endregion

	#region Indexers

	/// <summary>Gets a <see cref="IVariableDefinition"/> with the specified name.</summary>
	public IVariableDefinition this[string name] {
		get {
			// A null name throws, but an unknown name returns null.
			if (name == null) {
				throw new System.ArgumentNullException(nameof(name));
			}

			IVariableDefinition variableDefinition;
			if (this.GetDictionary().TryGetValue(name, out variableDefinition)) {
				return variableDefinition;
			}

			return null;
		}
	}

	#endregion

	#region Constructors/Destructor

	/// <summary>Initializes a new instance of the VariableDefinitionCollection class.</summary>
	public VariableDefinitionCollection() {
	}

	/// <summary>
	/// The shared Empty instance is frozen so no caller can add to it.
	/// </summary>
	static VariableDefinitionCollection() {
		var collection = new VariableDefinitionCollection();
		collection.SetReadOnlyFlag(true);
		Empty = collection;
	}

	#endregion

	#region Data Members

	/// <summary>An empty, read-only collection.</summary>
	public static readonly IVariableDefinitionCollection Empty;
	#endregion
}

/// <summary>
/// Describes a caret position in a snapshot and the surrounding syntax, such as the argument index
/// and target expression, and can resolve symbols there through the associated project.
/// </summary>
internal class PythonContext : IPythonContext {
	/// <summary>Initializes a new instance of the PythonContext class.</summary>
	public PythonContext(TextSnapshotOffset snapshotOffset, PythonContextKind kind) {
		if (snapshotOffset.IsDeleted) {
			// A deleted offset is rejected here, so SnapshotOffset is never deleted after
			// construction. The exception type is ArgumentNullException even though the value is a
			// struct.
			throw new System.ArgumentNullException(nameof(snapshotOffset));
		}

		this.SnapshotOffset = snapshotOffset;
		this.Kind = kind;
	}

	#region ArgumentIndex Property

	private int? argumentIndex;

	/// <summary>Gets the zero-based index of the argument in the argument list where the context lies.</summary>
	public int? ArgumentIndex {
		get { return this.argumentIndex; }
		internal set { this.argumentIndex = value; }
	}

	#endregion

	#region ArgumentListSnapshotOffset Property

	private TextSnapshotOffset? argumentListSnapshotOffset;

	/// <summary>Gets the <see cref="TextSnapshotOffset"/> of the node start in the argument list where the context lies.</summary>
	public TextSnapshotOffset? ArgumentListSnapshotOffset {
		get { return this.argumentListSnapshotOffset; }
		internal set { this.argumentListSnapshotOffset = value; }
	}

	#endregion

	#region ArgumentSnapshotOffset Property

	private TextSnapshotOffset? argumentSnapshotOffset;

	/// <summary>Gets the <see cref="TextSnapshotOffset"/> of the node start in the argument where the context lies.</summary>
	public TextSnapshotOffset? ArgumentSnapshotOffset {
		get { return this.argumentSnapshotOffset; }
		internal set { this.argumentSnapshotOffset = value; }
	}

	#endregion

	#region ContainingAstNode Property

	private IAstNode containingAstNode;

	/// <summary>Gets the containing <see cref="IAstNode"/>, or null if not specified.</summary>
	public IAstNode ContainingAstNode {
		get { return this.containingAstNode; }
		internal set {
			if (this.containingAstNode != value) {
				this.containingAstNode = value;
			}
		}
	}

	#endregion

	#region InitializationSnapshotRange Property

	private TextSnapshotRange? initializationSnapshotRange;

	/// <summary>Gets the <see cref="TextSnapshotRange"/> of the initialization text near the <see cref="SnapshotOffset"/> where the context lies.</summary>
	public TextSnapshotRange? InitializationSnapshotRange {
		get { return this.initializationSnapshotRange; }
		internal set { this.initializationSnapshotRange = value; }
	}

	#endregion

	#region Kind Property

	private PythonContextKind kind;

	/// <summary>Gets the <see cref="PythonContextKind"/>.</summary>
	public PythonContextKind Kind {
		get { return this.kind; }
		private set { this.kind = value; }
	}

	#endregion

	#region Location Property

	private IPythonContextLocation location;

	/// <summary>Gets the specific context location.</summary>
	public IPythonContextLocation Location {
		get { return this.location; }
		internal set { this.location = value; }
	}

	#endregion

	#region Project Property

	private IProject project;

	/// <summary>Gets the <see cref="IProject"/> associated with the context.</summary>
	public IProject Project {
		get { return this.project; }
		internal set {
			if (this.project != value) {
				this.project = value;
			}
		}
	}

	#endregion

	#region SnapshotOffset Property

	private TextSnapshotOffset snapshotOffset;

	/// <summary>Gets the <see cref="TextSnapshotOffset"/> where the context lies.</summary>
	public TextSnapshotOffset SnapshotOffset {
		get { return this.snapshotOffset; }
		private set {
			if (this.snapshotOffset != value) {
				this.snapshotOffset = value;
			}
		}
	}

	#endregion

	#region TargetExpression Property

	private Expression targetExpression;

	/// <summary>Gets the targeted <see cref="Expression"/> for which to resolve candidates, or null if not specified.</summary>
	public Expression TargetExpression {
		get { return this.targetExpression; }
		internal set {
			if (this.targetExpression != value) {
				this.targetExpression = value;
			}
		}
	}

	#endregion

	#region TargetSnapshotOffset Property

	private TextSnapshotOffset? targetSnapshotOffset;

	/// <summary>Gets the <see cref="TextSnapshotOffset"/> of the target which identifies resolution candidates.</summary>
	public TextSnapshotOffset? TargetSnapshotOffset {
		get { return this.targetSnapshotOffset; }
		internal set { this.targetSnapshotOffset = value; }
	}

	#endregion

	/// <summary>Determines whether the specified object is equal to the current object.</summary>
	/// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
	/// <param name="obj">The object to compare with the current object.</param>
	public override bool Equals(object obj) {
		var other = obj as PythonContext;
		if (other == null) {
			return false;
		}

		// Equality compares only InitializationSnapshotRange, and the hash is taken from the same
		// value, so equal contexts always hash alike.
		return this.InitializationSnapshotRange == other.InitializationSnapshotRange;
	}

	/// <summary>Serves as a hash function for a particular type.</summary>
	/// <returns>A hash code for the current object.</returns>
	public override int GetHashCode() {
		return this.InitializationSnapshotRange.GetHashCode();
	}

	/// <summary>Resolves entities in context.</summary>
	/// <returns>The <see cref="IResolverResultSet"/> containing results.</returns>
	public IResolverResultSet Resolve() {
		// Resolution needs a project and its resolver. When either is missing, the result is null
		// rather than an empty result set, so callers must check for null.
		if (this.Project == null) {
			return null;
		}

		var resolver = this.Project.Resolver;
		if (resolver == null) {
			return null;
		}

		// The request carries this context, so the resolver can read offsets, the containing node
		// and the argument data set above.
		var request = new ResolverRequest(this.TargetExpression) {
			Context = this,
			SourceModulePath = this.SnapshotOffset.Snapshot?.Document?.FileName
		};

		return resolver.Resolve(request);
	}
}
