/*
 * Checks that FtpStorageItem.Parse builds the item path from the directory and the listed name.
 * The lines used are a sticky directory line and a symlink line, where the link target after the
 * arrow is ignored.
 */
using Brirotra.Natrix.Storage.Ftp;

namespace Brirotra.Tests;

public class FtpStorageItemTests
{
    [Theory]
    [InlineData("drwxrwxrwt   2 root root 4096 Mar  5  2021 tmp", "/pub/tmp")]
    [InlineData("lrwxrwxrwx   1 ftp ftp 11 Mar  5  2021 latest -> v1.2", "/pub/latest")]
    public void ParseReadsStickyDirectoriesAndLinks(string line, string path)
    {
        Assert.Equal(path, FtpStorageItem.Parse("/pub", line).Path);
    }
}
