#define CODE_ANALYSIS

using System;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// Represents a named variable.
	/// </summary>
	internal class ReflectedFieldDefinition : IFieldDefinition {

		/// <summary>
		/// Fields are internal so that builders and serializers can fill them in directly; the
		/// properties only expose them.
		/// </summary>
		internal IModuleReference ModuleReference;
		internal ITypeDefinition OwnerType;
		internal string DocumentationText;
		internal bool IsStaticFlag;
		internal string FieldName;
		internal ITypeDefinition FieldType;
		internal TextRange TypeExpressionRange;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReflectedFieldDefinition"/> class.
		/// </summary>
		public ReflectedFieldDefinition() {
			// Deleted marks that no type expression range is known, which differs from an empty
			// range at offset zero.
			TypeExpressionRange = TextRange.Deleted;
		}

		/// <summary>
		/// Gets the module that declared this definition.
		/// </summary>
		/// <value>The module that declared this definition.</value>
		public IModuleReference DeclaringModule {
			get { return ModuleReference; }
		}

		/// <summary>
		/// Gets the type that directly declared this definition.
		/// </summary>
		/// <value>The type that directly declared this definition.</value>
		public ITypeDefinition DeclaringType {
			get { return OwnerType; }
		}

		/// <summary>
		/// Gets the documentation from the declaring type/module docstring.
		/// </summary>
		/// <value>The documentation text.</value>
		public string Docstring {
			get { return DocumentationText; }
		}

		/// <summary>
		/// Gets the value indicating whether the definition is available outside its containing module.
		/// </summary>
		/// <value><see langword="true"/> if the definition is exported by default; otherwise, <see langword="false"/>.</value>
		/// <seealso cref="ITypeDefinition.IsExported"/>
		public bool IsPublic {
			// Visibility is worked out from the name on every call, not stored.
			get { return NameRules.IsPublicName(FieldName); }
		}

		/// <summary>
		/// Gets whether the member is static.
		/// </summary>
		/// <value>Whether the member is static.</value>
		public bool IsStatic {
			get { return IsStaticFlag; }
		}

		/// <summary>
		/// Gets the member name.
		/// </summary>
		/// <value>The member name.</value>
		public string Name {
			get { return FieldName; }
		}

		/// <summary>
		/// Gets a string representation of the object state.
		/// </summary>
		/// <returns>A string that contains statement about the object state.</returns>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// The output has a closing brace but no opening one.
			sb.Append(@"FieldDefinition: ");
			sb.Append(this.Name);
			sb.Append(@"}");

			return sb.ToString();
		}

		/// <summary>
		/// Gets the member type.
		/// </summary>
		/// <value>The member type.</value>
		public ITypeDefinition Type {
			get { return FieldType; }
		}

		/// <summary>
		/// Gets the <see cref="TextRange"/> of the type definition expression, if available.
		/// </summary>
		/// <value>The <see cref="TextRange"/> of the type definition expression.</value>
		public TextRange TypeExpressionTextRange {
			get { return TypeExpressionRange; }
		}
	}
}
