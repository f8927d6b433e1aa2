#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Utility;
using System.Linq;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation {
	/// <summary>
	/// Represents a package repository that loads and saves package data from/to files.
	/// </summary>
	public class FileBasedPackageRepository : IPackageRepository {

		private object myLock = new object();
		private CacheUpdateParser parser;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileBasedPackageRepository"/> class.
		/// </summary>
		/// <param name="cachePath">The path to the cached package data files.</param>
		public FileBasedPackageRepository(string cachePath) {
			this.CachePath = cachePath;
			parser = new CacheUpdateParser(this);
		}

		/// <summary>
		/// Builds a package definition by parsing every file in the listing and recording every
		/// subdirectory as a child package reference. A null or empty listing yields an empty
		/// definition for the path rather than null.
		/// </summary>
		private static IPackageDefinition CreatePackageDefinitionFromPath(string path, IEnumerable<FileSystemInfo> items) {
			Dictionary<string, IModuleDefinition> moduleDefinitions = new Dictionary<string, IModuleDefinition>();

			PythonParser pythonParser = null;
			List<IPackageReference> rootPackages = new List<IPackageReference>();

			// Fill items
			if (items != null) {
				Project project = null;
				PythonResolver reflectionResolver = null;
				// Inferred types are applied only after the whole listing is parsed, so that every
				// module can see the definitions of its siblings in the dictionary.
				List<Action> updateModuleActions = new List<Action>();
				foreach (FileSystemInfo item in items) {
					if (item != null) {
						FileInfo fileInfo = item as FileInfo;
						if (fileInfo != null) {
							string source = ImportPathResolver.ReadFileText(fileInfo.FullName) ?? String.Empty;
							if (pythonParser == null) pythonParser = new PythonParser();

							// Parse primary list of items
							IPythonParseData parseData = CreatePythonParseData(pythonParser, source) as IPythonParseData;
							if (parseData != null) {
								CompilationUnit compilationUnit = parseData.Ast as CompilationUnit;
								if (compilationUnit != null) {
									AstModuleBuilder moduleBuilder = new AstModuleBuilder();
									Tuple<IModuleDefinition, IDictionary<TypeDefinition, IList<Expression>>, IDictionary<IReflectionDefinition, Expression>> extractResult = moduleBuilder.BuildModule(fileInfo.FullName, compilationUnit);
									if (extractResult != null) {
										var tempModule = extractResult.Item1;
										if (tempModule != null) {
											// The write time is stored in UTC and the size is
											// stored too, so a later comparison does not depend on
											// the local time zone.
											tempModule.FileLastModifiedDateTime = fileInfo.LastWriteTime.ToUniversalTime();
											tempModule.FileSize = fileInfo.Length;

											// Add the extracted module to the definitions
											moduleDefinitions[tempModule.Path] = tempModule;

											// One project and resolver are shared by all files of
											// the listing and are created only when at least one
											// module is built.
											if (project == null) project = new Project();
											if (reflectionResolver == null) {
												reflectionResolver = (PythonResolver)project.Resolver;
												// Import recursion is held to one level, so that
												// resolving one package does not pull in the
												// analysis of the whole import graph.
												reflectionResolver.MaximumImportRecursionLevel = 1;
											}

											// Apply inferred types once all modules are known
											updateModuleActions.Add(() => {
												reflectionResolver.ApplyInferredTypes(moduleBuilder, moduleDefinitions, tempModule.Path, tempModule, extractResult.Item2, extractResult.Item3, false);
											});
										}
									}
								}
							}
						}
						else {
							DirectoryInfo directoryInfo = item as DirectoryInfo;
							if (directoryInfo != null)
								rootPackages.Add(new PackageReference(directoryInfo.FullName));
						}
					}
				}

				// Perform reflection update
				foreach (Action action in updateModuleActions)
					action.Invoke();
			}

			PackageDefinition result = new PackageDefinition(path);

			if (rootPackages.Count > 0) result.childPackages = PackageReferenceCollection.Create(rootPackages);
			if (moduleDefinitions.Count > 0) result.modules = ModuleCollection.FromItems(moduleDefinitions.Values);

			return result;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		private static string CreateCachedFilePath(string path) {
			// The path is lowercased first, so paths that differ only in case map to the same
			// cache file.
			path = path?.ToLowerInvariant();

			// Returns a file name made of the last path segment, the literal 3, the hash in hex
			// and the ".quanenia" extension. For example, a hash of 255 on "site-packages" gives
			// "site-packages3FF.quanenia".
			int hash = path != null ? GetStringHashCode(path) : 0;
			string fileName = path != null ? System.IO.Path.GetFileName(path) : null;

			return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", fileName, 3, hash.ToString("X", CultureInfo.InvariantCulture), ".quanenia");
		}

		/// <summary>
		/// A fixed string hash is used because the file name has to stay the same across process
		/// runs. Characters at even indexes feed hash1 and characters at odd indexes feed hash2.
		/// </summary>
		private static int GetStringHashCode(string str) {
			unchecked {
				int hash1 = (5381 << 16) + 5381;
				int hash2 = hash1;

				for (int i = 0; i < str.Length; i += 2) {
					hash1 = ((hash1 << 5) + hash1) ^ str[i];
					// For a string of odd length the last character has no partner, so the loop
					// stops before reading past the end.
					if (i == str.Length - 1)
						break;
					hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
				}

				// The unchecked block lets overflow wrap around instead of throwing.
				return hash1 + (hash2 * 1566083941);
			}
		}

		/// <summary>
		/// Returns null for an empty path, for unreadable or empty source, and for a parse that
		/// yields no compilation unit.
		/// </summary>
		internal static CompilationUnit ParseCompilationUnit(IProject project, string path) {
			if (project == null) throw new ArgumentNullException(nameof(project));
			if (!string.IsNullOrEmpty(path)) {
				string source = ImportPathResolver.ReadFileText(path) ?? String.Empty;
				if (!string.IsNullOrEmpty(source)) {
					IPythonParseData parseData = CreatePythonParseData(new PythonParser(), source) as IPythonParseData;
					if (parseData != null) return parseData.Ast as CompilationUnit;
				}
			}

			return null;
		}

		private static IParseData CreatePythonParseData(PythonParser parser, string source) {
			if (parser == null) throw new ArgumentNullException(nameof(parser));

			CodeDocument document = new CodeDocument();
			document.SetText(source);

			// The text is parsed synchronously on the calling thread through a request with a
			// unique key, not through a dispatcher.
			var textReader = document.CurrentSnapshot.GetReader(0).BufferReader;

			ParseRequest parseRequest = new ParseRequest(Guid.NewGuid().ToString(), textReader, parser, document);
			parseRequest.Snapshot = document.CurrentSnapshot;

			return parser.Parse(parseRequest);
		}

		/// <summary>
		/// Gets or sets the path to the cached package data files.
		/// </summary>
		/// <value>The path to the cached package data files.</value>
		public string CachePath { get; set; }

		/// <summary>
		/// Creates a <see cref="IPackageDefinition"/> for the specified path.
		/// </summary>
		/// <param name="path">The path to the source code to analyze.</param>
		/// <returns>A <see cref="IPackageDefinition"/> that represents the path; or <see langword="null"/> if a definition cannot be created.</returns>
		public IPackageDefinition GetPackageDefinition(string path) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
			// With no cache path set, caching is turned off and callers get null.
			if (string.IsNullOrEmpty(CachePath)) return null;

			string cachedPath = CreateCachedFilePath(path);
			PackageSerializer serializer = new PackageSerializer();
			cachedPath = System.IO.Path.Combine(CachePath, cachedPath);

			IPackageDefinition result = null;
			try {
				// The lock makes reads wait until a write by the background update has finished,
				// so a file is not read half-written.
				lock (myLock) {
					if (File.Exists(cachedPath)) {
						using (FileStream stream = new FileStream(cachedPath, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							result = serializer.ReadPackage(stream);
						}
					}
				}
			}
			catch (ArgumentException) { }
			catch (FileNotFoundException) { }
			catch (IOException) { }
			catch (NotSupportedException) { }
			catch (SecurityException) { }
			catch (UnauthorizedAccessException) { }

			// Two paths can share a cache file name when their hashes collide. A package whose
			// stored path differs is therefore treated as a miss.
			if (result == null || string.Compare(result.Path, path, StringComparison.OrdinalIgnoreCase) != 0)
				return null;

			return result;
		}

		/// <summary>
		/// Adds the path to the update queue that is active until the repository is released.
		/// </summary>
		/// <param name="path">The path to queue the update for.</param>
		/// <param name="isRootPath">Whether the indicated path is a root path.</param>
		/// <param name="recurse">Whether to queue paths recursively.</param>
		public void QueuePackageCacheUpdate(string path, bool isRootPath, bool recurse) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
			if (string.IsNullOrEmpty(CachePath)) return;

			// A non-root path is queued only when it is recognised as some kind of package; root
			// paths are always queued.
			if (!isRootPath && ImportPathResolver.GetPackageKindForPath(path) == default) return;

			parser.QueueParse(path);

			if (recurse) {
				IList<FileSystemInfo> items = ImportPathResolver.ListEntries(path, true, false);
				if (items != null) {
					foreach (FileSystemInfo item in items) {
						DirectoryInfo directory = item as DirectoryInfo;
						// Subdirectories are queued as non-root paths, so the recursion prunes
						// folders that are not packages.
						if (directory != null) QueuePackageCacheUpdate(directory.FullName, false, recurse);
					}
				}
			}
		}

		/// <summary>
		/// An IParser that lets the parse dispatcher run cache updates in the background. The text
		/// of the request is the directory path, not source code.
		/// </summary>
		private class CacheUpdateParser : IParser {

			private FileBasedPackageRepository parent;

			/// <summary>
			/// Initializes a new instance of the <see cref="CacheUpdateParser"/> class.
			/// </summary>
			/// <param name="parent">The parent <see cref="FileBasedPackageRepository"/>.</param>
			public CacheUpdateParser(FileBasedPackageRepository parent) {
				this.parent = parent;
			}

			/// <summary>
			/// Gets the key for the <see cref="IKeyedObject"/>.
			/// </summary>
			/// <value>A string that is the key for the object.</value>
			public string Key {
				// This key is a fixed wildcard, not tied to any one language.
				get { return @"*"; }
			}

			/// <summary>
			/// Parses source code associated with a given parse request.
			/// </summary>
			/// <param name="request">The <see cref="IParseRequest"/> that is parsed.</param>
			/// <returns>The actual <see cref="IParseData"/> that was created by the parse operation.</returns>
			public IParseData Parse(IParseRequest request) {
				if (request == null) throw new ArgumentNullException(nameof(request));

				// The whole buffer is the path that QueueParse put into it.
				string path = request.TextBufferReader.GetSubstring(0, request.TextBufferReader.Length);
				parent.BackgroundParseFileIfNecessary(path);

				// Null is returned because the result of the work is the cache file, not parse
				// data.
				return null;
			}

			public void QueueParse(string path) {
				// The request key includes the path, so queuing the same path again targets the
				// same request instead of adding another.
				ParseRequest request = new ParseRequest("PackageCache;" + path, new StringTextBufferReader(path), this, null) {
					Priority = 100,
					RepeatedRequestPause = 0
				};

				IParseRequestDispatcher dispatcher = AmbientParseRequestDispatcherProvider.Dispatcher;
				// With no ambient dispatcher, the update runs synchronously on the calling thread.
				if (dispatcher != null) dispatcher.QueueRequest(request);
				else request.Parser.Parse(request);
			}

		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void BackgroundParseFileIfNecessary(string path) {
			if (string.IsNullOrEmpty(CachePath)) return;

			IList<FileSystemInfo> items = ImportPathResolver.ListEntries(path, true, true);
			if (items != null) {
				int listingHash = ImportPathResolver.ComputeListingHash(items);
				string cachedPath = CreateCachedFilePath(path);
				PackageSerializer serializer = new PackageSerializer();
				cachedPath = System.IO.Path.Combine(CachePath, cachedPath);

				CachedPackage cachedPackage = null;
				try {
					lock (myLock) {
						if (File.Exists(cachedPath)) {
							using (FileStream stream = new FileStream(cachedPath, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
								// Only the header is read, which is enough for the staleness check
								// without loading the full package.
								cachedPackage = serializer.ReadPackageHeader(stream);
							}
						}

						// Discard cached data that doesn't match the current path and listing
						if (cachedPackage != null && (cachedPackage.Path != path || cachedPackage.GetListingHash() != listingHash))
							cachedPackage = null;
					}
				}
				catch (ArgumentException) { }
				catch (FileNotFoundException) { }
				catch (IOException) { }
				catch (NotSupportedException) { }
				catch (SecurityException) { }
				catch (UnauthorizedAccessException) { }

				bool parse = cachedPackage == null;
				if (parse) {
					IPackageDefinition newPackageDefinition = CreatePackageDefinitionFromPath(path, items);

					if (newPackageDefinition != null && !string.IsNullOrEmpty(newPackageDefinition.Path)) {
						// Persist to file
						lock (myLock) {

							bool directoryExists = Directory.Exists(CachePath);
							// The loop runs at most once: success continues into a now-false test,
							// and any caught failure breaks out, so creation is tried a single
							// time.
							while (!directoryExists) {
								try {
									directoryExists = Directory.CreateDirectory(CachePath) != null;
									continue;
								}
								catch (ArgumentException) { }
								catch (IOException) { }
								catch (NotSupportedException) { }
								catch (SecurityException) { }
								catch (UnauthorizedAccessException) { }

								// No need to re-attempt if we get here
								break;
							}

							if (directoryExists) {
								try {
									// FileMode.Create truncates any stale file, and FileShare.None
									// keeps readers out while the package is written.
									using (FileStream stream = new FileStream(cachedPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
										// The listing hash is stored with the package, so the next
										// check can detect added or removed entries.
										serializer.WritePackage(newPackageDefinition, stream, listingHash);
									}
								}
								catch (ArgumentException) { }
								catch (FileNotFoundException) { }
								catch (IOException) { }
								catch (NotSupportedException) { }
								catch (SecurityException) { }
								catch (UnauthorizedAccessException) { }
							}
						}
					}
				}
			}
		}

	}
}
