namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// Provides static utility routines for working with Python projects.
/// </summary>
internal abstract class ImportPathResolver {
	/// <summary>
	/// Appends the module and its child modules to a specified file list.
	/// </summary>
	/// <param name="module">The scope that should receive the modules.</param>
	/// <param name="path">The path to the module.</param>
	/// <param name="name">The name of the module, or <see langword="null"/> to include all valid modules.</param>
	/// <param name="containerName">
	/// The name of the containing module or <see langword="null"/> to ignore its containment.
	/// This is used for packages, for example, to ensure the package name is used (versus a path to a folder).
	/// </param>
	/// <param name="validNames">A list of valid names, or <see langword="null"/> to include all valid modules that are found.</param>
	/// <param name="exploreDirectories">Determines whether to recursively explore subdirectories.</param>
	/// <param name="breadthFirst">
	/// <see langword="true"/> to search for and add all modules at the current level before recursing; <see langword="false"/> to recurse immediately.
	/// </param>
	/// <param name="containerMustBeValid">
	/// <see langword="true"/> to also include package initialization files; otherwise, <see langword="false"/>.
	/// </param>
	/// <returns>
	/// <see langword="true"/> if modules were added to the file list; otherwise, <see langword="false"/>.
	/// </returns>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private static bool AppendModuleToFileList(ResolverScope module, string path, string? name, string? containerName, IEnumerable<string>? validNames, bool exploreDirectories, bool breadthFirst, bool containerMustBeValid = false) {
		// The scope holds the per-directory caches and the source path, so every later step
		// depends on it. A null here fails fast instead of surfacing as a null reference deep
		// inside the enumeration.
		if (module == null) {
			throw new ArgumentNullException(nameof(module));
		}

		// This stays false unless at least one package or module is handed to the scope. An empty,
		// missing or unreadable path therefore reports nothing added.
		var appended = false;
		if (!string.IsNullOrEmpty(path)) {
			try {
				// A file path or a missing folder simply yields no modules. This is the normal
				// case for stale search paths, not an error.
				if (Directory.Exists(path)) {
					var directoryInfo = new DirectoryInfo(path);
					if (directoryInfo != null) {
						// Subdirectories are listed fresh on each call, not through the scope's
						// directory cache. New folders are therefore seen here even after
						// GetDirectory has cached an older listing.
						IEnumerable<DirectoryInfo>? subdirectories = directoryInfo.EnumerateDirectories();
						if (subdirectories != null) {
							foreach (DirectoryInfo subdirectory in subdirectories) {
								// A null name accepts every subdirectory. Otherwise only an exact,
								// case-sensitive match on the folder name passes.
								if ((name == null) || (name == subdirectory.Name)) {
									// Only folders whose names are Python identifiers count.
									// Folders without an init file are still accepted, as plain
									// directories.
									if (IsValidContainer(subdirectory) != PackageKind.None) {
										// Only explore subdirectories if modules within are specified or directories weren't requested at all
										// Otherwise, we would incorrectly explore directories found within a package path (instead of only the modules within the package container)
										if ((validNames == null) || validNames.Contains(subdirectory.Name)) {
											// The container name, not the folder path, is passed
											// on. Nested packages are then named after their
											// package.
											module.AddPackage(subdirectory.FullName, containerName, exploreDirectories, breadthFirst);
											appended = true;
										}
									}
								}
							}
						}

						// Files come through the scope's cache, keyed by full directory path. A
						// file created after the first listing of this directory is not seen until
						// that cache entry is cleared.
						IEnumerable<FileInfo> files = GetFiles(module, directoryInfo, name);
						if (files != null) {
							foreach (FileInfo file in files) {
								// containerMustBeValid decides whether the package's own init file
								// is listed alongside its modules.
								if (IsValidModule(file, containerMustBeValid)) {
									// Make sure the file isn't assumed to be the main file in a package
									if (string.IsNullOrEmpty(module.SourcePath()) || (string.Compare(file.FullName, module.SourcePath(), StringComparison.OrdinalIgnoreCase) != 0)) {
										if (validNames != null) {
											// Strip the Python extension name for comparison
											string compareName = file.Name;
											// The name list holds bare module names, so the
											// extension is trimmed before the lookup. Names
											// without the extension are compared as they are.
											if (compareName.EndsWith(ApplicationConstants.PythonExtension, StringComparison.OrdinalIgnoreCase)) {
												compareName = compareName.Substring(0, compareName.Length - 3);
											}

											// Compare the module names directly, bypassing filename mappings
											if (!validNames.Contains(compareName)) {
												// A file whose name is not requested is skipped. The
												// loop goes on, because later files may still match.
												continue;
											}
										}

										// Add the module
										module.AddModuleByName(file.FullName, containerName, exploreDirectories, breadthFirst);
										appended = true;
									}
								}
							}
						}
					}
				}
			}
			catch (ArgumentException) {
				// Ignore the path or file name
			}
			catch (IOException) {
				// Ignore the file or directory
			}
			catch (System.Security.SecurityException) {
				// Ignore the file or directory
			}
			catch (UnauthorizedAccessException) {
				// Ignore the file or directory
			}
		}

