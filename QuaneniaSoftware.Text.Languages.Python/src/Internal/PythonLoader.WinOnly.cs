/*
 * Writes a Python reflection package to a binary stream with BinaryWriter and reads it back with
 * BinaryReader. A package holds its child package paths and its modules, and each module holds its
 * imports, types, functions and variables. The stream starts with a marker string, the number
 * 1082, the package path and a caller-supplied int. Length-prefixed sections follow, and each Read
 * method must consume fields in the same order as its matching Write method. Type links are stored
 * as integer indices into a table kept by SerializationContext. Writing assigns an index the first
 * time a type is seen; reading puts each type at its stored index and fills in type links through
 * deferred actions that run after the whole stream, including a trailing builtin type table, has
 * been read.
 */
namespace QuaneniaSoftware.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

	/// <summary>
	/// Provides serialization of Python reflection packages.
	/// </summary>
	internal class PackageSerializer
	{
		/// <summary>
		/// Reads only the header and returns a ModuleInfo that holds the package path and the int
		/// written as packageVersion, passed on through SetOrder. It returns null when the marker
		/// string or the number does not match, or when an IOException or
		/// UnauthorizedAccessException is thrown. Disposing the BinaryReader also closes the
		/// caller's stream.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public CachedPackage ReadPackageHeader(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(ResourceCipher.ReadString(67320));
			try
			{
				using (var binaryReader = new BinaryReader(stream))
				{
					if (binaryReader.ReadString() != ResourceCipher.ReadString(67336))
						return null;

					// Any value other than the one WritePackage writes means the stream is not in
					// this format, so null is returned.
					if (binaryReader.ReadInt32() != 1082)
						return null;

					var header = new ModuleInfo { Path = binaryReader.ReadString() };
					header.SetOrder(binaryReader.ReadInt32());
					return header;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			// Reached only after one of the two caught exceptions.
			return null;
		}

		/// <summary>
		/// Reads sections in the order WritePackage writes them: child packages, modules, then the
		/// builtin type table. Deferred type lookups run last, so they see both package types and
		/// builtin types. An IOException yields null; other exceptions propagate to the caller.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public IPackageDefinition ReadPackage(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(ResourceCipher.ReadString(67320));
			try
			{
				using (var binaryReader = new BinaryReader(stream))
				{
					if (binaryReader.ReadString() == ResourceCipher.ReadString(67336))
					{
						if (binaryReader.ReadInt32() != 1082)
							return null;

						var package = new PackageDefinition(binaryReader.ReadString());
						// The int written as packageVersion is read and discarded, which leaves
						// the reader positioned at the child package count.
						binaryReader.ReadInt32();

						// One context serves the whole read, so interned strings and the type
						// index table are shared across all modules of the package.
						var context = new SerializationContext();
						package.childPackages = ReadPackages(binaryReader);
						package.modules = ReadModules(binaryReader, context);
						// Read after the modules because it fills table slots that module members
						// refer to by index only. Those lookups have been waiting as deferred
						// actions.
						ReadBuiltinTypes(binaryReader, context);
						// Only now is every index slot filled, so each field, function, parameter
						// and variable type gets its definition here. A missing index yields null.
						context.InvokeDeferredActions();

						return package;
					}
					else
						return null;
				}
			}
			catch (IOException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes the header, then the sections in the order ReadPackage expects. packageVersion is
		/// stored after the path and is what ReadPackageHeader returns through SetOrder. IO and
		/// access exceptions are caught, so the method returns normally after them.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void WritePackage(IPackageDefinition package, Stream stream, int packageVersion)
		{
			if (package == null) throw new ArgumentNullException(ResourceCipher.ReadString(67450));
			if (stream == null) throw new ArgumentNullException(ResourceCipher.ReadString(67320));

			try
			{
				// Created outside the writer so that a single index table spans all modules and
				// the builtin type table that follows them.
				var context = new SerializationContext();
				using (var binaryWriter = new BinaryWriter(stream))
				{
					binaryWriter.Write(ResourceCipher.ReadString(67336));
					binaryWriter.Write(1082);
					// BinaryWriter.Write(string) throws on null, which is why null strings are
					// written as empty throughout.
					binaryWriter.Write(package.Path ?? string.Empty);
					binaryWriter.Write(packageVersion);

					WritePackages(binaryWriter, package.ChildPackages);
					WriteModules(binaryWriter, context, package.Modules);

					// Written last because GetTypeIndex adds types to the table while modules are
					// being written. Only at this point does the table hold every builtin type
					// that a member referred to.
					WriteBuiltinTypes(binaryWriter, context);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		#region Private Methods

		/// <summary>
		/// Both strings are interned. An empty alias becomes null, the inverse of WriteAliasedText
		/// writing a null alias as empty. An empty text stays an empty string.
		/// </summary>
		private static AliasedText ReadAliasedText(BinaryReader reader, SerializationContext context)
		{
			var text = context.InternString(reader.ReadString());
			var alias = context.InternString(reader.ReadString());
			if (String.IsNullOrEmpty(alias))
				alias = null;

			return new AliasedText(text, alias);
		}

		/// <summary>
		/// Follows the shape shared by the list readers in this class: a count prefix, null rather
		/// than an empty collection when the count is zero or negative, and the collection made
		/// read-only once it is filled.
		/// </summary>
		private static AliasedTextCollection ReadAliasedTexts(BinaryReader reader, SerializationContext context)
		{
			var count = reader.ReadInt32();
			AliasedTextCollection targetNames = null;

			if (count > 0)
			{
				targetNames = new AliasedTextCollection();
				for (; count > 0; count--)
				{
					var value = ReadAliasedText(reader, context);
					if (value != null)
						targetNames.Add(value);
				}
				targetNames.SetIsReadOnly(true);
			}

			return targetNames;
		}

		/// <summary>
		/// Each entry holds an index, a module name and a type name, as WriteBuiltinTypes writes
		/// them. Entries whose module name differs from the expected builtin module name are
		/// skipped, and their slots stay unset. The object type is matched by its name and taken
		/// from GetObjectType; other names are looked up in GetTypeDefinitions.
		/// </summary>
		private static void ReadBuiltinTypes(BinaryReader reader, SerializationContext context)
		{
			for (var count = reader.ReadInt32(); count > 0; count--)
			{
				var index = reader.ReadInt32();
				var moduleName = reader.ReadString();
				var name = reader.ReadString();

				if (moduleName != ResourceCipher.ReadString(11662))
					continue;

				if (name == PythonBuiltins.GetBuiltinTypes().GetObjectType().Name)
					context.SetTypeAt(index, PythonBuiltins.GetBuiltinTypes().GetObjectType());
				else
					context.SetTypeAt(index, PythonBuiltins.GetBuiltinTypes().GetTypeDefinitions()[name]);
			}
		}

		/// <summary>
		/// Reads the fields in WriteField order: name, docstring, static flag, type index, type
		/// expression range. The declaring type and the current module reference are set directly
		/// from the caller and the context.
		/// </summary>
		private static ReflectedFieldDefinition ReadField(BinaryReader reader, SerializationContext context, ITypeDefinition declaringType)
		{
			var name = context.InternString(reader.ReadString());
			var docstring = reader.ReadString();
			var isStatic = reader.ReadBoolean();
			var typeIndex = reader.ReadInt32();
			var typeExpressionTextRange = ReadTextRange(reader);
			var member = new ReflectedFieldDefinition
			{
				FieldName = name,
				DocumentationText = docstring,
				IsStaticFlag = isStatic,
				ModuleReference = context.GetModuleReference(),
				OwnerType = declaringType,
				TypeExpressionRange = typeExpressionTextRange
			};

			// Deferred because the index may point at a slot filled later in the stream, such as a
			// class declared further on or a builtin type. An index of -1 resolves to null.
			context.DeferAction(() => member.FieldType = context.GetTypeByIndex(typeIndex));

			return member;
		}

		private static FieldDefinitionCollection ReadFields(BinaryReader reader, SerializationContext context, ITypeDefinition declaringType)
		{
			var count = reader.ReadInt32();
			FieldDefinitionCollection variables = null;

			if (count > 0)
			{
				variables = new FieldDefinitionCollection();
				for (; count > 0; count--)
				{
					var member = ReadField(reader, context, declaringType);
					if (member != null)
						variables.Add(member);
				}
				variables.SetReadOnlyFlag(true);
			}

			return variables;
		}

		/// <summary>
		/// Reads the fields in WriteFunction order: name, docstring, text range, class-method flag,
		/// static-method flag, parameters, return type index, return type range. The declaring type
		/// is null for module-level functions. Parameters schedule their own deferred type lookups.
		/// </summary>
		private static ReflectedFunctionDefinition ReadFunction(BinaryReader reader, SerializationContext context, ITypeDefinition declaringType)
		{
			var name = context.InternString(reader.ReadString());
			var docstring = reader.ReadString();
			var textRange = ReadTextRange(reader);
			var isClassMethod = reader.ReadBoolean();
			var isStaticMethod = reader.ReadBoolean();
			var parameters = ReadParameters(reader, context);
			var typeIndex = reader.ReadInt32();
			var returnTypeExpressionTextRange = ReadTextRange(reader);
			var member = new ReflectedFunctionDefinition()
			{
				FunctionName = name,
				DocumentationText = docstring,
				ModuleReference = context.GetModuleReference(),
				OwnerType = declaringType,
				ClassMethodFlag = isClassMethod,
				StaticMethodFlag = isStaticMethod,
				ParameterCollection = parameters,
				ReturnTypeRange = returnTypeExpressionTextRange,
				FunctionRange = textRange
			};

			// Resolved after the whole stream is read, for the same reason as field types.
			context.DeferAction(() => member.ReturnTypeValue = context.GetTypeByIndex(typeIndex));

			return member;
		}

		private static FunctionCollection ReadFunctions(BinaryReader reader, SerializationContext context, ITypeDefinition declaringType)
		{
			var count = reader.ReadInt32();
			FunctionCollection variables = null;

			if (count > 0)
			{
				variables = new FunctionCollection();
				for (; count > 0; count--)
				{
					var member = ReadFunction(reader, context, declaringType);
					if (member != null)
						variables.Add(member);
				}
				variables.SetReadOnly(true);
			}

			return variables;
		}

		/// <summary>
		/// An import is a source aliased text followed by its list of merged names. That list is
		/// null when its count is zero.
		/// </summary>
		private static ImportDefinition ReadImport(BinaryReader reader, SerializationContext context)
		{
			var source = ReadAliasedText(reader, context);
			var targetNames = ReadAliasedTexts(reader, context);
			return new ImportDefinition
			{
				source = source,
				mergedNames = targetNames
			};
		}

		private static ImportCollection ReadImports(BinaryReader reader, SerializationContext context)
		{
			ImportCollection imports = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				imports = new ImportCollection();
				for (; count > 0; count--)
				{
					var member = ReadImport(reader, context);
					if (member != null)
						imports.Add(member);
				}
				imports.SetReadOnly(true);
			}

			return imports;
		}

		/// <summary>
		/// Sets the current module reference before reading any members, so each member created
		/// below picks it up through GetModuleReference. The reference remains set until the next
		/// module is read. Object initializer assignments run in textual order, which makes the
		/// stream reads follow WriteModule's order. A date written as 0 ticks comes back as a
		/// DateTime of 0 ticks, not null.
		/// </summary>
		private static ModuleDefinition ReadModule(BinaryReader reader, SerializationContext context)
		{
			var path = reader.ReadString();
			context.SetModuleReference(new FileModuleReference(path));

			return new ModuleDefinition(path)
			{
				FileLastModifiedDateTime = new DateTime(reader.ReadInt64()),
				FileSize = reader.ReadInt64(),
				publicNames = ReadStringCollection(reader)!,
				externalPublicNames = ReadStringCollection(reader)!,
				imports = ReadImports(reader, context),
				types = ReadTypes(reader, context),
				functions = ReadFunctions(reader, context, null),
				variables = ReadVariables(reader, context)
			};
		}

		private static ModuleCollection ReadModules(BinaryReader reader, SerializationContext context)
		{
			ModuleCollection modules = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				modules = new ModuleCollection();
				for (; count > 0; count--)
				{
					var item = ReadModule(reader, context);
					if (item != null)
						modules.Add(item);
				}
				modules.SetReadOnly(true);
			}

			return modules;
		}

		/// <summary>
		/// An empty path yields null whatever the flag says, which mirrors WriteModuleReference
		/// writing false and an empty path for null. A builtin flag returns the shared builtin
		/// module reference, and the path is then ignored.
		/// </summary>
		private static IModuleReference? ReadModuleReference(BinaryReader reader)
		{
			var isBuiltin = reader.ReadBoolean();

			var path = reader.ReadString();
			if (String.IsNullOrEmpty(path))
				return null;

			if (isBuiltin)
				return PythonBuiltins.GetBuiltinModuleReference();

			return new FileModuleReference(path);
		}

		private static PackageReference ReadPackageReference(BinaryReader reader)
		{
			return new PackageReference(reader.ReadString());
		}

		/// <summary>
		/// Child packages are kept as path-only references. No nested content is read for them.
		/// </summary>
		private static PackageReferenceCollection ReadPackages(BinaryReader reader)
		{
			PackageReferenceCollection packages = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				packages = new PackageReferenceCollection();
				for (; count > 0; count--)
				{
					var package = ReadPackageReference(reader);
					if (package != null)
						packages.Add(package);
				}
				packages.SetIsReadOnly(true);
			}

			return packages;
		}

		/// <summary>
		/// The kind text is compared with the same three strings that WriteParameter writes. An
		/// empty or unrecognized text leaves the kind as Normal.
		/// </summary>
		private static ParameterDefinition ReadParameter(BinaryReader reader, SerializationContext context)
		{
			var name = context.InternString(reader.ReadString());

			var kind = ParameterDefinitionKind.Normal;
			var kindText = context.InternString(reader.ReadString());
			if (kindText == ResourceCipher.ReadString(67262))
				kind = ParameterDefinitionKind.Optional;
			else if (kindText == ResourceCipher.ReadString(67282))
				kind = ParameterDefinitionKind.Tuple;
			else if (kindText == ResourceCipher.ReadString(67296))
				kind = ParameterDefinitionKind.Dictionary;

			var typeIndex = reader.ReadInt32();
			var typeExpressionTextRange = ReadTextRange(reader);

			var parameter = new ParameterDefinition(name, kind);
			parameter.typeExpressionRange = typeExpressionTextRange;
			// Deferred like other type links, and -1 gives a null type.
			context.DeferAction(() => parameter.type = context.GetTypeByIndex(typeIndex));

			return parameter;
		}

		private static ParameterDefinitionCollection ReadParameters(BinaryReader reader, SerializationContext context)
		{
			ParameterDefinitionCollection parameters = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				parameters = new ParameterDefinitionCollection();
				for (; count > 0; count--)
				{
					var parameter = ReadParameter(reader, context);
					if (parameter != null)
						parameters.Add(parameter);
				}
				parameters.SetReadOnly(true);
			}

			return parameters;
		}

		/// <summary>
		/// Unlike the other list readers, a count of zero yields an empty array, and a negative
		/// count (WriteStringCollection writes -1 for null) yields null. Empty items are dropped,
		/// so reading count 3 with "a", "" and "b" returns an array of two items.
		/// </summary>
		private static IEnumerable<string>? ReadStringCollection(BinaryReader reader)
		{
			var count = reader.ReadInt32();
			IList<string>? results = null;
			if (count >= 0)
			{
				results = new List<string>();
				for (; count > 0; count--)
				{
					var item = reader.ReadString();
					if (!String.IsNullOrEmpty(item))
						results.Add(item);
				}
				results = results.ToArray();
			}

			return results;
		}

		/// <summary>
		/// A negative start or end offset yields TextRange.Deleted. For example (-1, 5) gives
		/// Deleted, while (3, 5) gives a range from 3 to 5.
		/// </summary>
		private static TextRange ReadTextRange(BinaryReader reader)
		{
			var startOffset = reader.ReadInt32();
			var endOffset = reader.ReadInt32();
			if (startOffset < 0)
				return TextRange.Deleted;
			if (endOffset < 0)
				return TextRange.Deleted;
			return new TextRange(startOffset, endOffset);
		}

		/// <summary>
		/// The type is placed at its stored index before its base types and members are read.
		/// Nested types recurse through ReadTypes, and each of them carries its own index.
		/// </summary>
		private static TypeDefinition ReadType(BinaryReader reader, SerializationContext context)
		{
			var index = reader.ReadInt32();
			var name = context.InternString(reader.ReadString());
			var docstring = reader.ReadString();
			var textRange = ReadTextRange(reader);

			var type = new TypeDefinition
			{
				typeName = name,
				docstringText = docstring,
				moduleReference = context.GetModuleReference(),
				sourceRange = textRange
			};
			context.SetTypeAt(index, type);
			// Base types are looked up at once, not deferred. Only slots already filled at this
			// point in the stream resolve from the table; others fall back in ReadTypeReference.
			type.baseTypeCollection = ReadTypeReferences(reader, context);
			type.methodCollection = ReadFunctions(reader, context, type);
			type.fieldCollection = ReadFields(reader, context, type);
			type.nestedTypeCollection = ReadTypes(reader, context);

			return type;
		}

		private static TypeDefinitionCollection ReadTypes(BinaryReader reader, SerializationContext context)
		{
			TypeDefinitionCollection types = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				types = new TypeDefinitionCollection();
				for (; count > 0; count--)
				{
					var type = ReadType(reader, context);
					if (type != null)
						types.Add(type);
				}
				types.SetReadOnly(true);
			}

			return types;
		}

		/// <summary>
		/// All three values are read first, so the stream stays aligned whichever branch returns. A
		/// filled table slot wins. Otherwise, a builtin module makes the name be looked up among
		/// the builtin definitions. Any other case yields an unresolved TypeReference that carries
		/// the module reference and the name.
		/// </summary>
		private static ITypeReference ReadTypeReference(BinaryReader reader, SerializationContext context)
		{
			var index = reader.ReadInt32();
			var moduleReference = ReadModuleReference(reader);
			var name = context.InternString(reader.ReadString());
			if (index != -1)
			{
				var result = context.GetTypeByIndex(index);
				if (result != null)
					return result;
			}

			if (moduleReference != null && moduleReference.IsBuiltin)
				return PythonBuiltins.GetBuiltinTypes().GetTypeDefinitions()[name];

			return new TypeReference
			{
				moduleReference = moduleReference,
				typeName = name
			};
		}

		private static TypeReferenceCollection ReadTypeReferences(BinaryReader reader, SerializationContext context)
		{
			TypeReferenceCollection types = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				types = new TypeReferenceCollection();
				for (; count > 0; count--)
				{
					var type = ReadTypeReference(reader, context);
					if (type != null)
						types.Add(type);
				}
				types.SetReadOnly(true);
			}

			return types;
		}

		/// <summary>
		/// Module-level variables carry no owner type, only the current module reference.
		/// </summary>
		private static ReflectedVariable ReadVariable(BinaryReader reader, SerializationContext context)
		{
			var name = context.InternString(reader.ReadString());
			var docstring = reader.ReadString();
			var typeIndex = reader.ReadInt32();
			var typeExpressionTextRange = ReadTextRange(reader);
			var member = new ReflectedVariable
			{
				VariableName = name,
				DocumentationText = docstring,
				ModuleReference = context.GetModuleReference(),
				TypeExprRange = typeExpressionTextRange
			};
			// Resolved with the other deferred actions once the builtin table has been read.
			context.DeferAction(() => member.VariableType = context.GetTypeByIndex(typeIndex));

			return member;
		}

		private static VariableDefinitionCollection ReadVariables(BinaryReader reader, SerializationContext context)
		{
			VariableDefinitionCollection variables = null;
			var count = reader.ReadInt32();
			if (count > 0)
			{
				variables = new VariableDefinitionCollection();
				for (; count > 0; count--)
				{
					var member = ReadVariable(reader, context);
					if (member != null)
						variables.Add(member);
				}
				variables.SetReadOnlyFlag(true);
			}

			return variables;
		}

		/// <summary>
		/// Null text or alias is written as an empty string, and the reader turns an empty alias
		/// back into null.
		/// </summary>
		private static void WriteAliasedText(BinaryWriter writer, IAliasedText value)
		{
			writer.Write(value.Text ?? string.Empty);
			writer.Write(value.Alias ?? string.Empty);
		}

		/// <summary>
		/// Follows the shape shared by the list writers in this class: a null list is written as
		/// count 0, which the reader returns as null. Null items are filtered out before counting,
		/// so the count matches the items written.
		/// </summary>
		private static void WriteAliasedTexts(BinaryWriter writer, IEnumerable<IAliasedText> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());

				foreach (var value in values)
					WriteAliasedText(writer, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// Picks the table entries whose declaring module is builtin and writes each one's index,
		/// module name and type name. The array is taken once, so the count and the loop see the
		/// same entries.
		/// </summary>
		private static void WriteBuiltinTypes(BinaryWriter writer, SerializationContext context)
		{
			var types = context.GetTypeTable().Where(item => item != null && item.DeclaringModule != null && item.DeclaringModule.IsBuiltin).ToArray();
			writer.Write(types.Count());

			foreach (var type in types)
			{
				writer.Write(context.GetTypeIndex(type));
				writer.Write(type.DeclaringModule.Name ?? string.Empty);
				writer.Write(type.Name ?? string.Empty);
			}
		}

		/// <summary>
		/// GetTypeIndex gives an unseen type the next index. A field type can therefore get its
		/// index before its own declaration is written. A null type is written as -1.
		/// </summary>
		private static void WriteField(BinaryWriter writer, SerializationContext context, IFieldDefinition member)
		{
			writer.Write(member.Name ?? string.Empty);
			writer.Write(member.Docstring ?? string.Empty);
			writer.Write(member.IsStatic);
			writer.Write(context.GetTypeIndex(member.Type));
			WriteTextRange(writer, member.TypeExpressionTextRange);
		}

		private static void WriteFields(BinaryWriter writer, SerializationContext context, IEnumerable<IFieldDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteField(writer, context, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// The field order here must match ReadFunction exactly, since the reader has no field tags
		/// to resync on.
		/// </summary>
		private static void WriteFunction(BinaryWriter writer, SerializationContext context, IFunctionDefinition member)
		{
			writer.Write(member.Name ?? string.Empty);
			writer.Write(member.Docstring ?? string.Empty);
			WriteTextRange(writer, member.TextRange);
			writer.Write(member.IsClassMethod);
			writer.Write(member.IsStaticMethod);
			WriteParameters(writer, context, member.Parameters);
			writer.Write(context.GetTypeIndex(member.ReturnType));
			WriteTextRange(writer, member.ReturnTypeExpressionTextRange);
		}

		private static void WriteFunctions(BinaryWriter writer, SerializationContext context, IEnumerable<IFunctionDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteFunction(writer, context, value);
			}
			else
				writer.Write(0);
		}

		private static void WriteImport(BinaryWriter writer, IImportDefinition value)
		{
			WriteAliasedText(writer, value.Source);
			WriteAliasedTexts(writer, value.MergedNames);
		}

		private static void WriteImports(BinaryWriter writer, IEnumerable<IImportDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteImport(writer, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// A null date is written as 0 ticks and a null size as 0. The order must match the object
		/// initializer in ReadModule.
		/// </summary>
		private static void WriteModule(BinaryWriter writer, SerializationContext context, IModuleDefinition value)
		{
			writer.Write(value.Path ?? string.Empty);
			writer.Write((value.FileLastModifiedDateTime == null) ? (long)0 : value.FileLastModifiedDateTime.Value.Ticks);
			writer.Write(value.FileSize ?? 0);
			WriteStringCollection(writer, value.PublicNames);
			WriteStringCollection(writer, value.ExternalPublicNameReferences);
			WriteImports(writer, value.Imports);
			WriteTypes(writer, context, value.Types);
			WriteFunctions(writer, context, value.Functions);
			WriteVariables(writer, context, value.Variables);
		}

		private static void WriteModules(BinaryWriter writer, SerializationContext context, IEnumerable<IModuleDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteModule(writer, context, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// A null reference is written as false plus an empty path, which ReadModuleReference reads
		/// back as null.
		/// </summary>
		private static void WriteModuleReference(BinaryWriter writer, IModuleReference reference)
		{
			if (reference == null)
			{
				writer.Write(false);
				writer.Write(string.Empty);
			}
			else
			{
				writer.Write(reference.IsBuiltin);
				writer.Write(reference.Path ?? string.Empty);
			}
		}

		private static void WritePackage(BinaryWriter writer, IPackageReference value)
		{
			writer.Write(value.Path ?? string.Empty);
		}

		private static void WritePackages(BinaryWriter writer, IEnumerable<IPackageReference> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());

				foreach (var value in values)
					WritePackage(writer, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// The first flag that is true decides the kind text, checked in the order Optional, Tuple,
		/// Dictionary. A parameter with none of them gets an empty string, read back as Normal.
		/// </summary>
		private static void WriteParameter(BinaryWriter writer, SerializationContext context, IParameterDefinition value)
		{
			writer.Write(value.Name ?? string.Empty);
			if (value.IsOptional)
				writer.Write(ResourceCipher.ReadString(67262));
			else if (value.IsTuple)
				writer.Write(ResourceCipher.ReadString(67282));
			else if (value.IsDictionary)
				writer.Write(ResourceCipher.ReadString(67296));
			else
				writer.Write(String.Empty);

			writer.Write(context.GetTypeIndex(value.Type));
			WriteTextRange(writer, value.TypeExpressionTextRange);
		}

		private static void WriteParameters(BinaryWriter writer, SerializationContext context, IEnumerable<IParameterDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteParameter(writer, context, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// A null collection is written as -1 so the reader can tell null apart from empty, which
		/// is written as count 0.
		/// </summary>
		private static void WriteStringCollection(BinaryWriter writer, IEnumerable<string>? values)
		{
			if (values != null)
			{
				writer.Write(values.Count());
				foreach (var value in values)
					writer.Write(value);
			}
			else
				writer.Write(-1);
		}

		/// <summary>
		/// Offsets are written as they are, and ReadTextRange turns any negative one into
		/// TextRange.Deleted.
		/// </summary>
		private static void WriteTextRange(BinaryWriter writer, TextRange value)
		{
			writer.Write(value.StartOffset);
			writer.Write(value.EndOffset);
		}

		/// <summary>
		/// The index comes first. GetTypeIndex returns the index the type got when it was first
		/// referenced, or assigns the next one. Example: class A, whose method returns class B
		/// declared after it. A gets 0 here, and B gets 1 while A's method is written. WriteType(B)
		/// then writes 1, and on read the deferred lookup of 1 finds B.
		/// </summary>
		private static void WriteType(BinaryWriter writer, SerializationContext context, ITypeDefinition item)
		{
			writer.Write(context.GetTypeIndex(item));
			writer.Write(item.Name ?? string.Empty);
			writer.Write(item.Docstring ?? string.Empty);
			WriteTextRange(writer, item.TextRange);
			WriteTypeReferences(writer, context, item.BaseTypes);
			WriteFunctions(writer, context, item.Methods);
			WriteFields(writer, context, item.Fields);
			WriteTypes(writer, context, item.NestedTypes);
		}

		private static void WriteTypes(BinaryWriter writer, SerializationContext context, IEnumerable<ITypeDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteType(writer, context, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// Only a reference that is also a definition gets a table index, and the cast also adds it
		/// to the table. Any other reference writes -1, and the reader relies on the module
		/// reference and the name instead.
		/// </summary>
		private static void WriteTypeReference(BinaryWriter writer, SerializationContext context, ITypeReference reference)
		{
			writer.Write(context.GetTypeIndex(reference as ITypeDefinition));
			WriteModuleReference(writer, reference.DeclaringModule);
			writer.Write(reference.Name ?? string.Empty);
		}

		private static void WriteTypeReferences(BinaryWriter writer, SerializationContext context, IEnumerable<ITypeReference> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteTypeReference(writer, context, value);
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// Same layout as a field without the static flag, matching ReadVariable.
		/// </summary>
		private static void WriteVariable(BinaryWriter writer, SerializationContext context, IVariableDefinition member)
		{
			writer.Write(member.Name ?? string.Empty);
			writer.Write(member.Docstring ?? string.Empty);
			writer.Write(context.GetTypeIndex(member.Type));
			WriteTextRange(writer, member.TypeExpressionTextRange);
		}

		private static void WriteVariables(BinaryWriter writer, SerializationContext context, IEnumerable<IVariableDefinition> values)
		{
			if (values != null)
			{
				values = values.Where(item => item != null);
				writer.Write(values.Count());
				foreach (var value in values)
					WriteVariable(writer, context, value);
			}
			else
				writer.Write(0);
		}

		#region SerializationContext Structure

		/// <summary>
		/// Holds the state for one read or one write. Writing uses the types dictionary and
		/// writenTypes as a two-way map between types and indices. Reading fills writenTypes
		/// through SetTypeAt, looks types up with GetTypeByIndex, and collects deferred actions.
		/// Both directions use the current module reference and string interning.
		/// </summary>
		private class SerializationContext
		{
			private readonly Dictionary<string, string> knownStrings;
			private readonly IList<Action> scheduledItems;
			private readonly Dictionary<ITypeDefinition, int> types;
			private readonly IList<ITypeDefinition> writenTypes;
			private IModuleReference currentModule;

			#region Constructor

			public SerializationContext()
			{
				this.knownStrings = new Dictionary<string, string>();
				this.scheduledItems = new List<Action>();

				this.types = new Dictionary<ITypeDefinition, int>();
				this.writenTypes = new List<ITypeDefinition>();
			}

			#endregion

			#region Public Methods

			public IModuleReference GetModuleReference()
			{
				return this.currentModule;
			}

			public void SetModuleReference(IModuleReference value)
			{
				this.currentModule = value;
			}

			/// <summary>
			/// Runs the actions in the order they were scheduled. The list is not cleared, so a
			/// second call would run them all again.
			/// </summary>
			public void InvokeDeferredActions()
			{
				foreach (var item in this.scheduledItems)
					if (item != null)
						item();
			}

			/// <summary>
			/// Returns the first instance stored for an equal string, so repeated names share one
			/// string object. Null in gives null out.
			/// </summary>
			public string InternString(string value)
			{
				if (value != null)
				{
					string result;
					if (!this.knownStrings.TryGetValue(value, out result))
					{
						result = value;
						this.knownStrings[result] = result;
						return result;
					}
					return result;
				}
				return null;
			}

			/// <summary>
			/// A negative or out-of-range index gives null. An in-range slot may also be null when
			/// SetTypeAt padded it and nothing filled it.
			/// </summary>
			public ITypeDefinition GetTypeByIndex(int index)
			{
				if (index >= 0)
				{
					if (index < this.writenTypes.Count)
						return this.writenTypes[index];
				}
				return null;
			}

			/// <summary>
			/// Indices are handed out as 0, 1, 2 in the order types are first seen. The same key
			/// returns its existing index, and a null type gives -1.
			/// </summary>
			public int GetTypeIndex(ITypeDefinition item)
			{
				if (item != null)
				{
					int index;
					if (!this.types.TryGetValue(item, out index))
					{
						index = this.writenTypes.Count;
						this.types[item] = index;
						this.writenTypes.Add(item);
					}
					return index;
				}
				return -1;
			}

			public void DeferAction(Action action)
			{
				this.scheduledItems.Add(action);
			}

			/// <summary>
			/// Pads the table with nulls up to the index, then sets the slot. Example: with 2
			/// entries and index 4, it adds 4 - 2 + 1 = 3 nulls, reaching 5 entries, and sets slot
			/// 4. An index already in range is overwritten, and a negative index is ignored. The
			/// types dictionary is not updated.
			/// </summary>
			public void SetTypeAt(int index, ITypeDefinition definition)
			{
				if (index >= 0)
					for (var count = Math.Max(0, index - this.writenTypes.Count + 1); count-- > 0;)
						this.writenTypes.Add(null);
				else
					return;

				this.writenTypes[index] = definition;
			}

			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			public IList<ITypeDefinition> GetTypeTable()
			{
				return this.writenTypes;
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
