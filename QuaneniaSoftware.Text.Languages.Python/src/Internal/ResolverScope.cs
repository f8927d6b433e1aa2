/*
 * Holds the names visible while resolving a Python expression, building a name-to-result table
 * that is later turned into a result set. The Add methods put fields, functions, modules,
 * packages, parameters, types and variables into the innermost open scope frame, or into the
 * top-level table when no frame is open, keeping the first entry for each name. TryEnterScope and
 * PopScope bracket each nested scope. On pop, a frame's entries are merged outward through the
 * enclosing frame's name filter and may be cached by scope name, so a later entry into the same
 * scope replays them instead of opening a frame. Child scopes share file, module, package and
 * expression-type caches with their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal
{
	internal class ResolverScope
	{
		private bool isEnabled = true;
		/// <summary>
		/// Created lazily by GetTypeResults; AddParameter only consults it once it exists.
		/// </summary>
		private IDictionary<string, ITypeResolverResult> typeResults;
		private int depth;
		private IModuleDefinition module;
		/// <summary>
		/// Records, per state key, the value given to PopScope; a recorded false makes
		/// TryEnterScope refuse that key afterwards.
		/// </summary>
		private IDictionary<string, bool> scopeStates = new Dictionary<string, bool>();
		/// <summary>
		/// Frame results saved by PopScope, keyed by the upper-cased scope name that TryEnterScope
		/// also looks up.
		/// </summary>
		private IDictionary<string, Dictionary<string, IResolverResult>> cachedScopeResults = new Dictionary<string, Dictionary<string, IResolverResult>>();
		/// <summary>
		/// Open nested scopes; while any is open, every Add call writes into the top frame instead
		/// of the top-level table.
		/// </summary>
		private Stack<ScopeFrame> scopeStack = new Stack<ScopeFrame>();
		private AstModuleBuilder host;
		private IDictionary<string, IModuleDefinition> modules = new Dictionary<string, IModuleDefinition>();
		private IResolverRequest request;
		private IDictionary<string, IPackageDefinition> packages = new Dictionary<string, IPackageDefinition>();
		private string sourcePath;
		/// <summary>
		/// Despite its name, holds the first result added to the top-level table since the last
		/// Reset, because AddResult only sets it while null.
		/// </summary>
		private IResolverResult lastResult;
		/// <summary>
		/// Top-level name table, created on first use by EnsureResults and dropped by Reset;
		/// ToResultSet reads only this, not entries still held in open frames.
		/// </summary>
		private IDictionary<string, IResolverResult> results;
		private IDictionary<Expression, ITypeDefinition> expressionTypes = new Dictionary<Expression, ITypeDefinition>();
		private IDictionary<string, IDictionary<string, System.IO.DirectoryInfo>> directories = new Dictionary<string, IDictionary<string, System.IO.DirectoryInfo>>();
		private IDictionary<string, IDictionary<string, System.IO.FileInfo>> files = new Dictionary<string, IDictionary<string, System.IO.FileInfo>>();

		public ResolverScope(IResolverRequest request, AstModuleBuilder host, IModuleDefinition module = null, string sourcePath = null, int depth = 0)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			if (host == null)
			{
				throw new ArgumentNullException("context");
			}
			this.request = request;
			this.host = host;
			this.module = module;
			this.sourcePath = sourcePath;
			this.depth = depth;
		}

		/// <summary>
		/// Callers check for the name first, since Dictionary.Add throws on a duplicate key.
		/// </summary>
		private void AddResult(string name, IResolverResult result)
		{
			if (lastResult == null)
			{
				lastResult = result;
			}
			results.Add(name, result);
		}

		/// <summary>
		/// Fills sourcePath lazily from the file name of the document behind the request context's
		/// snapshot. If any link in that chain is null, the path stays null and the lookup is tried
		/// again on the next call.
		/// </summary>
		private void EnsureSourcePath()
		{
			if (sourcePath != null)
			{
				return;
			}
			if (request == null)
			{
				return;
			}
			if (request.Context == null)
			{
				return;
			}
			QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset = request.Context.SnapshotOffset;
			QuaneniaSoftware.Text.ITextSnapshot snapshot = snapshotOffset.Snapshot;
			if (snapshot == null)
			{
				return;
			}
			QuaneniaSoftware.Text.ICodeDocument codeDocument = snapshot.Document as QuaneniaSoftware.Text.ICodeDocument;
			if (codeDocument == null)
			{
				return;
			}
			sourcePath = codeDocument.FileName;
		}

		/// <summary>
		/// Loops at most twice: it creates the top-level table when it is missing, then exits.
		/// </summary>
		private void EnsureResults()
		{
			for (;;)
			{
				if (results != null)
				{
					break;
				}
				results = new Dictionary<string, IResolverResult>();
			}
		}

		/// <summary>
		/// The name falls back to the field's own name and the type to the field's type; a null
		/// name adds nothing. If the name already exists in the target table, the call is silently
		/// ignored, so the first registration wins.
		/// </summary>
		public void AddField(IFieldDefinition field, string name, ITypeDefinition type)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			this.EnsureResults();
			string candidateName = name;
			if (name == null)
			{
				candidateName = field.Name;
			}
			string resultName = candidateName;
			if (resultName == null)
			{
				return;
			}
			ITypeDefinition fieldType = type;
			if (type == null)
			{
				fieldType = field.Type;
			}
			// When a frame is open and already holds the name, control falls past the else branch
			// and nothing is added.
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (!frame.Results.ContainsKey(resultName))
				{
					frame.Results.Add(resultName, new FieldResolverResult(field, resultName, fieldType, true));
					return;
				}
			}
			else if (!this.results.ContainsKey(resultName))
			{
				this.AddResult(resultName, new FieldResolverResult(field, resultName, fieldType, true));
			}
		}

		/// <summary>
		/// Follows the same routing as AddField. The table key uses the function's name when name
		/// is null, but the result object is built from the name argument as passed.
		/// </summary>
		public void AddFunction(IFunctionDefinition function, string name, FunctionReferenceKind kind, ITypeDefinition returnType, IList<Argument> arguments)
		{
			if (function == null)
			{
				throw new ArgumentNullException("function");
			}
			this.EnsureResults();
			string resultName = name ?? function.Name;
			if (resultName == null)
			{
				return;
			}
			ITypeDefinition resultType = returnType ?? function.ReturnType;
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (!frame.Results.ContainsKey(resultName))
				{
					frame.Results.Add(resultName, new FunctionResolverResult(function, name, kind, resultType, true, arguments));
					return;
				}
			}
			else if (!this.results.ContainsKey(resultName))
			{
				this.AddResult(resultName, new FunctionResolverResult(function, name, kind, resultType, true, arguments));
			}
		}

		/// <summary>
		/// Wraps a plain module name in a FileModuleReference and routes it through AddModule.
		/// </summary>
		public void AddModuleByName(string name, string alias, bool firstFlag, bool secondFlag)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			this.AddModule(new FileModuleReference(name), alias, firstFlag, secondFlag);
		}

		/// <summary>
		/// The alias, or else the reference's name, becomes the key, so "import os as o" would be
		/// stored under "o". The two flags are passed to the result unchanged.
		/// </summary>
		public void AddModule(IModuleReference moduleReference, string alias, bool firstFlag, bool secondFlag)
		{
			if (moduleReference == null)
			{
				throw new ArgumentNullException("moduleReference");
			}
			this.EnsureResults();
			string candidateName = alias;
			if (alias == null)
			{
				candidateName = moduleReference.Name;
			}
			string name = candidateName;
			if (name == null)
			{
				return;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (!frame.Results.ContainsKey(name))
				{
					frame.Results.Add(name, new ModuleResolverResult(moduleReference, alias, firstFlag, secondFlag));
					return;
				}
			}
			else if (!this.results.ContainsKey(name))
			{
				this.AddResult(name, new ModuleResolverResult(moduleReference, alias, firstFlag, secondFlag));
			}
		}

		/// <summary>
		/// Builds a PackageReference from the name, then keys the entry by the alias or, failing
		/// that, by the reference's name, as AddModule does.
		/// </summary>
		public void AddPackage(string packageName, string alias, bool firstFlag, bool secondFlag)
		{
			if (packageName == null)
			{
				throw new ArgumentNullException("packageName");
			}
			this.EnsureResults();
			PackageReference packageReference = new PackageReference(packageName);
			string candidateName = alias;
			if (alias == null)
			{
				candidateName = packageReference.Name;
			}
			string name = candidateName;
			if (name == null)
			{
				return;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (!frame.Results.ContainsKey(name))
				{
					frame.Results.Add(name, new PackageResolverResult(packageReference, alias, firstFlag, secondFlag));
					return;
				}
			}
			else if (!this.results.ContainsKey(name))
			{
				this.AddResult(name, new PackageResolverResult(packageReference, alias, firstFlag, secondFlag));
			}
		}

		/// <summary>
		/// The type is chosen in order: the explicit argument, then the parameter's declared type,
		/// then a typeResults entry under the parameter's name. For example, if no type is given
		/// and typeResults maps "self" to a class result, a parameter named "self" gets that class
		/// and its TypeIsInstance flag.
		/// </summary>
		public void AddParameter(IParameterDefinition parameter, string name, ITypeDefinition type, bool typeIsInstance)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}
			this.EnsureResults();
			string candidateName = name;
			if (name == null)
			{
				candidateName = parameter.Name;
			}
			string resultName = candidateName;
			if (type == null)
			{
				type = parameter.Type;
			}
			ITypeResolverResult typeResolverResult;
			if (type == null && this.typeResults != null && parameter.Name != null && this.typeResults.TryGetValue(parameter.Name, out typeResolverResult))
			{
				type = typeResolverResult.Type;
				typeIsInstance = typeResolverResult.TypeIsInstance;
			}
			// Checked only after the type lookup, which is skipped when the parameter's own name
			// is null.
			if (resultName == null)
			{
				return;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (!frame.Results.ContainsKey(resultName))
				{
					frame.Results.Add(resultName, new ParameterResolverResult(parameter, name, type, typeIsInstance));
					return;
				}
			}
			else if (!this.results.ContainsKey(resultName))
			{
				this.AddResult(resultName, new ParameterResolverResult(parameter, name, type, typeIsInstance));
			}
		}

		/// <summary>
		/// Keys the entry by the result's own Name; a null name is ignored. PopScope and
		/// TryEnterScope use this to move or replay entries into the current level.
		/// </summary>
		public void AddResultItem(IResolverResult resolverResult)
		{
			if (resolverResult == null)
			{
				throw new ArgumentNullException("resolverResult");
			}
			this.EnsureResults();
			string name = resolverResult.Name;
			if (name != null)
			{
				if (this.scopeStack.Count > 0)
				{
					ScopeFrame frame = this.scopeStack.Peek();
					if (!frame.Results.ContainsKey(name))
					{
						frame.Results.Add(name, resolverResult);
						return;
					}
				}
				else if (!this.results.ContainsKey(name))
				{
					this.AddResult(name, resolverResult);
				}
			}
		}

		/// <summary>
		/// A null name falls back to type.Name for the key, while the TypeResolverResult is built
		/// from the name argument as passed.
		/// </summary>
		public void AddType(ITypeDefinition type, string name, bool typeIsInstance)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			this.EnsureResults();
			string candidateName = name;
			if (name == null)
			{
				candidateName = type.Name;
			}
			string resultName = candidateName;
			if (resultName == null)
			{
				return;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (frame.Results.ContainsKey(resultName))
				{
					return;
				}
				frame.Results.Add(resultName, new TypeResolverResult(type, name, typeIsInstance));
				return;
			}
			else
			{
				if (this.results.ContainsKey(resultName))
				{
					return;
				}
				this.AddResult(resultName, new TypeResolverResult(type, name, typeIsInstance));
				return;
			}
		}

		/// <summary>
		/// The variable's own type is used when no type is given, and the result is always created
		/// with its instance flag set to true.
		/// </summary>
		public void AddVariable(IVariableDefinition variable, string name, ITypeDefinition type)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("function");
			}
			this.EnsureResults();
			string candidateName = name;
			if (name == null)
			{
				candidateName = variable.Name;
			}
			string resultName = candidateName;
			if (resultName == null)
			{
				return;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Peek();
				if (frame.Results.ContainsKey(resultName))
				{
					return;
				}
				ITypeDefinition variableType = type;
				if (type == null)
				{
					variableType = variable.Type;
				}
				frame.Results.Add(resultName, new VariableResolverResult(variable, name, variableType, true));
				return;
			}
			else
			{
				if (this.results.ContainsKey(resultName))
				{
					return;
				}
				ITypeDefinition variableType = type;
				if (type == null)
				{
					variableType = variable.Type;
				}
				this.AddResult(resultName, new VariableResolverResult(variable, name, variableType, true));
				return;
			}
		}

		/// <summary>
		/// Only stored and returned here; CreateChild copies it into child scopes.
		/// </summary>
		public bool IsEnabled()
		{
			return this.isEnabled;
		}

		public void SetIsEnabled(bool value)
		{
			this.isEnabled = value;
		}

		/// <summary>
		/// Creates the table on first call, and AddParameter can use it from then on; Reset
		/// discards it.
		/// </summary>
		public IDictionary<string, ITypeResolverResult> GetTypeResults()
		{
			if (this.typeResults == null)
			{
				this.typeResults = new Dictionary<string, ITypeResolverResult>();
			}
			return this.typeResults;
		}

		/// <summary>
		/// Clears only the per-resolution tables. Open frames, cached scope results, scope states
		/// and the shared caches survive.
		/// </summary>
		public void Reset()
		{
			this.typeResults = null;
			this.lastResult = null;
			this.results = null;
		}

		/// <summary>
		/// The child gets new result tables, a new scope stack, a new cache and new state maps. The
		/// directory, file, module, package and expression-type dictionaries are the same objects
		/// as the parent's, so entries added through either scope are visible to both.
		/// </summary>
		public ResolverScope CreateChild()
		{
			return new ResolverScope(this.request, this.host, this.module, this.sourcePath, this.depth + 1)
			{
				isEnabled = this.isEnabled,
				directories = this.directories,
				files = this.files,
				modules = this.modules,
				packages = this.packages,
				expressionTypes = this.expressionTypes
			};
		}

		/// <summary>
		/// Null values are skipped, and the dictionary's enumeration order decides the order of the
		/// results.
		/// </summary>
		public IResolverResultSet ToResultSet()
		{
			ResolverResultSet resolverResultSet = new ResolverResultSet();
			if (this.results != null)
			{
				foreach (IResolverResult resolverResult in this.results.Values)
				{
					if (resolverResult != null)
					{
						resolverResultSet.Results.Add(resolverResult);
					}
				}
			}
			return resolverResultSet;
		}

		public IDictionary<string, IDictionary<string, System.IO.DirectoryInfo>> Directories()
		{
			return this.directories;
		}

		public IDictionary<string, IDictionary<string, System.IO.FileInfo>> Files()
		{
			return this.files;
		}

		public IModuleDefinition Module()
		{
			return this.module;
		}

		public AstModuleBuilder Host()
		{
			return this.host;
		}

		public IDictionary<string, IModuleDefinition> Modules()
		{
			return this.modules;
		}

		public void SetModules(IDictionary<string, IModuleDefinition> value)
		{
			this.modules = value;
		}

		public IResolverRequest Request()
		{
			return this.request;
		}

		public IDictionary<string, IPackageDefinition> Packages()
		{
			return this.packages;
		}

		/// <summary>
		/// May derive the path from the request on first access; see EnsureSourcePath.
		/// </summary>
		public string SourcePath()
		{
			this.EnsureSourcePath();
			return this.sourcePath;
		}

		public void SetSourcePath(string value)
		{
			this.sourcePath = value;
		}

		public IResolverResult LastResult()
		{
			return this.lastResult;
		}

		/// <summary>
		/// Does nothing when no frame is open. Clearing the filter makes the next merge into this
		/// frame accept every name unchanged.
		/// </summary>
		public void ClearCurrentFilter()
		{
			if (this.scopeStack.Count > 0)
			{
				this.scopeStack.Peek().SetFilter(null);
			}
		}

		/// <summary>
		/// The state is recorded even when no frame is open. After the pop, the new top frame's
		/// filter, if any, decides what comes out: a key missing from the filter is dropped, and a
		/// non-empty alias renames the entry. For example, the filter {"path": "p"} turns entry
		/// "path" into a clone named "p" and drops "sys". The merged entries go to the new top
		/// frame, or to the top-level table when none remains.
		/// </summary>
		public void PopScope(bool cacheResults, string stateKey, bool stateValue)
		{
			IDictionary<string, string> dictionary = null;
			if (stateKey != null)
			{
				this.scopeStates[stateKey] = stateValue;
			}
			if (this.scopeStack.Count > 0)
			{
				ScopeFrame frame = this.scopeStack.Pop();
				if (this.scopeStack.Count > 0)
				{
					dictionary = this.scopeStack.Peek().GetFilter();
				}
				using (Dictionary<string, IResolverResult>.Enumerator enumerator = frame.Results.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, IResolverResult> kvp = enumerator.Current;
						string alias = null;
						if (dictionary != null && !dictionary.TryGetValue(kvp.Key, out alias))
						{
							continue;
						}
						if (!string.IsNullOrEmpty(alias))
						{
							if (kvp.Value.Name != alias)
							{
								AddResultItem(kvp.Value.Clone(alias));
								continue;
							}
						}
						AddResultItem(kvp.Value);
					}
				}
				// Caches the popped frame's full, unfiltered entries under its upper-cased name
				// for TryEnterScope to replay.
				if (cacheResults)
				{
					this.cachedScopeResults[frame.GetName()] = frame.Results;
				}
			}
		}

		/// <summary>
		/// Has no effect when no frame is open, so callers must enter a scope before setting a
		/// filter for it.
		/// </summary>
		public void SetCurrentFilter(IDictionary<string, string> filter)
		{
			if (this.scopeStack.Count > 0)
			{
				this.scopeStack.Peek().SetFilter(filter);
			}
		}

		/// <summary>
		/// The name must not be null, and matching ignores case because it is upper-cased. Returns
		/// true only when a new frame is pushed. It returns false, without pushing, when a frame
		/// with the same name is already open, when the state key is recorded as false, or when
		/// cached results exist. In the cached case, those results are first replayed into the
		/// current level through the current filter, following the same rules as PopScope.
		/// </summary>
		public bool TryEnterScope(string name, string stateKey)
		{
			string moduleName = name;
			moduleName = moduleName.ToUpperInvariant();
			if (scopeStack.Any(frame => frame.GetName() == moduleName))
			{
				return false;
			}
			bool val;
			if (stateKey != null && scopeStates.TryGetValue(stateKey, out val))
			{
				if (!val)
				{
					return false;
				}
			}
			Dictionary<string, IResolverResult> dictionary;
			if (!cachedScopeResults.TryGetValue(moduleName, out dictionary))
			{
				scopeStack.Push(new ScopeFrame(moduleName));
				return true;
			}
			IDictionary<string, string> dictionary2 = null;
			if (this.scopeStack.Count > 0)
			{
				dictionary2 = this.scopeStack.Peek().GetFilter();
			}
			using (Dictionary<string, IResolverResult>.Enumerator enumerator = dictionary.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, IResolverResult> kvp = enumerator.Current;
					string alias = null;
					if (dictionary2 != null && !dictionary2.TryGetValue(kvp.Key, out alias))
					{
						continue;
					}
					if (!string.IsNullOrEmpty(alias))
					{
						if (kvp.Value.Name != alias)
						{
							AddResultItem(kvp.Value.Clone(alias));
							continue;
						}
					}
					AddResultItem(kvp.Value);
				}
				return false;
			}
		}

		public IDictionary<Expression, ITypeDefinition> ExpressionTypes()
		{
			return this.expressionTypes;
		}

		/// <summary>
		/// One open scope: its name (already upper-cased), the entries added while it is on top,
		/// and the filter applied to frames merged into it.
		/// </summary>
		private class ScopeFrame
		{
			private Dictionary<string, IResolverResult> results;
			private IDictionary<string, string> filter;
			private string name;

			public ScopeFrame(string name)
			{
				this.results = new Dictionary<string, IResolverResult>();
				this.name = name;
			}

			public IDictionary<string, string> GetFilter()
			{
				return this.filter;
			}

			public void SetFilter(IDictionary<string, string> filter)
			{
				this.filter = filter;
			}

			public string GetName()
			{
				return this.name;
			}

			public Dictionary<string, IResolverResult> Results
			{
				get
				{
					return this.results;
				}
			}
		}
	}
}
