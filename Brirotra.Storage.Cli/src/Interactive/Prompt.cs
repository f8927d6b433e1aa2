using Brirotra.Storage.Cli.Core;
using Spectre.Console;

namespace Brirotra.Storage.Cli.Interactive;

/// <summary>
/// Builds dynamic command prompts.
/// </summary>
public class Prompt
{
    private readonly CommandContext _context;

    public Prompt(CommandContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Builds the prompt string based on current context.
    /// </summary>
    public string Build()
    {
        if (!_context.ColorEnabled)
        {
            return BuildPlain();
        }

        return BuildColored();
    }

    /// <summary>
    /// Builds a plain text prompt.
    /// </summary>
    private string BuildPlain()
    {
        return $"brirotra:{_context.CurrentPath}> ";
    }

    /// <summary>
    /// Builds a colored prompt using Spectre.Console.
    /// </summary>
    private string BuildColored()
    {
        // Returns markup; callers must render it with AnsiConsole.Markup, not write it as plain
        // text.
        return $"[green]brirotra[/]:[cyan]{Markup.Escape(_context.CurrentPath?.ToString() ?? string.Empty)}[/]> ";
    }
}
