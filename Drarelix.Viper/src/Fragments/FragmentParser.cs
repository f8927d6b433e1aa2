using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brirotra.Io;

namespace Drarelix.Viper.Fragments
{
    public abstract class FragmentParser
    {
        public static ISet<CodeFragment> ParsePragmaFragments(string path, string content, string unitId)
        {
            // Holds dependencies declared outside any fragment; each one is copied into every
            // fragment begun after it, so its position in the file matters.
            var generic = new HashSet<IFragment>();


            var commonCodePackages = new HashSet<string>();
            var commonTests = new HashSet<IFragment>();
            var inIncludePragma = false;
            CodeFragment currentFragment = null;
            var result = new HashSet<CodeFragment>();
            // Splits on '\n' only; a trailing '\r' is removed by the Trim used for matching but
            // stays in the raw line that becomes code.
            var split = content.Split('\n');
            foreach (var lineA in split)
            {
                var line = lineA.Trim();
                if (line.StartsWith("#pragma DRARELIX_", StringComparison.InvariantCultureIgnoreCase))
                {
                    //
                    // This is a code fragment delimiter, DRARELIX_DEPENDENCY is used for stand allone dependencies
                    //
                    var splitted = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var directive = splitted[1].Trim();
                    // rawArgument is the argument as written with its quotes stripped, and
                    // argument is rewritten below into a path-qualified fragment id. Package and
                    // symbol-check directives use rawArgument, while fragment references use
                    // argument. Only the third token is taken, so an argument containing spaces is
                    // cut at the first space.
                    var rawArgument = splitted.Length > 2 ? splitted[2].Trim('"') : null;
                    var argument = rawArgument;
                    // unless stated otherwise, reference to a fragment within the same unit is assumed
                    if(argument != null && !argument.Contains(":"))
                        argument = path + ":" + argument;
                    // reference to another cs/py file might be relative
                    else if(argument != null)
                    {
                        // Example with path "lib/x.c": "init" has no ':' and becomes
                        // "lib/x.c:init". "../y.c:run" splits into two parts with a relative path,
                        // so "lib" + "/../y.c" goes through PathEx.Normalize and ":run" is
                        // appended back. Values with more than one ':' or starting with "/" or "["
                        // are kept as written.
                        var pair = argument.Split(":");
                        // Length == 2 also means the path is different and thus not a fragment id starting with [ot]
                        if(pair.Length == 2 && !pair[0].StartsWith("/") && !pair[0].StartsWith("["))
                        {
                            // path here is the path where this code located currently. Join them if needed and
                            // remove ../ parts and replace \ with /
                            argument = PathEx.Normalize(Path.GetDirectoryName(path) + "/" + pair[0]) + ":" + pair[1];
                        }
                    }

                    switch (directive)
                    {
                        case PragmaDirectives.FragmentBegin:
                        {
                            // Fragments cannot nest; a second begin before an end throws.
                            if (currentFragment != null)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Already in fragment {currentFragment.Key}.");
                            }
                            if (string.IsNullOrWhiteSpace(argument))
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Argument missing.");
                            }

                            // The new fragment receives what the shared sets hold at this line;
                            // shared directives that appear later reach only fragments begun after
                            // them.
                            currentFragment = new CodeFragment(argument);
                            foreach (var dependency in generic)
                            {
                                currentFragment.Dependencies.Add(dependency);
                            }

                            foreach (var package in commonCodePackages)
                            {
                                currentFragment.CodePackages.Add(package);
                            }

                            foreach (var test in commonTests)
                            {
                                currentFragment.Tests.Add(test);
                            }

                            // result compares fragments by Key, so a later begin with a key
                            // already present does not add a second entry.
                            result.Add(currentFragment);
                            break;
                        }
                        case PragmaDirectives.FragmentEnd:
                            if (currentFragment == null)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Missing {PragmaDirectives.FragmentBegin}.");
                            }
                            // Closing only clears the open fragment; the shared sets are kept for
                            // the fragments that follow.
                            currentFragment = null;
                            break;
                        case PragmaDirectives.SymbolCheck:
                        {
                            if (string.IsNullOrWhiteSpace(rawArgument))
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Argument missing.");
                            }
                            if (splitted.Length < 3)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Symbol name missing.");
                            }
                            // Expected layout is directive, argument, locality, then an optional
                            // symbol.
                            if (splitted.Length < 4)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Locality Argument missing.");
                            }
                            // Locality must be exactly GLOBAL or LOCAL, case-sensitive; anything
                            // else throws a plain Exception rather than DrarelixException.
                            bool isGlobal = splitted[3] switch {
                                "GLOBAL" => true,
                                "LOCAL" => false,
                                _ => throw new Exception($"Pragma directive '{lineA}' failed. Invalid Locality Argument \"{splitted[3]}\".")
                            };
                            var _symbol = splitted.Length > 4 ? string.Join(' ',splitted[4..]).Trim('"') : string.Empty;
                            // Uses rawArgument, not the path-qualified argument.
                            var dependency = new SymbolCheckFragment(rawArgument, _symbol,isGlobal);
                            if (currentFragment == null)
                            {
                                generic.Add(dependency);
                            }
                            else
                            {
                                currentFragment.Dependencies.Add(dependency);
                            }
                            break;
                        }
                        case PragmaDirectives.Dependency:
                        case PragmaDirectives.FragmentDependency:
                        {
                            if (string.IsNullOrWhiteSpace(argument))
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Argument missing.");
                            }

                            // Both dependency directive names produce the same unresolved
                            // reference built from unitId and the qualified argument; this method
                            // does not resolve it.
                            var dependency = new UnresolvedFragment(unitId, argument);
                            if (currentFragment == null)
                            {
                                generic.Add(dependency);
                            }
                            else
                            {
                                currentFragment.Dependencies.Add(dependency);
                            }
                            break;
                        }
                        case PragmaDirectives.IncludesBegin:
                            // Include sections cannot nest, but they open and close independently
                            // of fragments.
                            if (inIncludePragma)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Section already active.");
                            }
                            inIncludePragma = true;
                            break;
                        case PragmaDirectives.IncludesEnd:
                            if (!inIncludePragma)
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Missing {PragmaDirectives.IncludesBegin}.");
                            }
                            inIncludePragma = false;
                            break;
                        case PragmaDirectives.CodePackageDependency:
                        {
                            if (string.IsNullOrWhiteSpace(rawArgument))
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Argument missing.");
                            }

                            if (currentFragment == null)
                            {
                                // Package names are stored exactly as written, without path
                                // qualification.
                                commonCodePackages.Add(rawArgument);
                            }
                            else
                            {
                                currentFragment.CodePackages.Add(rawArgument);
                            }
                            break;
                        }
                        case PragmaDirectives.FragmentTest:
                        {
                            if (string.IsNullOrWhiteSpace(argument))
                            {
                                throw new DrarelixException($"Pragma directive '{lineA}' failed. Argument missing.");
                            }

                            // Tests are unresolved references just like dependencies, but they
                            // land in Tests; shared tests reach later fragments the same way.
                            var dependency = new UnresolvedFragment(unitId, argument);
                            if (currentFragment == null)
                            {
                                commonTests.Add(dependency);
                            }
                            else
                            {
                                currentFragment.Tests.Add(dependency);
                            }
                            break;
                        }
                        default:
                            // Any other name after the matching prefix stops parsing, including a
                            // known directive written in different case.
                            throw new DrarelixException($"Invalid pragma directive {directive}");
                    }

                    continue;
                }

                // Inside an include section, lines only serve as dependency sources, even while a
                // fragment is open, so they are never added to its code.
                if (inIncludePragma)
                {
                    // Returns null for unknown extensions; such include lines yield no dependencies.
                    var parsedDependencies = ParseByExtension(path, lineA) ?? Enumerable.Empty<IFragment>();

                    foreach (var codeFragment in parsedDependencies)
                    {
                        if (currentFragment == null)
                        {
                            generic.Add(codeFragment);
                        }
                        else
                        {
                            currentFragment.Dependencies.Add(codeFragment);
                        }
                    }
                }
                else if (currentFragment != null)
                {
                    //
                    // Outside of all fragment delimiters, so its code in the active fragment.
                    //
                    currentFragment.Code += lineA + "\n";
                }
            }

            // An open fragment or include section at the end throws, so no partially built result
            // is returned.
            if (currentFragment != null)
            {
                throw new DrarelixException($"Pragma directive '{PragmaDirectives.FragmentBegin}' failed. Missing '{PragmaDirectives.FragmentEnd}'.");
            }

            if (inIncludePragma)
            {
                throw new DrarelixException($"Pragma directive '{PragmaDirectives.IncludesBegin}' failed. Missing '{PragmaDirectives.IncludesEnd}'.");
            }

            foreach (var codeFragment in result)
            {
                // Removes the '\n' appended after the last code line, along with blank lines at
                // either end.
                codeFragment.Code = codeFragment.Code.Trim();
            }
            return result;
        }

        private static IEnumerable<IFragment> ParseByExtension(string filename, string content)
        {
            var extension = Path.GetExtension(filename);
            // The extension belongs to the file being scanned, not to the included file. The
            // switch compares exactly, so ".C" or ".H" fall to the null case.
            return extension switch
            {
                ".cpp" => CIncludeFragment.Parse(content),
                ".cc" => CIncludeFragment.Parse(content),
                ".c" => CIncludeFragment.Parse(content),
                ".hh" => CIncludeFragment.Parse(content),
                ".h" => CIncludeFragment.Parse(content),
                ".py" => PythonImportFragment.Parse(content),
                _ => null,
            };
        }
    }
}
