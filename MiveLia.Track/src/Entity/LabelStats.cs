/*
 * Pairs a count with a time span; a track's label histogram stores one of these under each string
 * key.
 */
namespace MiveLia.Track.Entity;

public record LabelStats
{
    public int Count { get; set; }

    public TimeSpan Length { get; set; }

    public LabelStats()
    {

    }

    public LabelStats(int count, TimeSpan length)
    {
        Count = count;
        Length = length;
    }
}
