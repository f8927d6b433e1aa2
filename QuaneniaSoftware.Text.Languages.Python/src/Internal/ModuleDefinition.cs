/*
 * Represents one parsed module file: it extends a file-based module reference built from a path
 * and carries the module's functions, imports, types, variables and public name lists. Other code
 * in the assembly fills these through the internal fields. The collection properties substitute
 * the shared read-only empty collections for unset fields, so readers need no null checks there.
 * The path also serves as the key for keyed lookups, and the file timestamp and size are nullable
 * values that stay null until set.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace QuaneniaSoftware.Internal
{
	internal class ModuleDefinition : FileModuleReference, IModuleDefinition, IKeyedObject, IModuleReference, IReflectionDefinition
	{
		internal IFunctionDefinitionCollection functions;

		internal IImportDefinitionCollection imports;

		internal ITypeDefinitionCollection types;

		internal IVariableDefinitionCollection variables;

		/// <summary>
		/// Unlike the collection fields, both name lists are returned as-is by their properties, so
		/// they are null until assigned.
		/// </summary>
		internal IEnumerable<string> publicNames;

		internal IEnumerable<string> externalPublicNames;

		private DateTime? fileLastModifiedDateTime;

		private long? fileSize;

		/// <summary>
		/// Keyed lookups identify the module by its Path, so two definitions with the same path
		/// share one key.
		/// </summary>
		string QuaneniaSoftware.Text.Utility.IKeyedObject.Key
		{
			get
			{
				return this.Path;
			}
		}

		public IEnumerable<string> ExternalPublicNameReferences
		{
			get
			{
				return this.externalPublicNames;
			}
		}

		public DateTime? FileLastModifiedDateTime
		{
			get
			{
				return this.fileLastModifiedDateTime;
			}
			set
			{
				this.fileLastModifiedDateTime = value;
			}
		}

		public long? FileSize
		{
			get
			{
				return this.fileSize;
			}
			set
			{
				this.fileSize = value;
			}
		}

		public IFunctionDefinitionCollection Functions
		{
			get
			{
				if (this.functions == null)
				{
					return FunctionCollection.Empty;
				}
				return this.functions;
			}
		}

		public IImportDefinitionCollection Imports
		{
			get
			{
				if (this.imports == null)
				{
					return ImportCollection.Empty;
				}
				return this.imports;
			}
		}

		public IEnumerable<string> PublicNames
		{
			get
			{
				return this.publicNames;
			}
		}

		public ITypeDefinitionCollection Types
		{
			get
			{
				if (this.types == null)
				{
					return TypeDefinitionCollection.Empty;
				}
				return this.types;
			}
		}

		public IVariableDefinitionCollection Variables
		{
			get
			{
				if (this.variables == null)
				{
					return VariableDefinitionCollection.Empty;
				}
				return this.variables;
			}
		}

		public ModuleDefinition(string path) : base(path)
		{
		}

		/// <summary>
		/// Only non-empty collections are listed, each as a separator, its count and a label
		/// resource string. For example, 2 types, no functions and 3 variables give prefix, name,
		/// separator, 2, types label, separator, 3, variables label, and then the closing string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(ResourceCipher.ReadString(66676));
			stringBuilder.Append(this.Name);
			if (this.Types.Count > 0)
			{
				stringBuilder.Append(ResourceCipher.ReadString(66590));
				stringBuilder.Append(this.Types.Count);
				stringBuilder.Append(ResourceCipher.ReadString(66724));
			}
			if (this.Functions.Count > 0)
			{
				stringBuilder.Append(ResourceCipher.ReadString(66590));
				stringBuilder.Append(this.Functions.Count);
				stringBuilder.Append(ResourceCipher.ReadString(66740));
			}
			if (this.Variables.Count > 0)
			{
				stringBuilder.Append(ResourceCipher.ReadString(66590));
				stringBuilder.Append(this.Variables.Count);
				stringBuilder.Append(ResourceCipher.ReadString(66764));
			}
			stringBuilder.Append(ResourceCipher.ReadString(234));
			return stringBuilder.ToString();
		}
	}
}