		// Exceptions from the file system are swallowed above. A folder that vanishes or denies
		// access partway through keeps whatever was appended before the failure.
		return appended;
	}

	/// <summary>
	/// Returns the files within the specified directory.
	/// </summary>
	/// <param name="module">The scope that caches the directory contents.</param>
	/// <param name="directoryInfo">The directory to retrieve files from.</param>
	/// <param name="name">The name of the module, or <see langword="null"/> to return all files.</param>
	/// <returns>The files within the specified directory.</returns>
	private static IEnumerable<FileInfo> GetFiles(ResolverScope module, DirectoryInfo directoryInfo, string? name) {
		// The cache is filled once per directory for the life of the scope. Later calls for the
		// same folder never touch the disk.
		if (!module.Files().TryGetValue(directoryInfo.FullName, out IDictionary<string, FileInfo>? files)) {
			// ToDictionary throws on duplicate keys. File names within one folder are unique, so
			// the key here is the exact file name, extension included.
			files = directoryInfo.EnumerateFiles("*" + ApplicationConstants.PythonExtension).ToDictionary(file => file.Name);
			module.Files()[directoryInfo.FullName] = files;
		}

		// A null or empty name returns the whole listing instead of a single lookup.
		if (!string.IsNullOrEmpty(name)) {
			// The lookup is exact and case-sensitive on the name plus extension. For example, with
			// name "util", only "util" followed by the extension is found.
			if (files.TryGetValue(name + ApplicationConstants.PythonExtension, out FileInfo? fileInfo)) {
				return [fileInfo];
			}
			else {
				// A miss yields an empty sequence, never null, so callers may enumerate or call
				// FirstOrDefault directly.
				return Enumerable.Empty<FileInfo>();
			}
		}

		// These are the cached values themselves. Callers must not rely on any order.
		return files.Values;
	}

	/// <summary>
	/// Finds a module within the specified directory using the specified name tokens.
	/// </summary>
	/// <param name="module">The scope that should receive the modules.</param>
	/// <param name="nameTokens">A collection of name tokens that can be used to find the module.</param>
	/// <param name="tokenIndex">The index in the name tokens collection to evaluate.</param>
	/// <param name="path">The path of the module.</param>
	/// <param name="directory">The directory in which to look for modules using the specified name tokens.</param>
	/// <param name="explore">Determines whether to recursively explore subdirectories.</param>
	/// <param name="breadthFirst">
	/// <see langword="true"/> to search for and add all modules at the current level before recursing; <see langword="false"/> to recurse immediately.
	/// </param>
	/// <returns>
	/// <see langword="true"/> if a module was found; otherwise, <see langword="false"/>.
	/// </returns>
	private static bool DoAppendModuleToFileList(ResolverScope module, IList<string> nameTokens, int tokenIndex, string path, DirectoryInfo? directory, bool explore, bool breadthFirst) {
		// Running past the last token or reaching a null parent ends the walk with nothing added.
		if ((directory != null) && (tokenIndex < nameTokens.Count)) {
			// Empty tokens come from extra leading dots in a relative import, which ResolveImport
			// inserts as nulls, or from a trailing dot such as "pkg.".
			if (string.IsNullOrEmpty(nameTokens[tokenIndex])) {
				// An empty last token means the import names the current folder itself, so the
				// whole directory is added as a package.
				if (tokenIndex == nameTokens.Count - 1) {
					// A trailing empty token adds the entire directory
					module.AddPackage(directory.FullName, path, explore, breadthFirst);
					return true;
				}
				else {
					// An empty token moves up to the parent directory
					DirectoryInfo? parentDirectory = directory.Parent;
					// Moving up stops unless the parent is a folder with an identifier name. A
					// relative import cannot climb into an arbitrary folder such as a drive root.
					return (IsValidContainer(parentDirectory) != PackageKind.None) && DoAppendModuleToFileList(module, nameTokens, tokenIndex + 1, path, parentDirectory, explore, breadthFirst);
				}
			}

			// Folders are tried before files. If both a package folder "x" and a file "x.py"
			// exist, the folder wins.
			var nextDirectory = GetDirectory(module, directory, nameTokens[tokenIndex]);
			if (nextDirectory != null) {
				// The last token naming a folder resolves the import to that whole package.
				if (tokenIndex == nameTokens.Count - 1) {
					// The module is a folder / package
					module.AddPackage(nextDirectory.FullName, path, explore, breadthFirst);
					return true;
				}
				else {
					// Recurse deeper
					return DoAppendModuleToFileList(module, nameTokens, tokenIndex + 1, path, nextDirectory, explore, breadthFirst);
				}
			}
			else {
				// A file can only end the chain. A file found for a middle token is ignored,
				// because modules cannot contain further modules on disk.
				var nextFile = GetFiles(module, directory, nameTokens[tokenIndex]).FirstOrDefault();
				// false here rejects an init file named directly, so "__init__" never resolves as
				// a module by itself.
				if (IsValidModule(nextFile, false) && (tokenIndex == nameTokens.Count - 1)) {
					// Make sure the file isn't assumed to be the main file in a package
					if (string.IsNullOrEmpty(module.SourcePath()) || (string.Compare(nextFile!.FullName, module.SourcePath(), StringComparison.OrdinalIgnoreCase) != 0)) {
						// The module is a file
						module.AddModuleByName(nextFile!.FullName, path, explore, breadthFirst);
						return true;
					}
				}
			}
		}

		// Reached on any dead end, so the caller can move on to the next search location.
		return false;
	}

	/// <summary>
	/// Returns a valid container subdirectory of the specified directory by name.
	/// </summary>
	/// <param name="module">The scope that caches the directory contents.</param>
	/// <param name="directory">The directory in which to retrieve by name.</param>
	/// <param name="name">The name of the directory for which to search.</param>
	/// <returns>The <see cref="DirectoryInfo"/> object if found; otherwise, <see langword="null"/>.</returns>
	private static DirectoryInfo? GetDirectory(ResolverScope module, DirectoryInfo directory, string? name) {
		// The cache keeps only valid containers, so the filter in the query runs once per
		// directory per scope.
		if (!module.Directories().TryGetValue(directory.FullName, out IDictionary<string, DirectoryInfo>? directories)) {
			// Names of valid containers are identifiers, which the file system keeps unique within
			// one folder. This prevents duplicate keys in ToDictionary.
			directories = directory.EnumerateDirectories().Where(d => IsValidContainer(d) != PackageKind.None).ToDictionary(d => d.Name);
			module.Directories()[directory.FullName] = directories;
		}

		// Callers pass non-null names here. A null key would make TryGetValue throw
		// ArgumentNullException, which the callers' catch blocks would absorb as a failed lookup.
		if (directories.TryGetValue(name!, out DirectoryInfo? foundDirectory)) {
			return foundDirectory;
		}

		return null;
	}

	/// <summary>
	/// Determines whether a directory is a valid container for a module or package.
	/// </summary>
	/// <param name="directory">The <see cref="DirectoryInfo"/> to test.</param>
	/// <returns>One of the <see cref="PackageKind"/> values indicating the type of container the specified directory represents.</returns>
	private static PackageKind IsValidContainer(DirectoryInfo? directory) {
		// Identifier validity is checked first. This skips the file probe for folders such as
		// ".git" or "my-folder", which can never be imported.
		if ((directory != null) && PythonLexer.IsValidIdentifier(directory.Name)) {
			// The init file decides between a regular package and a plain directory. Both count as
			// containers.
			if (directory.EnumerateFiles("__init__.py").Any()) {
				return PackageKind.Package;
			}
			else {
				return PackageKind.Directory;
			}
		}

		return PackageKind.None;
	}

	/// <summary>
	/// Determines whether a file is a valid Python module.
	/// </summary>
	/// <param name="file">The file to test.</param>
	/// <param name="nameMustBeValid">
	/// <see langword="true"/> to also accept a package initialization file; otherwise, <see langword="false"/>.
	/// </param>
	/// <returns><see langword="true"/> if the file is a valid module; otherwise, <see langword="false"/>.</returns>
	private static bool IsValidModule(FileInfo? file, bool nameMustBeValid) {
		if (file != null) {
			// The name without its extension must be an identifier, so "my-mod.py" is rejected.
			// The init file passes only when nameMustBeValid is true.
			return PythonLexer.IsValidIdentifier(Path.GetFileNameWithoutExtension(file.Name)) && (nameMustBeValid || (file.Name != "__init__.py"));
		}

		return false;
	}

	/// <summary>
	/// Appends information about the modules and packages within a package reference to the scope.
	/// </summary>
	/// <param name="module">The scope that information will be appended to.</param>
	/// <param name="package">The <see cref="IPackageReference"/> to append information for.</param>
	/// <param name="name">The name of the module or <see langword="null"/> to return all valid modules.</param>
	/// <param name="path">The path that is being searched.</param>
	/// <param name="validNames">A list of valid names, or <see langword="null"/> to include all valid modules that are found.</param>
	/// <param name="exploreDirectories">Determines whether to recursively explore subdirectories.</param>
	/// <param name="breadthFirst">
	/// <see langword="true"/> to search for and add all modules at the current level before recursing; <see langword="false"/> to recurse immediately.
	/// </param>
	/// <returns><see langword="true"/> if file mappings were added; otherwise, <see langword="false"/>.</returns>
	public static bool AddFromPackage(ResolverScope module, IPackageReference package, string? name, string path, IEnumerable<string>? validNames, bool exploreDirectories, bool breadthFirst) {
		if (module == null) {
			throw new ArgumentNullException(nameof(module));
		}

		if (package == null) {
			throw new ArgumentNullException(nameof(package));
		}
		// package is already known to be non-null. A package with an empty path contributes
		// nothing and reports false.
		if ((package != null) && !string.IsNullOrEmpty(package.Path)) {
			try {
				// The path argument becomes the container name, so modules found are named under
				// the package instead of its folder.
				return AppendModuleToFileList(module, package.Path, name, path, validNames, exploreDirectories, breadthFirst);
			}
			catch (ArgumentException) {
			}
		}

		return false;
	}

	/// <summary>
	/// Appends the built-in modules and the modules and packages within a project's search paths to the scope.
	/// </summary>
	/// <param name="module">The scope that information will be appended to.</param>
	/// <param name="project">The <see cref="IProject"/> to append file mappings for.</param>
	/// <returns><see langword="true"/> if file mappings were added; otherwise, <see langword="false"/>.</returns>
	public static bool AddFromSearchPaths(ResolverScope module, IProject project) {
		if (module == null) {
			throw new ArgumentNullException(nameof(module));
		}

		if (project == null) {
			throw new ArgumentNullException(nameof(project));
		}
		bool appended = false;

		// Include the built-in modules
		IList<string>? builtinNames = PythonBuiltins.GetSpecialNames();
		if (builtinNames != null) {
			foreach (string builtinName in builtinNames) {
				// A null container name means each built-in is added at top level under its own
				// name.
				module.AddModule(new BuiltinModuleReference(builtinName), null, true, false);
				appended = true;
			}
		}

		// Include all files within the search paths (recursively)
		foreach (string searchPath in project.SearchPaths.ToArray()) {
			// Each search path is listed in full and recursively. A failing path adds nothing but
			// does not stop the others.
			appended |= AppendModuleToFileList(module, searchPath, null, null, null, true, false);
		}

		return appended;
	}

	/// <summary>
	/// Appends information about the modules and packages that satisfy an import statement to the scope.
	/// </summary>
	/// <param name="module">The scope to append modules to.</param>
	/// <param name="project">The <see cref="IProject"/> whose search paths are used when a module is not found beside the source file.</param>
	/// <param name="targetModuleName">The name of the module being imported, which may start with dots for a relative import.</param>
	/// <param name="path">The path of the module requesting the import.</param>
	/// <param name="includePublicNames">The first option passed on to each added module.</param>
	/// <param name="includePrivateNames">The second option passed on to each added module.</param>
	/// <returns><see langword="true"/> if file mappings were added; otherwise, <see langword="false"/>.</returns>
	/// <remarks>
	/// A relative import is resolved against the directory of the source file only.
	/// Otherwise, a single name that matches a built-in module adds that module.
	/// Otherwise, the directory of the source file is searched, followed by each of the project's search paths.
	/// </remarks>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public static bool ResolveImport(
		ResolverScope module,
		IProject project,
		string targetModuleName,
		string path,
		bool includePublicNames,
		bool includePrivateNames
	) {
		if (module == null) {
			throw new ArgumentNullException(nameof(module));
		}

		if (project == null) {
			throw new ArgumentNullException(nameof(project));
		}

		// An empty import name resolves to nothing instead of listing a whole folder.
		if (string.IsNullOrEmpty(targetModuleName)) {
			return false;
		}

		// Count the leading dots of a relative import
		int dotsCount = 0;
		// The leading dots mark a relative import. For example, "..a.b" gives 2 dots and the
		// tokens ["a", "b"].
		while ((dotsCount < targetModuleName.Length) && (targetModuleName[dotsCount] == '.')) {
			dotsCount++;
		}

		// A name made only of dots, such as "..", leaves a single empty token, which later means
		// "this folder".
		var moduleNameList = targetModuleName.Substring(dotsCount).Split(['.']).ToList();

		if (dotsCount > 0) {
			// Import the target relative to the directory of the source file
			if (string.IsNullOrEmpty(module.SourcePath())) {
				return false;
			}

			try {
				string? currentDirectory = Path.GetDirectoryName(module.SourcePath());
				if (!string.IsNullOrEmpty(currentDirectory) && Directory.Exists(currentDirectory)) {
					// Each dot after the first moves up one directory
					while (--dotsCount > 0) {
						moduleNameList.Insert(0, null!);
					}

					var currentDirectoryInfo = new DirectoryInfo(currentDirectory);
					// A relative import never falls back to built-ins or search paths. It resolves
					// beside the source file or fails.
					return DoAppendModuleToFileList(module, moduleNameList, 0, path, currentDirectoryInfo, includePublicNames, includePrivateNames);
				}
			}
			catch (ArgumentException) {
				// Ignore the source path
			}
			catch (IOException) {
				// Ignore the directory or path
			}
			catch (System.Security.SecurityException) {
				// Ignore the directory or path
			}
			catch (UnauthorizedAccessException) {
				// Ignore the directory or path
			}

			return false;
		}

		// Step 1. A single name may be a built-in module
		if (moduleNameList.Count == 1) {
			IList<string>? builtinNames = PythonBuiltins.GetSpecialNames();
			if (builtinNames != null) {
				int builtinIndex = builtinNames.IndexOf(moduleNameList[0]);
				if (builtinIndex != -1) {
					// Returns at once, so a built-in name hides any local file with the same name.
					module.AddModule(new BuiltinModuleReference(builtinNames[builtinIndex]), path, includePublicNames, includePrivateNames);
					return true;
				}
			}
		}

		// Step 2. Look within the directory of the source file
		if (!string.IsNullOrEmpty(module.SourcePath())) {
			try {
				string? currentDirectory = Path.GetDirectoryName(module.SourcePath());
				if (!string.IsNullOrEmpty(currentDirectory) && Directory.Exists(currentDirectory)) {
					var currentDirectoryInfo = new DirectoryInfo(currentDirectory);
					if (DoAppendModuleToFileList(module, moduleNameList, 0, path, currentDirectoryInfo, includePublicNames, includePrivateNames)) {
						return true;
					}
				}
			}
			catch (ArgumentException) {
				// Ignore the source path
			}
			catch (IOException) {
				// Ignore the directory or path
			}
			catch (System.Security.SecurityException) {
				// Ignore the directory or path
			}
			catch (UnauthorizedAccessException) {
				// Ignore the directory or path
			}
		}

		// Step 3. Look within the project's search paths
		string[] searchPaths = project.SearchPaths.ToArray();
		foreach (string searchPath in searchPaths) {
			if (!string.IsNullOrEmpty(searchPath)) {
				try {
					if (Directory.Exists(searchPath)) {
						if (DoAppendModuleToFileList(module, moduleNameList, 0, path, new DirectoryInfo(searchPath), includePublicNames, includePrivateNames)) {
							return true;
						}
					}
				}
				catch (ArgumentException) {
					// Ignore the directory or path
				}
				catch (IOException) {
					// Ignore the directory or path
				}
				catch (System.Security.SecurityException) {
					// Ignore the directory or path
				}
				catch (UnauthorizedAccessException) {
					// Ignore the directory or path
				}
			}
		}

		// Nothing matched in any location. The scope is left as it was by the failed attempts.
		return false;
	}


	/// <summary>
	/// Retrieves the essential information about files and directories that indicate whether the directory has been changed.
	/// </summary>
	/// <param name="path">The path.</param>
	/// <param name="includeDirectories">A value determining whether to include directories in the information.</param>
	/// <param name="includeFiles">A value determining whether to include files in the information.</param>
	/// <returns>The <see cref="FileSystemInfo"/> objects for the specified path.</returns>
	 public static IList<FileSystemInfo> ListEntries(string path, bool includeDirectories, bool includeFiles) {
		// Always returns a list, empty on a bad path, so callers can hash the result without null
		// checks.
		var fileList = new List<FileSystemInfo>();
		if (!string.IsNullOrEmpty(path)) {
			try {
				if (Directory.Exists(path)) {
					var directoryInfo = new DirectoryInfo(path);
					if (directoryInfo != null) {
						if (includeDirectories) {
							IEnumerable<DirectoryInfo>? subdirectories = directoryInfo.EnumerateDirectories();
							if (subdirectories != null) {
								foreach (DirectoryInfo subdirectory in subdirectories) {
									// Only importable folders are listed, so renaming other
									// folders does not change the listing.
									if (IsValidContainer(subdirectory) != PackageKind.None) {
										fileList.Add(subdirectory);
									}
								}
							}
						}

						if (includeFiles) {
							IEnumerable<FileInfo>? files = directoryInfo.EnumerateFiles("*" + ApplicationConstants.PythonExtension);
							if (files != null) {
								foreach (FileInfo file in files) {
									// true keeps init files in the listing, so adding or removing
									// one counts as a change.
									if (IsValidModule(file, true)) {
										fileList.Add(file);
									}
								}
							}
						}
					}
				}
			}
			catch (ArgumentException) {
				// Ignore the path
			}
			catch (IOException) {
				// Ignore the directory
			}
			catch (System.Security.SecurityException) {
				// Ignore the directory
			}
			catch (UnauthorizedAccessException) {
				// Ignore the directory
			}
		}

		return fileList;
	}

	/// <summary>
	/// Reads the text content from a file.
	/// </summary>
	/// <param name="fileName">The name of the file to read.</param>
	/// <returns>The content of the file, specified as a string.</returns>
	public static string? ReadFileText(string? fileName) {
		// The file is read as one string. Any failure, or a missing file, gives null rather than
		// an exception.
		try {
			if (!string.IsNullOrEmpty(fileName)) {
				if (File.Exists(fileName)) {
					return File.ReadAllText(fileName);
				}
			}
		}
		catch (ArgumentException) {
			// Ignore the file name
		}
		catch (IOException) {
			// Ignore the file
		}
		catch (System.Security.SecurityException) {
			// Ignore the file
		}
		catch (UnauthorizedAccessException) {
			// Ignore the file
		}

		return null;
	}

	/// <summary>
	/// Gets a hash code for the specified list of <see cref="FileSystemInfo"/> values.
	/// </summary>
	/// <param name="info">The <see cref="FileSystemInfo"/> list to return the hash code for.</param>
	/// <returns>A hash code for the specified value.</returns>
	public static int ComputeListingHash(IList<FileSystemInfo> info) {
		var builder = new System.Text.StringBuilder();
		if (info != null) {
			// Entries are sorted by name so that the hash does not depend on enumeration order.
			foreach (FileSystemInfo item in info.OrderBy(pc => pc.Name)) {
				if (item != null) {
					if (item is FileInfo file) {
						// File
						builder.Append(file.Name);
						// For files, the write time in UTC ticks and the length are included, so
						// an edit or a resize changes the hash.
						builder.Append(file.LastWriteTime.ToUniversalTime().Ticks);
						builder.Append(file.Length);
					}
					else if (item is DirectoryInfo directory) {
						// Directory
						builder.Append(directory.Name);
					}
				}
			}
			// The marker makes a non-null empty list hash differently from a null list, which
			// hashes the empty string.
			builder.Append("#LIST#");
		}

		// String hash codes are randomized per process in .NET. These values are comparable only
		// within one run and must not be persisted.
		return builder.ToString().GetHashCode();
	}

	/// <summary>
	/// Determines whether a directory is a valid container for a module or package.
	/// </summary>
	/// <param name="path">The path to test.</param>
	/// <returns>One of the <see cref="PackageKind"/> values indicating the type of container the specified directory represents.</returns>
	public static PackageKind GetPackageKindForPath(string? path) {
		if (!string.IsNullOrEmpty(path)) {
			try {
				if (Directory.Exists(path)) {
					// The checks are the same as for an import container, so this can report
					// Package, Directory or None.
					return IsValidContainer(new DirectoryInfo(path));
				}
			}
			catch (ArgumentException) {
				// Ignore the source path
			}
			catch (IOException) {
				// Ignore the directory
			}
			catch (System.Security.SecurityException) {
				// Ignore the directory
			}
			catch (UnauthorizedAccessException) {
				// Ignore the directory
			}
		}

		// A missing, empty or unreadable path is reported as not a container instead of throwing.
		return PackageKind.None;
	}
}
