/*
 * Adds 0 to 4 to a ChunkedCollection created with 2. It checks that the count is five and that
 * ToArray returns the items in insertion order.
 */
using System.Linq;
using Brirotra;

namespace Brirotra.Tests;

public class ChunkedCollectionTests
{
    [Fact]
    public void ItemsKeepTheirOrderAcrossChunks()
    {
        var collection = new ChunkedCollection<int>(2);
        foreach (var i in Enumerable.Range(0, 5))
        {
            collection.Add(i);
        }
        Assert.Equal(5, collection.Count);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, collection.ToArray());
    }
}
