/*
 * Generates a C sampler project in storage. The factory is compiled to C and written as sampler
 * source and header, and a macro dictionary then renders a runner C file and a Makefile from
 * resource fragments.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drarelix.Natrix;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Brirotra.Natrix.Storage;

#nullable enable

namespace Drarelix.Natrix.Middleware.Templates.CSamplerToTrack;

public static class TemplateTools
{
    public static void CreateFiles(
        IStorage storage,
        IObjectFileFactory factory,
        string samplerCFile,
        string samplerHFile,
        string runnerCFile,
        string makefileFile,
        bool outputNpy,
        ICollection<string>? outputLabels = null
    )
    {
        string projectName = "sampler";
        // One compiled object file feeds both the .c and .h writes, and one cOptions instance goes
        // to both writes and to SetCMacros.
        var objectFile = factory.Compile(Language.C, Optimizations.EdgeTrack);
        var cOptions = new COptions();
        using (var fs = storage.OpenWrite(samplerCFile, true))
        {
            // UTF8Encoding(false) writes no byte-order mark.
            using (var sw = new StreamWriter(fs, new System.Text.UTF8Encoding(false)))
            {
                objectFile.WriteCFile(sw, projectName, cOptions);
            }
        }

        using (var fs = storage.OpenWrite(samplerHFile, true))
        {
            using (var sw = new StreamWriter(fs, new System.Text.UTF8Encoding(false)))
            {
                objectFile.WriteHFile(sw, projectName, cOptions);
            }
        }

        // Update macro dictionary
        var macros = new MacroDictionary();
        macros.SetCMacros(cOptions);
        macros.SetDefaultMacros(objectFile);
        macros.SetProjectNameMacros(projectName);
        macros["EXTRA_RUNNER_ARGS"] = "--verbose";
        if (outputNpy)
        {
            macros["EXTRA_RUNNER_ARGS"] += " --output-format npy";
        }

        // This is rendered before --output-columns is appended, so only the Makefile render sees
        // the column list.
        var runnerCFileFragment = macros.GetCodeResource(factory.Resources.Fragments, runnerCFile, "/Common/Runner/runner.c:code");
        runnerCFileFragment.Save(storage);

        // Update output labels
        if (outputLabels is not null && outputLabels.Count() < 30)
        {
            // Each label loses leading and trailing dashes and spaces, then its commas and spaces
            // become underscores; for example ' a, b' and '-x-' join to a__b,x.
            var outputLabelsStr = string.Join(',', outputLabels.Select(x => x.Trim(new char[] { '-', ' ' }).Replace(',', '_').Replace(' ', '_')));
            macros["EXTRA_RUNNER_ARGS"] += " --output-columns " + outputLabelsStr;
        }

        var generatedMakefile = macros.GetCodeResource(factory.Resources.Fragments, makefileFile, "/Templates/CSamplerToTrack/Makefile:content");
        generatedMakefile.Save(storage);
    }
}
