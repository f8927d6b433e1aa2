using Brirotra.Storage.Cli.Core;
using System;
using System.Linq;

namespace Brirotra.Storage.Cli.Interactive;

/// <summary>
/// Provides command and flag completion for ReadLine
/// </summary>
public class AutoCompleteHandler : IAutoCompleteHandler
{
    private readonly CommandContext _context;
    private readonly CommandRegistry _registry;

    /// <summary>
    /// Space and tab split words both when finding the word under the cursor and when splitting the
    /// whole line; changing this set changes both.
    /// </summary>
    public char[] Separators { get; set; } = new[] { ' ', '\t' };

    public AutoCompleteHandler(CommandContext context, CommandRegistry registry)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    /// <summary>
    /// Returns every command name on an empty line; a flag list once the current word starts with
    /// "--"; command names while the cursor is inside the first word; path entries for path
    /// commands; otherwise nothing.
    /// </summary>
    public string[] GetSuggestions(string text, int index)
    {
        // Split the text into words
        var words = text.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

        if (words.Length == 0)
        {
            // No input yet, return all commands
            return GetAllCommandNames();
        }

        // Get the word being typed (word containing the cursor)
        var currentWord = GetCurrentWord(text, index);

        // Check if we're completing a flag (starts with --)
        if (currentWord.StartsWith("--") || (text.TrimEnd().EndsWith("--") && currentWord == ""))
        {
            // The flag table is keyed by the first word, so a mistyped or aliased command name
            // gets no flags.
            var commandName = words[0].ToLowerInvariant();
            return GetFlagCompletions(commandName, currentWord);
        }

        // Check if we're still typing the first word (command name)
        var firstSpaceIndex = text.IndexOf(' ');
        // Only a literal space ends the command word here, so "ls\t" still counts as typing the
        // first word although Separators also includes tab.
        if (firstSpaceIndex == -1 || index <= firstSpaceIndex)
        {
            // First word - complete command names
            return GetCommandCompletions(currentWord);
        }

        // After first word - check command type
        var commandNameBase = words[0].ToLowerInvariant();
        // Only the fixed names in IsPathCommand get path completion; an alias registered for one
        // of them does not.
        if (IsPathCommand(commandNameBase))
        {
            // Path commands should complete path entries, including the
            // directory prefix currently typed by the user.
            var spaceIndex = text.IndexOf(' ');
            // Everything after the command is treated as one path prefix, so for "cp a b" the
            // prefix is "a b", not the last argument.
            var arguments = spaceIndex + 1 < text.Length ? text.Substring(spaceIndex + 1).TrimStart() : "";

            return GetPathCompletions(arguments);
        }
        
        // Other multi-argument commands - no completion for now
        return Array.Empty<string>();
    }

    /// <summary>
    /// Gets the word at the cursor position
    /// </summary>
    private string GetCurrentWord(string text, int index)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Ensure index is within bounds
        if (index > text.Length)
            index = text.Length;
        // A negative cursor is clamped to 0, which then takes the first-word branch below.
        if (index < 0)
            index = 0;

        // Special case: if index is 0 but there's text, we're at the beginning
        // Find the first word in this case
        if (index == 0 && text.Length > 0)
        {
            // With the cursor at 0 the first word is returned whole, not the empty text before the
            // cursor.
            var firstSpaceIdx = text.IndexOfAny(Separators);
            if (firstSpaceIdx != -1)
            {
                return text.Substring(0, firstSpaceIdx);
            }
            return text;
        }

        // Find start of current word by going backwards from cursor
        var wordStart = index;
        // Walks left from the cursor to the previous separator; only the part before the cursor is
        // returned, so "ca|t" gives "ca".
        while (wordStart > 0 && !Separators.Contains(text[wordStart - 1]))
        {
            wordStart--;
        }

        return text.Substring(wordStart, index - wordStart);
    }

    /// <summary>
    /// Gets all command names
    /// </summary>
    private string[] GetAllCommandNames()
    {
        return _registry
            .GetAllCommands()
            .Select(c => c.Name)
            .OrderBy(name => name)
            .ToArray();
    }

    /// <summary>
    /// Gets command names matching the given prefix
    /// </summary>
    private string[] GetCommandCompletions(string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            return GetAllCommandNames();
        }

        return _registry
            .GetAllCommands()
            .Select(c => c.Name)
            .Where(name => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .OrderBy(name => name)
            .ToArray();
    }

    /// <summary>
    /// Checks if a command is a path command that supports path completion
    /// </summary>
    private bool IsPathCommand(string commandName)
    {
        // Compared against the lower-cased first word, so these names must stay lower case.
        return commandName is "cd" or "ls" or "tree" or "info" or "mkdir" or "rm" or "cp" or "mv" or
               "inspect" or "head" or "tail" or "slice" or "sample" or "append" or "export" or "import" or "get" or "put" or "cat";
    }

    /// <summary>
    /// Gets path completions from the storage
    /// </summary>
    private string[] GetPathCompletions(string prefix)
    {
        if (_context.Storage == null)
            return Array.Empty<string>();

        // Storage errors during completion must not break the prompt, so any exception yields no
        // suggestions.
        try
        {
            var currentPath = _context.CurrentPath;

            // Parse the prefix to separate directory part from file name part
            var lastSlashIndex = prefix.LastIndexOfAny(new[] { '/', '\\' });
            // The typed directory part, trailing slash included, is kept and prefixed to each
            // suggestion, so the user's text still matches: "data/tr" lists data/ and suggests
            // "data/train/".
            var dirPart = lastSlashIndex >= 0 ? prefix.Substring(0, lastSlashIndex + 1) : string.Empty;
            var filePart = lastSlashIndex >= 0 ? prefix.Substring(lastSlashIndex + 1) : prefix;

            // Resolve the directory path relative to current path
            var targetPath = string.IsNullOrEmpty(dirPart)
                ? currentPath
                : currentPath.Combine(dirPart);

            // Get entries from storage
            var entries = _context.Storage.ListAsync(targetPath, recursive: false, includeMetadata: false).ConfigureAwait(false).GetAwaiter().GetResult();

            // Get all entry names that match the file part prefix
            var suggestions = entries
                .Where(e => string.IsNullOrEmpty(filePart) ||
                           e.Name.StartsWith(filePart, StringComparison.OrdinalIgnoreCase))
                .Select(e => dirPart + e.Name + (e.Type == EntryType.Group ? "/" : ""))
                .OrderBy(s => s)
                .ToArray();

            return suggestions;
        }
        catch (Exception)
        {
            // Silently return empty array on errors
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Gets flag completions for a command
    /// </summary>
    private string[] GetFlagCompletions(string commandName, string prefix)
    {
        // Define flags per command
        var flags = commandName switch
        {
            "ls" => new[] { "--recursive", "--long" },
            "tree" => new[] { "--depth" },
            "open" => new[] { "--create", "--readonly" },
            "export" => new[] { "--format", "--output" },
            "import" => new[] { "--format", "--compression" },
            "head" => new[] { "--count" },
            "tail" => new[] { "--count" },
            "slice" => new[] { "--start", "--count" },
            "sample" => new[] { "--count", "--random" },
            _ => Array.Empty<string>()
        };

        // An empty prefix matches every flag for the command.
        return flags
            .Where(f => f.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }
}
