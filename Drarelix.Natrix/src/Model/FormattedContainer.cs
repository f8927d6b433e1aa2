/*
 * Groups formatted items into one ordered list that is itself an IFormattedText, so containers can
 * nest; Add appends and enumeration walks that same list.
 */
namespace Drarelix.Natrix.Model;

/// <summary>
/// Container of formatted items.
/// </summary>
public class FormattedContainer : IFormattedText, IEnumerable<IFormattedText>
{
    public List<IFormattedText> Items { get; }

    public FormattedContainer()
    {
        Items = new List<IFormattedText>();
    }

    public FormattedContainer(IEnumerable<IFormattedText> items)
    {
        // ToList copies the sequence into a new list, so later changes to the passed-in sequence
        // do not reach the container.
        Items = items.ToList();
    }

    /// <summary>
    /// Add a item
    /// </summary>
    /// <param name="child"></param>
    public void Add(IFormattedText child)
    {
        Items.Add(child);
    }

    public IEnumerator<IFormattedText> GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
