/*
 * Generates a C sampler for the compiled model and a runner that stores its output as an npy file.
 * The header and source are written under the fixed project name "sampler", then runner.c and the
 * Makefile are built from fragments with a macro dictionary that holds the model's parameter
 * macros and the runner arguments. Each output path is created or truncated.
 */
using System;
using System.IO;
using System.Text;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Backends;
using Drarelix.Natrix.ResourceManager;
using static Drarelix.Natrix.Backends.Python.ObjectFileExtensions;

namespace Drarelix.Natrix.Middleware.Templates.PelrebexPreprocessor
{
    public static class TemplateTools
    {
        public static void CreateFiles(
            IObjectFileFactory factory,
            string samplerCFile,
            string samplerHFile,
            string runnerCFile,
            string makefileFile,
            string outputNpyFile,
            string outputNpyShape,
            bool writeSeparateTime)
        {
            var projectName = "sampler";

            var cObj = factory.Compile(Object.Functions.Language.C, Optimizations.O1, null, null);
            var cOptions = new COptions();
            using(var file = new FileStream(samplerCFile, FileMode.Create, FileAccess.Write))
            {
                using(var writer = new StreamWriter(file, new UTF8Encoding(false)))
                {
                    cObj.WriteCFile(writer, projectName, cOptions);
                }
            }
            using(var file = new FileStream(samplerHFile, FileMode.Create, FileAccess.Write))
            {
                using(var writer = new StreamWriter(file, new UTF8Encoding(false)))
                {
                    cObj.WriteHFile(writer, projectName, cOptions);
                }
            }

            var macro = new MacroDictionary();
            macro.SetCMacros(cOptions);
            macro.SetDefaultMacros(cObj);
            macro.SetProjectNameMacros(projectName);
            // With outputNpyFile "out.npy" and outputNpyShape "1,40", the arguments become "-o
            // out.npy --output-format npy --output-shape 1,40 --output-no-timestamps", plus "
            // --write-separate-time" when requested.
            macro["EXTRA_RUNNER_ARGS"] = "-o " + outputNpyFile;
            macro["EXTRA_RUNNER_ARGS"] += " --output-format npy";
            macro["EXTRA_RUNNER_ARGS"] += " --output-shape " + outputNpyShape;
            macro["EXTRA_RUNNER_ARGS"] += " --output-no-timestamps";
            if(writeSeparateTime)
            {
                macro["EXTRA_RUNNER_ARGS"] += " --write-separate-time";
            }

            // The target path also serves as the resource's path before it is saved there.
            var runnerCode = macro.GetCodeResource(factory.Resources.Fragments, runnerCFile, "/Common/Runner/runner.c:code");
            runnerCode.Save(runnerCFile);
            var makefile = macro.GetCodeResource(factory.Resources.Fragments, makefileFile, "/Templates/PelrebexPreprocessor/Makefile:content");
            makefile.Save(makefileFile);
        }
    }
}
