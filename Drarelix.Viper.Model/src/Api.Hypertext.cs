using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

public abstract record HyperText
{
    /// <summary>
    /// The private constructor closes the hierarchy, so only the nested records can derive from
    /// HyperText and a switch over them sees every case.
    /// </summary>
    private HyperText() { }

    /// <summary>
    /// Equality compares the list reference, not its items.
    /// </summary>
    public sealed record Container(IImmutableList<HyperText> Items) : HyperText; // Also used to structure as a document

    public sealed record HeaderBlock(string Text) : HyperText;
    public sealed record TextBlock(string Text, bool Bold, bool Italic, bool Underline) : HyperText;

    public sealed record CodeBlock(Language Language, string Code) : HyperText;
    public sealed record CodeFragment(Language Language, CodeFragmentRef CodeFragmentRef) : HyperText; // `()`-syntax, or line-by-line containing a single fragment

    public sealed record Image(UnitResourceRef ResourceRef, int? Width, int? Height) : HyperText; // Supports only Image resources, no other (links to)
}
