/*
 * Models source files as nested sealed records of one abstract base, each holding code text and a
 * name that defaults to null.
 */
namespace Drarelix.Viper.Model;

public abstract record CodeFile
{
  public sealed record CFile(string Code, string Name = null) : CodeFile;
  public sealed record HFile(string Code, string Name = null) : CodeFile;
  public sealed record DotFile(string Code, string Name = null) : CodeFile;

  public sealed record CCFile(string Code, string Name = null): CodeFile;

  public sealed record MiscFile(string Code, string Name = null) : CodeFile;
}
