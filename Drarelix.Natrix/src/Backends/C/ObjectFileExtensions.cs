/*
 * Extension methods on ObjectFile that write the C header or C source into a TextWriter. Each one
 * names the output after the project file, without directory or extension, and disposes its writer
 * object after a single write call.
 */
using System.IO;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Backends.C;

namespace Drarelix.Natrix.Backends.C
{
    public static class ObjectFileExtensions
    {
        public static void WriteHFile(this ObjectFile objectFile, TextWriter target, string projectFileName, COptions? options = null)
        {
            using (var hFileWriter = new HFileWriter(target, objectFile, options))
            {
                hFileWriter.WriteHFile(Path.GetFileNameWithoutExtension(projectFileName));
            }
        }

        public static void WriteCFile(this ObjectFile objectFile, TextWriter target, string projectFileName, COptions? options = null)
        {
            using (var cFileWriter = new CFileWriter(target, objectFile, options))
            {
                cFileWriter.WriteCFile(Path.GetFileNameWithoutExtension(projectFileName));
            }
        }
    }
}
