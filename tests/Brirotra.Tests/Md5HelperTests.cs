/*
 * Writes "abc" to a temporary file and checks that GetMd5Hash of its stream returns the MD5 digest
 * as 32 upper-case hex digits. The file is deleted afterwards.
 */
using System.IO;
using Brirotra;

namespace Brirotra.Tests;

public class Md5HelperTests
{
    [Fact]
    public void HashOfAFileIsUpperCaseHex()
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "abc");
            using var stream = File.OpenRead(file);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Md5Helper.GetMd5Hash(stream));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
