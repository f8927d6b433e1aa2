/*
 * Holds the fragment dictionary and the unit library, filled from embedded assembly resources, a
 * directory, or a storage. Each source is reduced to a list of slash-style paths plus a function
 * that opens a path. LoadFiles first parses fragments from the recognised source files and
 * resolves references across everything loaded so far. It then parses each ".imunit" file into
 * library units, giving the parser a way to read other files' bytes by path. Reset clears both
 * stores and reloads this assembly's own resources with unit replacement disallowed.
 */
using Brirotra.Io;
using Brirotra.Natrix.Storage;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.ResourceManager.CodeResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Drarelix.Natrix.ResourceManager
{
    public class CodeResourceManager : ICodeResourceManager
    {
        private readonly CodeFragmentDictionary _fragments;

        private readonly UnitLibrary _units;

        public IUnitLibrary UnitLibrary => _units;

        public ICodeFragmentDictionary Fragments => _fragments;

        protected CodeResourceManager()
        {
            _fragments = new CodeFragmentDictionary();
            _units = new UnitLibrary();
            // The constructor calls Reset, so every instance starts out holding the built-in
            // resources.
            Reset();
        }

        public void Reset()
        {
            _fragments.Clear();
            _units.Clear();
            LoadAssembly(Assembly.GetExecutingAssembly(), false);
        }

        public LibraryUnit[] LoadAssembly(Assembly assembly, bool allowUnitReplace = true)
        {
            var assemblyName = assembly.GetName().Name;
            // Each manifest name is keyed by its converted file path so that LoadFiles can work
            // with paths while the opener maps them back to resource names.
            var assemblyResources = assembly.GetManifestResourceNames().ToDictionary(
                key => AssemblyResourceReader.ConvertResourcePathToFilePath(assemblyName, key),
                x => x);
            var files = assemblyResources.Keys.ToArray();
            return LoadFiles(path => assembly.GetManifestResourceStream(assemblyResources[path]), allowUnitReplace, files);
        }

        public LibraryUnit[] LoadDirectory(string directory, bool allowUnitReplace = true)
        {
            // The base is the parent of the given directory, so keys keep that directory's own
            // name. For example, directory "C:/lib/kernels" with file "C:/lib/kernels/a/x.c" gives
            // the key "/kernels/a/x.c".
            var basePath = Path.GetDirectoryName(Path.GetFullPath(directory));
            var fileResources = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).Select(Path.GetFullPath).ToDictionary(
                key => key.Substring(basePath.Length).Replace('\\', '/'),
                x => x);
            var files = fileResources.Keys.ToArray();
            return LoadFiles(path => File.OpenRead(fileResources[path]), allowUnitReplace, files);
        }

        public LibraryUnit[] LoadDirectory(IStorage storage, string directory, bool allowUnitReplace = true)
        {
            // The storage listing is recursive, and its paths are used as keys exactly as
            // returned.
            var items = storage.List(directory, true, "*");
            return LoadFiles(path => storage.OpenRead(path), allowUnitReplace, items.Select(x => x.Path).ToArray());
        }

        public LibraryUnit[] LoadFiles(Func<string, Stream> openFile, bool allowUnitReplace, params string[] files)
        {
            // Each call opens and disposes a fresh stream, so a file can be opened more than once
            // during a load.
            Func<string, string> readText = path =>
            {
                using (var stream = openFile(path))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            };

            // Fragments are parsed and resolved before units so that unit files can refer to any
            // fragment in this batch.
            ParseFragments(files, readText);

            return files
                .Where(file => Path.GetExtension(file) == ".imunit")
                .SelectMany(file => _units.ParseUnitFile(file, readText(file), _fragments, path =>
                {
                    using (var stream = openFile(path))
                    {
                        // The buffer is sized from stream.Length, so the opened streams must
                        // report their length.
                        var buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                        return buffer;
                    }
                }, allowUnitReplace))
                .ToArray();
        }

        private void ParseFragments(IEnumerable<string> files, Func<string, string> read)
        {
            foreach (var file in files)
            {
                // A Makefile is recognised by its exact name and has no include parser.
                if (Path.GetFileName(file) == "Makefile")
                {
                    _fragments.ParsePragmaFragments(file, read(file), null);
                }
                else
                {
                    // Extensions are compared case-sensitively, and files with other extensions
                    // add no fragments here.
                    switch (Path.GetExtension(file))
                    {
                        case ".cpp":
                        case ".cc":
                        case ".hh":
                        case ".c":
                        case ".h":
                            _fragments.ParsePragmaFragments(file, read(file), CIncludeDirective.Parse);
                            break;
                        case ".py":
                            _fragments.ParsePragmaFragments(file, read(file), PythonImportStatement.Parse);
                            break;
                        case ".frag":
                            _fragments.ParsePragmaFragments(file, read(file), null);
                            break;
                    }
                }
            }

            // Resolution runs over the whole dictionary, including fragments from earlier loads,
            // and only after all files are parsed. Dependencies are resolved before tests.
            _fragments.ResolveDependencies();
            _fragments.ResolveTests();
        }
    }
}
