/*
 * Edits the name and labels of one dimension of a stored tensor. ConfigureArguments builds the
 * argument objects, ApplyParsedArguments copies parsed values into fields, and ExecuteCoreAsync
 * reads those fields, so the calls must come in that order. Execution checks the flag combination,
 * opens the tensor for reading and writing, checks the index and the label count, rebuilds the
 * whole shape with only the chosen dimension replaced, writes it with UpdateShapeAsync, and prints
 * a summary.
 */
using System.CommandLine;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Set or clear dimension metadata (name and/or labels).
/// </summary>
public class SetDimCommand : CommandBase
{
    /// <summary>
    /// Parsed values held between ApplyParsedArguments and ExecuteCoreAsync; _name and _labels stay
    /// null when their options are absent.
    /// </summary>
    private string _targetPath = string.Empty;
    private int _dimIndex;
    private string? _name;
    private string[]? _labels;
    private bool _clearName;
    private bool _clearLabels;
    private bool _clear;

    public override string Name => "set-dim";
    public override string Description => "Set or clear dimension metadata (name and/or labels)";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    private Argument<string> _pathArgument = null!;
    private Argument<int> _dimIndexArgument = null!;
    private Option<string> _nameOption = null!;
    private Option<string[]> _labelsOption = null!;
    private Option<bool> _clearNameOption = null!;
    private Option<bool> _clearLabelsOption = null!;
    private Option<bool> _clearOption = null!;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        _dimIndexArgument = new Argument<int>("dim-index")
        {
            Description = "Dimension index (0-based)",
            Arity = ArgumentArity.ExactlyOne
        };

        _nameOption = new Option<string>("--name", "-n")
        {
            Description = "Set dimension name",
            Arity = ArgumentArity.ExactlyOne
        };

        // Several values can follow one flag, as in -l x y z, because multiple arguments per token
        // are allowed.
        _labelsOption = new Option<string[]>("--labels", "-l")
        {
            Description = "Set dimension labels (count must match dimension size)",
            Arity = ArgumentArity.OneOrMore,
            AllowMultipleArgumentsPerToken = true
        };

        _clearNameOption = new Option<bool>("--clear-name")
        {
            Description = "Clear dimension name (keep labels)",
            Arity = ArgumentArity.Zero
        };

        _clearLabelsOption = new Option<bool>("--clear-labels")
        {
            Description = "Clear dimension labels (keep name)",
            Arity = ArgumentArity.Zero
        };

        _clearOption = new Option<bool>("--clear")
        {
            Description = "Clear all dimension metadata (name and labels)",
            Arity = ArgumentArity.Zero
        };

