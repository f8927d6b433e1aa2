using Brirotra.Io;
using Drarelix.Natrix.ResourceManager.CodeResources;
using System;
using System.Collections.Generic;
using System.IO;

namespace Drarelix.Natrix.ResourceManager
{
    public static class CodeFragmentDictionaryPragmaFragmentParser
    {
        public static ICollection<CodeFragment> ParsePragmaFragments(
            this CodeFragmentDictionary fragments,
            string path,
            string content,
            ResourceParser includeParser)
        {
            var independentDependencies = new HashSet<ICodeResource>();
            var independentTests = new HashSet<ICodeResource>();
            var includeMode = false;
            CodeFragment fragment = null;
            var newFragments = new HashSet<CodeFragment>();
            // Splitting on '\n' leaves a trailing '\r' on CRLF lines. Directive lines are trimmed,
            // but code lines are appended untrimmed and keep the '\r'.
            foreach (var line in content.Split('\n'))
            {
                var trimmedLine = line.Trim();
                if (trimmedLine.StartsWith("#pragma DRARELIX_", StringComparison.InvariantCultureIgnoreCase))
                {
                    var parts = trimmedLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var directive = parts[1].Trim();
                    var arg = parts.Length > 2 ? parts[2].Trim('"') : null;

                    //fix relative path
                    if (arg != null && !arg.Contains(":"))
                    {
                        // A bare name becomes a key qualified by this file's path. For example, in
                        // "/lib/math.c" the argument "add" becomes "/lib/math.c:add".
                        arg = path + ":" + arg;
                    }
                    else if (arg != null)
                    {
                        var parts2 = arg.Split(':');
                        if (parts2.Length == 2 && !parts2[0].StartsWith("/"))
                        {
                            // A path part that is not absolute is taken relative to this file's
                            // directory. For example, "util.c:sum" in "/lib/math.c" becomes
                            // PathEx.Normalize("/lib/util.c") followed by ":sum". Arguments with
                            // more than one colon are left unchanged.
                            arg = PathEx.Normalize(Path.GetDirectoryName(path) + "/" + parts2[0]) + ":" + parts2[1];
                        }
                    }

                    switch (directive)
                    {
                        case "DRARELIX_FRAGMENT_BEGIN":
                            if (fragment != null)
                            {
                                // Fragments cannot nest. A second BEGIN before END fails.
                                throw new DrarelixException($"Pragma directive '{line}' failed. Already in fragment {fragment.Key}.");
                            }
                            if (string.IsNullOrWhiteSpace(arg))
                            {
                                throw new DrarelixException($"Pragma directive '{line}' failed. Argument missing.");
                            }
                            // The dictionary is shared by every parsed file, so a duplicate key is
                            // rejected even when it was declared in another file.
                            if (fragments.ContainsKey(arg))
                            {
                                throw new DrarelixException($"Pragma directive '{line}' failed. Fragment already declared.");
                            }
                            fragment = new CodeFragment(arg);
                            // The fragment is registered before its body is read. If a later line
                            // throws, fragments registered up to that point remain in the
                            // dictionary.
                            fragments.Add(arg, fragment);
                            // Only file-level dependencies and tests declared above this BEGIN are
                            // copied in. Ones declared after it apply only to fragments that begin
                            // later.
                            foreach (var x in independentDependencies)
                            {
                                fragment.Dependencies.Add(x);
                            }
                            foreach (var x in independentTests)
                            {
                                fragment.Tests.Add(x);
                            }
                            newFragments.Add(fragment);
                            break;
                        case "DRARELIX_FRAGMENT_END":
                            if (fragment == null)
                            {
                                throw new DrarelixException("Pragma directive '" + line + "' failed. Missing DRARELIX_FRAGMENT_BEGIN.");
                            }
                            fragment = null;
                            break;
                        case "DRARELIX_DEPENDENCY":
                        case "DRARELIX_FRAGMENT_DEPENDENCY":
                            if (string.IsNullOrWhiteSpace(arg))
                            {
                                throw new DrarelixException("Pragma directive '" + line + "' failed. Argument missing.");
                            }
                            var unresolvedDependency = new UnresolvedReference(arg);
                            if (fragment == null)
                            {
                                independentDependencies.Add(unresolvedDependency);
                            }
                            else
                            {
                                fragment.Dependencies.Add(unresolvedDependency);
                            }
                            break;
                        case "DRARELIX_INCLUDES_BEGIN":
                            // Include sections cannot nest, but one may sit inside or outside a
                            // fragment.
                            if (includeMode)
                            {
                                throw new DrarelixException("Pragma directive '" + line + "' failed. Section already active.");
                            }
                            includeMode = true;
                            break;
                        case "DRARELIX_INCLUDES_END":
                            if (!includeMode)
                            {
                                throw new DrarelixException("Pragma directive '" + line + "' failed. Missing DRARELIX_INCLUDES_BEGIN.");
                            }
                            includeMode = false;
                            break;
                        case "DRARELIX_FRAGMENT_TEST":
                            if (string.IsNullOrWhiteSpace(arg))
                            {
                                throw new DrarelixException("Pragma directive '" + line + "' failed. Argument missing.");
                            }
                            var unresolvedTest = new UnresolvedReference(arg);
                            if (fragment == null)
                            {
                                independentTests.Add(unresolvedTest);
                            }
                            else
                            {
                                fragment.Tests.Add(unresolvedTest);
                            }
                            break;
                        default:
                            throw new DrarelixException("Invalid pragma directive " + directive);
                    }
                }
                else
                {
                    if (includeMode)
                    {
                        // Every line of an include section, blank ones included, is passed to
                        // includeParser. Its lines are never added to a fragment's code.
                        foreach (var resource in includeParser(line))
                        {
                            if (fragment == null)
                            {
                                independentDependencies.Add(resource);
                            }
                            else
                            {
                                fragment.Dependencies.Add(resource);
                            }
                        }
                    }
                    else
                    {
                        if (fragment != null)
                        {
                            // Lines outside both a fragment and an include section are dropped.
                            fragment.Code += line + "\n";
                        }
                    }
                }
            }

            // An unclosed fragment or include section is only detected once the whole text has
            // been scanned.
            if (fragment != null)
            {
                throw new DrarelixException("Pragma directive 'DRARELIX_FRAGMENT_BEGIN' failed. Missing 'DRARELIX_FRAGMENT_END'.");
            }
            if (includeMode)
            {
                throw new DrarelixException("Pragma directive 'DRARELIX_INCLUDES_BEGIN' failed. Missing 'DRARELIX_INCLUDES_END'.");
            }

            foreach (var x in newFragments)
            {
                // Trimming removes the leading and trailing blank lines that the line-by-line
                // append leaves in the code.
                x.Code = x.Code.Trim();
            }

            return newFragments;
        }
    }
}
