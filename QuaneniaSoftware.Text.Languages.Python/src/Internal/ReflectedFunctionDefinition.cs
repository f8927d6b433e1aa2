#define CODE_ANALYSIS

using System;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// Represents a named callable block of executable code, usually returning a value.
	/// </summary>
	internal class ReflectedFunctionDefinition : IFunctionDefinition {
		internal IModuleReference ModuleReference;
		internal ITypeDefinition OwnerType;
		internal string DocumentationText;
		internal bool ClassMethodFlag;
		internal bool StaticMethodFlag;
		internal string FunctionName;
		/// <summary>
		/// This may be null; the Parameters property turns null into the shared empty collection.
		/// </summary>
		internal IParameterDefinitionCollection ParameterCollection;
		internal ITypeDefinition ReturnTypeValue;
		internal TextRange ReturnTypeRange;
		internal TextRange FunctionRange;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReflectedFunctionDefinition"/> class.
		/// </summary>
		public ReflectedFunctionDefinition() {
			// Both ranges start as Deleted, meaning unknown, until a builder sets them.
			ReturnTypeRange = TextRange.Deleted;
			FunctionRange = TextRange.Deleted;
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
		/// Gets whether this function is a class method.
		/// </summary>
		/// <value>Whether this function is a class method.</value>
		public bool IsClassMethod {
			get { return ClassMethodFlag; }
		}

		/// <summary>
		/// Gets whether this function is a method.
		/// </summary>
		/// <value>Whether this function is a method.</value>
		public bool IsMethod {
			// A function counts as a method exactly when it has a declaring type, whatever the
			// class-method or static flags say.
			get { return this.DeclaringType != null; }
		}

		/// <summary>
		/// Gets the value indicating whether the definition is available outside its containing module.
		/// </summary>
		/// <value><see langword="true"/> if the definition is exported by default; otherwise, <see langword="false"/>.</value>
		/// <seealso cref="ITypeDefinition.IsExported"/>
		public bool IsPublic {
			get { return NameRules.IsPublicName(FunctionName); }
		}

		/// <summary>
		/// Gets whether this function is a static method.
		/// </summary>
		/// <value>Whether this function is a static method.</value>
		public bool IsStaticMethod {
			get { return StaticMethodFlag; }
		}

		/// <summary>
		/// Gets the function name.
		/// </summary>
		/// <value>The function name.</value>
		public string Name {
			get { return FunctionName; }
		}

		/// <summary>
		/// Gets the parameter definitions.
		/// </summary>
		/// <value>The parameter definitions.</value>
		public IParameterDefinitionCollection Parameters {
			// Callers never get null here, so Count can be read without a check.
			get { return ParameterCollection ?? ParameterDefinitionCollection.Empty; }
		}

		/// <summary>
		/// Gets the return type of the function.
		/// </summary>
		/// <value>The return type of the function.</value>
		public ITypeDefinition ReturnType {
			get { return ReturnTypeValue; }
		}

		/// <summary>
		/// Gets the <see cref="TextRange"/> of the return type definition expression, if available.
		/// </summary>
		/// <value>The <see cref="TextRange"/> of the return type definition expression.</value>
		public TextRange ReturnTypeExpressionTextRange {
			get { return ReturnTypeRange; }
		}

		/// <summary>
		/// Gets the <see cref="TextRange"/> of the definition.
		/// </summary>
		/// <value>The <see cref="TextRange"/> of the definition.</value>
		public TextRange TextRange {
			get { return FunctionRange; }
		}

		/// <summary>
		/// Gets a string representation of the object state.
		/// </summary>
		/// <returns>A string that contains statement about the object state.</returns>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// The opening quote after the name is never closed in the output.
			sb.Append(@"FunctionDefinition { Name = '");
			sb.Append(this.Name);
			// The parameter count is shown only when there is at least one parameter.
			if (this.Parameters.Count > 0) {
				sb.Append(@", [");
				sb.Append(this.Parameters.Count);
				sb.Append(@"] Parameters");
			}
			sb.Append(@"}");

			return sb.ToString();
		}
	}
}
