/*
 * Produces a project that runs the same model as generated C and as generated Python so their
 * outputs can be compared on one test data file. GetFiles compiles the model twice, yielding the C
 * header, source and runner.c, then the Python module, runner.py, a Makefile and requirements.txt;
 * Save writes them into a directory as UTF-8 without a byte-order mark. Missing C or Python
 * options fall back to default instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Middleware.Templates.PythonCCompareTest
{
    public class PythonCCompareTestTemplate
    {
        public void Save(string directoryPath, IObjectFileFactory obj, string projectName,
            COptions cOptions = null,
            PyOptions pOptions = null, string testFile = null)
        {
            var resources = GetFiles(obj, projectName, cOptions, pOptions, testFile);
            foreach (var res in resources)
            {
                File.WriteAllText(directoryPath + "/" + res.Path, res.Content, new UTF8Encoding(false));
            }
        }

        public IEnumerable<TextResource> GetFiles(IObjectFileFactory model, 
            string projectName,
            COptions cOptions = null,
            PyOptions pOptions = null,
            string testFile = null)
        {
            var macro = new MacroDictionary();
            macro.SetMacro("TEST_DATA_FILE", testFile);
            cOptions = cOptions ?? new COptions();
            pOptions = pOptions ?? new PyOptions();

            var fragments = model.Resources.Fragments;

            // C
            var cObj = model.Compile(Object.Functions.Language.C, Optimizations.O1, null, null);
            macro.SetCMacros(cOptions);
            macro.SetDefaultMacros(cObj);
            macro.SetProjectNameMacros(projectName);

            yield return macro.CreateResource(projectName + ".h", 
                x => cObj.WriteHFile(x, projectName, cOptions));
            yield return macro.CreateResource(projectName + ".c", 
                x => cObj.WriteCFile(x, projectName, cOptions));
            yield return macro.GetCodeResource(fragments, "runner.c", "/Common/Runner/runner.c:code");

            // Python
            var pObj = model.Compile(Object.Functions.Language.Python, Optimizations.O1, null, new[] { "/Common/Return/ReturnStatus.py:ReturnStatus" });
            // The parameter macros are overwritten with the Python object's values; the C
            // resources already yielded keep the C values, because each resource is rendered when
            // it is yielded.
            macro.SetDefaultMacros(pObj);
            yield return macro.CreateResource(projectName + ".py", 
                x => pObj.WritePyFile(x, projectName, pOptions));

            yield return macro.GetCodeResource(fragments, "runner.py", "/Common/Runner/runner.py:main");
            yield return macro.GetCodeResource(fragments, "Makefile", "/Templates/PythonCCompareTest/Makefile:content");
            yield return macro.GetCodeResource(fragments, "requirements.txt", "/Common/Runner/requirements.frag:content");
        }
    }
}
