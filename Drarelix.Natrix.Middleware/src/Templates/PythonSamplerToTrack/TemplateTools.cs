/*
 * Writes a Python sampler module for the compiled model, under the fixed project name "sampler",
 * through the given storage, then renders the Python runner fragment with the model's parameter
 * macros and saves it to the same storage.
 */
using System;
using System.IO;
using System.Text;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Brirotra.Natrix.Storage;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Middleware.Templates.PythonSamplerToTrack
{
    public static class TemplateTools
    {
        public static void CreateFiles(
            IStorage storage, 
            IObjectFileFactory factory,
            string samplerPyFile,
            string runnerPyFile)
        {
            var projectName = "sampler";
            var pObj = factory.Compile(Object.Functions.Language.Python, Optimizations.O1, null, new[] { "/Common/Return/ReturnStatus.py:ReturnStatus" });
            using (var file = storage.OpenWrite(samplerPyFile, true))
            {
                using (var writer = new StreamWriter(file, new UTF8Encoding(false)))
                {
                    pObj.WritePyFile(writer, projectName);
                }
            }

            var macro = new MacroDictionary();
            macro.SetDefaultMacros(pObj);
            macro.SetProjectNameMacros(projectName);
            // runnerPyFile is the resource path that Save uses to place the runner in storage.
            var runnerCode = macro.GetCodeResource(factory.Resources.Fragments, runnerPyFile, "/Common/Runner/runner.py:main");
            runnerCode.Save(storage);
        }
    }
}
