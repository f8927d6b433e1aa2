/*
 * Compiles the factory's object to C and writes its source and header under the project name
 * "sampler". It then fills a macro dictionary from the same C options, object file and project
 * name, and uses it to build a runner source and a makefile from fragment resources. Both are
 * saved through the same storage.
 */
using System.IO;
using System.Text;
using Drarelix.Natrix.Middleware;
using Brirotra;
using Brirotra.Natrix.Storage;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;

namespace Drarelix.Natrix.Middleware.Templates.SyntiantCompilerService;

/// <summary>Template for the .Net service that calles the Syntiant compiler.</summary>
public class SyntiantCompilerServiceTemplate
{
    /// Writes the CompilerService files
    public static void CreateFiles(IStorage storage, IObjectFileFactory factory, string samplerCFile, string samplerHFile, string runnerCFile, string makefileFile)
    {
        // The same name is given to both writers and to the macros, so the runner and makefile
        // refer to the generated sources by a matching name.
        string projectName = "sampler";
        ObjectFile objectFile = factory.Compile(Language.C);
        COptions cOptions = new COptions();
        
        using (Stream samplerCStream = storage.OpenWrite(samplerCFile, true))
        {
            // UTF8Encoding(false) writes no byte-order mark; disposing the writer flushes its text
            // before the stream closes.
            using (StreamWriter samplerCWriter = new StreamWriter(samplerCStream, new UTF8Encoding(false)))
            {
                objectFile.WriteCFile(samplerCWriter, projectName, cOptions);
            }
        }

        using (Stream samplerHStream = storage.OpenWrite(samplerHFile, true))
        {
            using (StreamWriter samplerHWriter = new StreamWriter(samplerHStream, new UTF8Encoding(false)))
            {
                objectFile.WriteHFile(samplerHWriter, projectName, cOptions);
            }
        }

        // Filled after the sources are written, from the same options, object file and name.
        MacroDictionary m = new MacroDictionary();
        m.SetCMacros(cOptions);
        m.SetDefaultMacros(objectFile);
        m.SetProjectNameMacros(projectName);

        // Each call passes an output path and a fragment key, and the result is saved through the
        // storage.
        m.GetCodeResource(factory.Resources.Fragments, runnerCFile, "/Common/Runner/runner.c:code").Save(storage);
        m.GetCodeResource(factory.Resources.Fragments, makefileFile, "/Templates/SyntiantCompilerService/Makefile:content").Save(storage);
    }

}
