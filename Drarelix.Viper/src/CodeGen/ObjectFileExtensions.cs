/*
 * Extension methods that write an ObjectFile out as a C header or C source file. The path
 * overloads open a StreamWriter with Default.Encoding and pass the bare file name to the
 * TextWriter overloads. Those wrap the target in an HFileWriter or CFileWriter and dispose it when
 * done. They pass on the name without its extension, or null when the name is blank.
 */
using Drarelix.Viper.Fragments;
using System.IO;
using Drarelix.Viper.Object;
using Drarelix.Viper.CodeGen.C;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.CodeGen
{
    public static class ObjectFileExtensions
    {
        public static void WriteHFile(this ObjectFile objectFile, IFragmentResolver fragments, string filePath, COptions? options = null)
        {
            // Passing false overwrites any existing file, and the using block closes it once the
            // header has been written.
            using (var writer = new StreamWriter(filePath, false, Default.Encoding))
            {
                WriteHFile(objectFile, fragments, writer, Path.GetFileName(filePath), options);
            }
        }

        public static void WriteHFile(this ObjectFile objectFile, IFragmentResolver fragments, TextWriter target, string? projectFileName = null, COptions? options = null)
        {
            using (var writer = new HFileWriter(target, objectFile, options))
            {
                // A blank name gives null; otherwise only the base name is passed, so "out/net.h"
                // becomes "net".
                writer.WriteHFile(fragments, string.IsNullOrWhiteSpace(projectFileName) ? null : Path.GetFileNameWithoutExtension(projectFileName));
            }
        }

        public static void WriteCFile(this ObjectFile objectFile, IFragmentResolver fragments, string filePath, COptions? options = null)
        {
            using (var writer = new StreamWriter(filePath, false, Default.Encoding))
            {
                WriteCFile(objectFile, fragments, writer, Path.GetFileName(filePath), options);
            }
        }

        public static void WriteCFile(this ObjectFile objectFile, IFragmentResolver fragments, TextWriter target, string? projectFileName = null, COptions? options = null)
        {
            using (var writer = new CFileWriter(target, objectFile, options))
            {
                // Same name rule as the header writer: "net.c" becomes "net".
                writer.WriteCFile(fragments, string.IsNullOrWhiteSpace(projectFileName) ? null : Path.GetFileNameWithoutExtension(projectFileName));
            }
        }
    }
}
