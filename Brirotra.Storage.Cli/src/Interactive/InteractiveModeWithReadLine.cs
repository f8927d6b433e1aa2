using Brirotra.Storage.Cli.Core;
using Spectre.Console;
using System;
using System.Linq;
using System.IO;

namespace Brirotra.Storage.Cli.Interactive;

/// <summary>
/// Enhanced interactive mode using ReadLine for history, auto-complete, and arrow key support
/// </summary>
public class InteractiveModeWithReadLine : InteractiveMode
{
    private readonly AutoCompleteHandler _autoComplete;
    private readonly string _historyFilePath;

    public InteractiveModeWithReadLine(CommandContext context, CommandRegistry registry)
        : base(context, registry)
    {
        // Setup auto-complete
        _autoComplete = new AutoCompleteHandler(context, registry);
        // ReadLine settings are static, so constructing this class changes completion and history
        // for the whole process.
        ReadLine.AutoCompletionHandler = _autoComplete;

        // Enable history
        ReadLine.HistoryEnabled = true;

        // Setup history file in user's home directory
        var homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // History is kept in a dot file in the user's profile directory.
        _historyFilePath = Path.Combine(homePath, ".ralneno-storage-history");

        // Load existing history
        LoadHistory();
    }

    /// <summary>
    /// Loads command history from file
    /// </summary>
    private void LoadHistory()
    {
        try
        {
            if (File.Exists(_historyFilePath))
            {
                var historyLines = File.ReadAllLines(_historyFilePath);
                foreach (var line in historyLines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Blank lines are skipped on load.
                        ReadLine.AddHistory(new[] { line }); // AddHistory takes string[]
                    }
                }
            }
        }
        catch
        {
            // Silently ignore history load errors
        }
    }

    /// <summary>
    /// Saves command history to file
    /// </summary>
    private void SaveHistory()
    {
        try
        {
            var history = ReadLine.GetHistory();
            // Keep only last 1000 lines
            int maxHistoryLines = 1000;
            // Only the newest 1000 entries are written: with 1200 in memory the first 200 are
            // skipped; with fewer, Max keeps the skip at 0.
            var toSave = history.Skip(Math.Max(0, history.Count - maxHistoryLines));
            File.WriteAllLines(_historyFilePath, toSave);
        }
        catch
        {
            // Silently ignore history save errors
        }
    }

    /// <summary>
    /// Reads input using ReadLine for enhanced features
    /// </summary>
    protected override string? ReadInput(string prompt)
    {
        // ReadLine reads keys, which piped input does not have; it is read line by line instead.
        if (Console.IsInputRedirected)
            return base.ReadInput(prompt);

        if (_context.ColorEnabled)
        {
            // For colored prompts, use AnsiConsole to render
            AnsiConsole.Markup(prompt);
        }
        else
        {
            _context.Console.Write(prompt);
        }

        // Prompt is already written, so read without prompt
        return ReadLine.Read(string.Empty, "");
    }

    /// <summary>
    /// Override goodbye to save history
    /// </summary>
    protected override void ShowGoodbye()
    {
        // History is saved only on a normal loop exit; if the process is killed, this session's
        // history is lost.
        SaveHistory();
        base.ShowGoodbye();
    }
}