        command.Add(_pathArgument);
        command.Add(_dimIndexArgument);
        command.Add(_nameOption);
        command.Add(_labelsOption);
        command.Add(_clearNameOption);
        command.Add(_clearLabelsOption);
        command.Add(_clearOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _dimIndex = parseResult.GetValue(_dimIndexArgument);
        _name = parseResult.GetValue(_nameOption);
        var labels = parseResult.GetValue(_labelsOption);
        // An empty array becomes null, so "no labels" is handled like an absent option by
        // ValidateFlags, ApplyChanges and ReportChanges.
        _labels = labels is { Length: > 0 } ? labels : null;
        _clearName = parseResult.GetValue(_clearNameOption);
        _clearLabels = parseResult.GetValue(_clearLabelsOption);
        _clear = parseResult.GetValue(_clearOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // After resolving the path, flags are validated before the tensor is opened, so a bad flag
        // combination fails without opening storage.
        var targetPath = context.ResolvePathArgument(_targetPath);

        // Validate flags
        ValidateFlags(context);

        // Open tensor for reading and writing
        await using var tensor = await context.Storage.OpenTensorAsync(
            targetPath,
            throwIfNotFound: true,
            mode: TensorStreamMode.Read | TensorStreamMode.Write,
            cancellationToken);

        // Get current shape and validate dimension index
        var currentShape = tensor.StorageShape;
        // Valid indices run from 0 to Rank - 1; for a rank-3 tensor, both 3 and -1 throw.
        if (_dimIndex < 0 || _dimIndex >= currentShape.Rank)
        {
            throw new ArgumentOutOfRangeException(nameof(_dimIndex), 
                $"Dimension index {_dimIndex} out of range [0, {currentShape.Rank})");
        }

        var currentDim = currentShape[_dimIndex];
        
        // Validate label count if setting labels
        if (_labels != null && _labels.Length != currentDim.Size)
        {
            // Labels must cover every position: a dimension of size 4 needs exactly 4 labels, so 3
            // labels throw here before anything is written.
            throw new ArgumentException(
                $"Label count ({_labels.Length}) must match dimension size ({currentDim.Size})");
        }

        // Build new dimensions array
        var newDimensions = new StorageDimension[currentShape.Rank];
        // Every other dimension is copied unchanged, and the edited one keeps its size, so only
        // name or labels differ in the new shape.
        for (int i = 0; i < currentShape.Rank; i++)
        {
            if (i == _dimIndex)
            {
                // Update this dimension
                newDimensions[i] = ApplyChanges(currentDim);
            }
            else
            {
                // Keep other dimensions unchanged
                newDimensions[i] = currentShape[i];
            }
        }

        var newShape = new StorageShape(newDimensions);
        // The whole shape is written back in one call through the read-write stream opened above.
        await tensor.UpdateShapeAsync(newShape, cancellationToken);

        // Report what was changed
        ReportChanges(context, targetPath);
    }

    /// <summary>
    /// Enforces three rules: at least one flag, no set flag (--name, --labels) together with any
    /// clear flag, and --clear never with --clear-name or --clear-labels. Each failure prints a
    /// message and throws ArgumentException. Example: --name t --clear-labels breaks the second
    /// rule, while --clear-name --clear-labels passes.
    /// </summary>
    private void ValidateFlags(CommandContext context)
    {
        var hasSetFlags = new[] { _name != null, _labels != null }.Count(x => x) > 0;
        var hasClearFlags = new[] { _clearName, _clearLabels, _clear }.Count(x => x) > 0;

        if (!hasSetFlags && !hasClearFlags)
        {
            context.Console.WriteError("At least one flag must be specified (--name, --labels, --clear-name, --clear-labels, or --clear)");
            throw new ArgumentException("No flags specified");
        }

        if (hasSetFlags && hasClearFlags)
        {
            context.Console.WriteError("Cannot mix set flags (--name, --labels) with clear flags (--clear-name, --clear-labels, --clear)");
            throw new ArgumentException("Cannot mix set and clear operations");
        }

        // Additional validation for individual flags
        if (_clear)
        {
            if (_clearName || _clearLabels)
            {
                context.Console.WriteError("--clear cannot be combined with --clear-name or --clear-labels");
                throw new ArgumentException("--clear must be used alone");
            }
        }
    }

    /// <summary>
    /// Builds the replacement dimension with the same size. --clear and the pair --clear-name plus
    /// --clear-labels give the same result: empty name and null labels. In set mode an absent
    /// option keeps the current value, so --name time on a dimension labelled [a, b] yields name
    /// time with labels [a, b].
    /// </summary>
    private StorageDimension ApplyChanges(StorageDimension currentDim)
    {
        if (_clear)
        {
            return new StorageDimension(currentDim.Size, "", null);
        }

        if (_clearName && _clearLabels)
        {
            return new StorageDimension(currentDim.Size, "", null);
        }

        if (_clearName)
        {
            return new StorageDimension(currentDim.Size, "", currentDim.Labels);
        }

        if (_clearLabels)
        {
            return new StorageDimension(currentDim.Size, currentDim.Name, null);
        }

        // Set new values
        var newName = _name ?? currentDim.Name;
        var newLabels = _labels;
        if (newLabels == null && currentDim.Labels != null)
        {
            // Current labels are carried over as a new array built with ToArray.
            newLabels = currentDim.Labels.ToArray();
        }
        
        return new StorageDimension(currentDim.Size, newName, newLabels);
    }

    /// <summary>
    /// Joins each change into one line, e.g. setting both gives "Dimension 1: name set to 'time',
    /// labels set to ["a", "b"] for &lt;path&gt;". ValidateFlags keeps --clear alone, so the else
    /// branch sees only set flags or only the finer clear flags.
    /// </summary>
    private void ReportChanges(CommandContext context, StoragePath targetPath)
    {
        var changes = new List<string>();

        if (_clear)
        {
            changes.Add("cleared all metadata");
        }
        else
        {
            if (_name != null)
                changes.Add($"name set to '{_name}'");
            
            if (_labels != null)
                changes.Add($"labels set to [{string.Join(", ", _labels.Select(l => $"\"{l}\""))}]");
            
            if (_clearName)
                changes.Add("name cleared");
            
            if (_clearLabels)
                changes.Add("labels cleared");
        }

        var message = $"Dimension {_dimIndex}: {string.Join(", ", changes)} for {targetPath}";
        context.Console.WriteSuccess(message);
    }
}
