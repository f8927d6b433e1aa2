/*
 * Record for a unit-creation dialog, with static validators that turn a candidate main method
 * name, unit name or relative location into error messages. The checks do not stop at the first
 * problem, so one input can yield several messages. The unit-name and location checks read the
 * record's Project and Location, so the record must hold current values first. A null Project
 * skips the project-based checks.
 */
using System.IO;
using Drarelix.Viper;
using Brirotra;

namespace Drarelix.Viper.Model;

public record NativeUnitWizardDialogState(
    Project? Project,
    string MainMethodName,
    string UnitName,
    string RelativeLocation,
    FileSystemPath Location)
{
    public static IEnumerable<string> GetMainMethodNameErrors(string mainMethodName)
    {
        bool isValidChar(char c) => c == '_' || char.IsAsciiLetterOrDigit(c);

        // The first character must be an ASCII letter and the rest letters, digits or underscores,
        // so "_main" and "1run" are rejected.
        bool isValidIdentifier(string i) => i.Length > 0 && i.All(isValidChar) && char.IsAsciiLetter(i[0]);

        if (string.IsNullOrWhiteSpace(mainMethodName))
        {
            yield return "Main method name cannot be empty.";
        }

        // "my run" yields this message and also the invalid-chars message below, and "" yields
        // both the empty and invalid-chars messages.
        if (mainMethodName.Contains(' '))
        {
            yield return "Main method name cannot contain space.";
        }

        if (!isValidIdentifier(mainMethodName))
        {
            yield return "Main method name cannot contain invalid chars.";
        }
    }

    public static IEnumerable<string> GetUnitNameErrors(NativeUnitWizardDialogState dialogState, string unitName)
    {
        if (string.IsNullOrWhiteSpace(unitName))
        {
            yield return "Unit name cannot be empty.";
        }

        // The dot is added to the platform's invalid file-name characters, so "my.unit" is
        // rejected.
        if (Path.GetInvalidFileNameChars().Append('.').Any(unitName.Contains))
        {
            yield return "Unit name cannot contain invalid chars.";
        }

        // The path is a folder named after the unit inside Location, holding a file named from
        // ToPascalCase of the unit name with the .imunit extension.
        var unitFilePath = dialogState.Location.CombineWith(unitName).CombineWith($"{unitName.ToPascalCase()}.imunit");

        // A duplicate is reported if the project already indexes that path or the file exists on
        // disk. The "== true" check treats a null Project as no match.
        if (dialogState.Project?.ProjectUnitIdsByPath.ContainsKey(unitFilePath) == true ||
            File.Exists(unitFilePath.Path))
        {
            yield return "Unit file already exists in the given location.";
        }
    }

    public static IEnumerable<string> GetRelativeLocationErrors(
        NativeUnitWizardDialogState dialogState,
        string relativeLocation)
    {
        if (string.IsNullOrWhiteSpace(relativeLocation))
        {
            yield return "Please specify a location.";
        }

        if (Path.GetInvalidPathChars().Any(relativeLocation.Contains))
        {
            yield return "Please specify a valid location.";
        }

        // Because && binds tighter than ||, a location counts as outside if it starts with "..",
        // or if it is rooted and not under the project file's folder. Other relative paths pass.
        var isOutsideProject =
            dialogState.Project is not null &&
            (relativeLocation.StartsWith("..") ||
             Path.IsPathRooted(relativeLocation) &&
             !new FileSystemPath(relativeLocation).IsChildOf(dialogState.Project.FilePath.ParentPath!.Value));

        if (isOutsideProject)
        {
            yield return "The specified location is not inside the project.";
        }
    }
}
