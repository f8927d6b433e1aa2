/*
 * Builds a Python-only test project that runs the compiled model on one data file and compares the
 * result with an expected file. GetFiles yields the Python module, runner.py, a Makefile and
 * requirements.txt, each with macros replaced; Save writes them into a directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Middleware.Templates.PythonUnitTest
{
    public class PythonDataCompareTestTemplate
    {
        /// <summary>
        /// inputFile and expectedFile become the TEST_DATA_FILE and EXPECTED_DATA_FILE macros.
        /// </summary>
        public void Save(string directoryPath, IObjectFileFactory obj, string projectName, string inputFile, string expectedFile)
        {
            var resources = GetFiles(obj, projectName, inputFile, expectedFile);
            foreach (var res in resources)
            {
                File.WriteAllText(directoryPath + "/" + res.Path, res.Content, new UTF8Encoding(false));
            }
        }

        public IEnumerable<TextResource> GetFiles(
            IObjectFileFactory model, 
            string projectName, 
            string testFile, 
            string expected)
        {
            var macro = new MacroDictionary();

            // These are set before any resource is rendered, so every template can refer to them.
            macro.SetMacro("TEST_DATA_FILE", testFile);
            macro.SetMacro("EXPECTED_DATA_FILE", expected);

            var fragments = model.Resources.Fragments;

            macro.SetProjectNameMacros(projectName);

            // IMPLEMENTATION
            var pObj = model.Compile(Object.Functions.Language.Python, Optimizations.O1, null, new[] { "/Common/Return/ReturnStatus.py:ReturnStatus" });
            macro.SetDefaultMacros(pObj);
            yield return macro.CreateResource(projectName + ".py", 
                x => pObj.WritePyFile(x, projectName));
            yield return macro.GetCodeResource(fragments, "runner.py", "/Common/Runner/runner.py:main");
            yield return macro.GetCodeResource(fragments, "Makefile", "/Templates/PythonUnitTest/Makefile:test");
            yield return macro.GetCodeResource(fragments, "requirements.txt", "/Common/Runner/requirements.frag:content");
        }
    }
}
