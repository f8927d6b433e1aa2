/*
 * Describes the service that owns the tool menu items and environment variables, saves them, and
 * starts commands, returning a Process.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace MiveLia.Modules.ExternalTools.Api
{
    public interface IExternalToolsService
    {
        public ObservableCollection<ExternalToolMenuItem> MenuItems { get; }
        public ObservableCollection<EnvironmentVariable> Variables { get; }
        void Save();
        void ShowEnvironmentVariablesDialog();
        /// <summary>
        /// The four Run methods share one parameter set: working directory, command text, shell
        /// mode and a confirmation flag.
        /// </summary>
        Process RunCommandWithIORedirection(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog);
        Process RunPython(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog);
        Process RunPythonWithIORedirection(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog);
        Process RunCommand(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog);
    }
}
