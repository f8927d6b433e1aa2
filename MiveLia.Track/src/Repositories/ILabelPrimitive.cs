/*
 * A single label value made of text, a confidence and a comment.
 */
namespace MiveLia.Track.Repositories;

public interface ILabelPrimitive
{
    string Text { get; }
    double Confidence { get; }
    string Comment { get; }
}
