/*
 * Manages user-defined external tools: it loads menu items and environment variables from an XML
 * string in the application settings, merges in a one-time installer file, writes changes back,
 * adds matching entries to the explorer context menu and starts processes for them. A menu click
 * fills in $FILE_PATH, $FILE_NAME and $DIRECTORY_PATH in the tool's command, then calls
 * RunCommand. RunCommand either shows a confirmation dialog and uses its edited values, or starts
 * the process directly with the stored Variables. Both launch paths build a ProcessStartInfo the
 * same way: apply the variables, pick the program and arguments from the shell mode, then replace
 * %NAME% tokens from the resulting environment.
 */
using QuaneniaSoftware.Shell;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Modules.ExternalTools.Properties;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Brirotra.Io;
using Brirotra.Logger;
using Brirotra.Xml;
using Prism.Commands;
using Prism.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Prism.Common;

namespace MiveLia.Modules.ExternalTools.Services
{
    class ExternalToolsService : IExternalToolsService
    {
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Loaded once in the constructor and shared as the 16x16 icon of every context-menu entry
        /// this service inserts.
        /// </summary>
        private ImageSource _icon;

        /// <summary>
        /// Shared by every launch that has no confirmation dialog, and offered as the default set
        /// to the run dialog.
        /// </summary>
        public ObservableCollection<EnvironmentVariable> Variables { get; }
        public ObservableCollection<ExternalToolMenuItem> MenuItems { get; }

        /// <summary>
        /// Order matters: Load fills both collections before the Subscribe calls attach the Save
        /// handlers, so loading does not go through those handlers. The menu hook is attached last,
        /// once MenuItems holds the loaded tools.
        /// </summary>
        public ExternalToolsService(ISystemDialogService dialogService, ISolutionExplorerService explorer)
        {
            _dialogService = dialogService;
            MenuItems = new ObservableCollection<ExternalToolMenuItem>();
            Variables = new ObservableCollection<EnvironmentVariable>();
            _icon = Images.FromResource("IconsExtra/UserCommand_64x.png", "MiveLia.Wpf");
            Load();
            MenuItems.Subscribe(delegate { Save(); }, delegate { Save(); });
            Variables.Subscribe(delegate { Save(); }, delegate { Save(); });
            explorer.ExplorerMenuOpening += Explorer_ExplorerMenuOpening;
        }

        /// <summary>
        /// Adds one entry for each configured tool that fits the single right-clicked node. A tool
        /// is skipped if it has no MenuPath, if its FilePattern is set and does not match the node
        /// name, or if its MenuContext does not match the node kind.
        /// </summary>
        private void Explorer_ExplorerMenuOpening(object sender, MenuOpeningEventArgs e)
        {
            // Tools run against exactly one real file or folder, so multi-selection, virtual nodes
            // and links get no tool entries.
            if(e.ShellObjects.Length != 1)
            {
                return;
            }
            var node = e.ShellObjects[0];
            if (node.IsVirtual || node.IsLink)
            {
                return;
            }
            // Entries go in from position 5 on, lowered to the current item count when the menu is
            // shorter. For example, with 3 existing items the first tool goes at 3 and the next at
            // 4, so tools keep their configured order.
            var index = 5;
            foreach (var item in MenuItems)
            {
                if (string.IsNullOrWhiteSpace(item.MenuPath))
                {
                    continue;
                }
                // An empty or blank FilePattern matches every name.
                if (!string.IsNullOrWhiteSpace(item.FilePattern) && !PatternMatcher.StrictMatchPattern(item.FilePattern, node.Name))
                {
                    continue;
                }
                // A folder only gets tools whose context is exactly the directory menu path, and a
                // file only gets tools for the file menu path. Any other MenuContext value never
                // shows up.
                if (node.IsFolder && item.MenuContext != "/Explorer/DirectoryMenu")
                {
                    continue;
                }
                if (!node.IsFolder && item.MenuContext != "/Explorer/FileMenu")
                {
                    continue;
                }
                if (index > e.ContextMenu.Items.Count)
                {
                    index = e.ContextMenu.Items.Count;
                }
                // The command closes over this node and this tool's settings, so a click runs
                // against the node that was right-clicked.
                e.ContextMenu.Items.Insert(index, new MenuItem
                {
                    Header = item.MenuPath,
                    Icon = new Image { Width = 16, Height = 16, Source = _icon },
                    Command = new DelegateCommand<object>((x) => Execute(node, item.Command, item.Shell, item.ConfirmDialog))
                });
                index++;
            }
        }
        /// <summary>
        /// Fills the placeholders in the command, then hands the working directory to RunCommand.
        /// Any exception, including one raised before RunCommand is reached, is shown to the user
        /// as an error dialog and not thrown further.
        /// </summary>
        private void Execute(IShellObject node, string command, ExecuteCommandShell shell, bool confirmDialog)
        {
            try
            {
                var substr = new StringBuilder(command);
                string path;
                // For a file such as C:\work\notes.txt, $FILE_PATH becomes the full path,
                // $FILE_NAME becomes notes.txt and the working directory is C:\work.
                if (!node.IsFolder)
                {
                    var filePath = node.FileSystemPath;
                    path = Path.GetDirectoryName(filePath);
                    substr.Replace("$FILE_PATH", filePath);
                    substr.Replace("$FILE_NAME", Path.GetFileName(filePath));
                }
                else
                {
                    // For a folder the folder itself is the working directory and $FILE_NAME is
                    // its last segment. $FILE_PATH is not replaced here, so it stays in the
                    // command as literal text.
                    path = node.FileSystemPath;
                    substr.Replace("$FILE_NAME", Path.GetFileName(path));
                }
                substr.Replace("$DIRECTORY_PATH", path);
                RunCommand(path, substr.ToString(), shell, confirmDialog);
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog(e.Message);
            }
        }
        /// <summary>
        /// The dialog's result replaces both the contents and the order of Variables. When the
        /// dialog returns no "Variables" list, nothing changes.
        /// </summary>
        public void ShowEnvironmentVariablesDialog()
        {
            _dialogService.ShowDialog("MiveLia/Modules/ExternalTools/Dialogs/EnvironmentVariablesDialog", new DialogParameters(), (x) =>
            {
                var variables = x.Parameters.GetValue<List<EnvironmentVariable>>("Variables");
                if (variables != null)
                {
                    Variables.Clear();
                    Variables.AddRange(variables);
                    Save();
                }
            });
        }


        /// <summary>
        /// Imports paths written by an installer into the item and variable lists being loaded,
        /// then deletes the file so the import happens only once. It returns true whenever the file
        /// existed, even if reading it failed, so Load then saves the merged lists.
        /// </summary>
        private bool LoadInstallerGeneratedSettings(List<ExternalToolMenuItem> menuItems, List<EnvironmentVariable> envItems)
        {
            // The path is relative, so it is resolved against the process's current directory and
            // not against the executable's location.
            string filePath = String.Format(@".\installer-settings\ExternalToolsModule.ini");
            if (!File.Exists(filePath))
            {
                return false; //false is good, means that our settings were present in the normal location and UI.
            }
            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true))
                {

                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Each line is expected as key=value. A value that holds '=' is cut at the
                        // first one. A line with no '=' throws on the index, which the catch below
                        // logs, so the remaining lines are not read and the file is not deleted.
                        var keyAndValue = line.Split('=');

                        if (!keyAndValue[1].Equals("<empty>"))//Installer tries to write something even if user didn't provide path, we solve "imposter" paths here.
                        {
                            if (keyAndValue[0].Equals("NotepadPath"))
                            {
                                // Builds a command that passes the selected file, quoted, to the
                                // configured program, for example "C:\Tools\editor.exe"
                                // "$FILE_PATH". The tool is added for the file menu and matches
                                // every name.
                                var expandedValue = "\"" + keyAndValue[1] + "\" \"$FILE_PATH\"";
                                const string filePattern = "*.*";
                                const string menuContext = "/Explorer/FileMenu";
                                const string menuPath = "Open with/Notepad++";
                                // Any existing entry with the same MenuPath is replaced instead of
                                // duplicated. SingleOrDefault throws if the list already holds two
                                // such entries, and the catch then stops the import.
                                var existing = menuItems.SingleOrDefault(x => x.MenuPath == menuPath);
                                if (existing != null)
                                {
                                    menuItems.Remove(existing);
                                }

                                menuItems.Add(new ExternalToolMenuItem(menuPath, expandedValue, filePattern, ExecuteCommandShell.None, false, menuContext));
                            }
                            if (keyAndValue[0].Equals("CygwinPath"))
                            {
                                // This variable is what the %STUDIO_CYG_BIN% tokens in the bash
                                // and mintty launch commands resolve to.
                                var variableName = "STUDIO_CYG_BIN";
                                var expandedValue = keyAndValue[1];
                                var existing = envItems.SingleOrDefault(x => x.Name == variableName);
                                if (existing != null)
                                {
                                    envItems.Remove(existing);
                                }

                                envItems.Add(new EnvironmentVariable(variableName, expandedValue, VariableAssignment.Replace));
                            }
                            if (keyAndValue[0].Equals("PythonPath"))
                            {
                                // This variable is what the %STUDIO_PYTHON% token added by
                                // RunPython and RunPythonWithIORedirection resolves to.
                                var variableName = "STUDIO_PYTHON";
                                var expandedValue = keyAndValue[1];
                                var existing = envItems.SingleOrDefault(x => x.Name == variableName);
                                if (existing != null)
                                {
                                    envItems.Remove(existing);
                                }

                                envItems.Add(new EnvironmentVariable(variableName, expandedValue, VariableAssignment.Replace));
                            }
                        }

                    }
                }
                // Runs only after every line is read without an exception. A failed import leaves
                // the file in place, so it is tried again on the next start.
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                AppLog.WriteError(nameof(ExternalToolsService), e.Message);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds MenuItems and Variables from the stored XML string. An empty setting returns
        /// before the installer file is checked, and malformed XML throws out of LoadXml uncaught,
        /// and so out of the constructor as well.
        /// </summary>
        public void Load()
        {
            if (string.IsNullOrWhiteSpace(Settings.Default.ExternalToolsXml))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.LoadXml(Settings.Default.ExternalToolsXml);
            var root = doc.DocumentElement;
            if (root == null)
            {
                return;
            }
            var items = new List<ExternalToolMenuItem>();
            var variables = new List<EnvironmentVariable>();
            foreach (XmlElement element in root.SelectNodes("MenuItem"))
            {
                // FilePattern has environment variables expanded on load. Missing Shell,
                // ConfirmDialog or Assignment elements default to None, false and Replace.
                var item = new ExternalToolMenuItem(
                    element.GetStringValue("MenuPath"),                           
                    element.GetStringValue("Command"),
                    Environment.ExpandEnvironmentVariables(element.GetStringValue("FilePattern") ?? ""),
                    element.GetEnumValue("Shell", () => ExecuteCommandShell.None),
                    element.GetBoolValue("ConfirmDialog", () => false),
                    element.GetStringValue("MenuContext"));
                items.Add(item);
            }
            foreach (XmlElement element in root.SelectNodes("EnvironmentVariable"))
            {
                var item = new EnvironmentVariable(
                    element.GetStringValue("Name"),
                    Environment.ExpandEnvironmentVariables(element.GetStringValue("Value") ?? ""),
                    element.GetEnumValue("Assignment", () => VariableAssignment.Replace));
                variables.Add(item);
            }
            // The installer import edits these local lists before they are copied into the
            // observable collections.
            var loadOldData = LoadInstallerGeneratedSettings(items, variables);
            Variables.Clear();
            Variables.AddRange(variables);
            MenuItems.Clear();
            MenuItems.AddRange(items);
            if (loadOldData)
            {
                Save(); // write settings to UI instead of from file in next boot
            }
        }
        /// <summary>
        /// Writes both collections as one XML document into the application settings and persists
        /// them. Command and Value have %NAME% references expanded while being written, so the
        /// stored text keeps their values at save time and not the references. Failures are shown
        /// as an error dialog and not thrown.
        /// </summary>
        public void Save()
        {
            try
            {
                var doc = new XmlDocument();
                var comment = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(comment);
                var root = doc.CreateElement("ExternalTools");
                doc.AppendChild(root);
                foreach (var item in MenuItems)
                {
                    var element = root.AddElement("MenuItem");
                    element.AddElement("MenuPath").InnerText = item.MenuPath;
                    element.AddElement("Command").InnerText = Environment.ExpandEnvironmentVariables(item.Command ?? "");
                    element.AddElement("MenuContext").InnerText = item.MenuContext;
                    element.AddElement("FilePattern").InnerText = item.FilePattern;
                    element.AddElement("Shell").InnerText = item.Shell.ToString();
                    element.AddElement("ConfirmDialog").InnerText = item.ConfirmDialog.ToString();
                }
                foreach (var item in Variables)
                {
                    var element = root.AddElement("EnvironmentVariable");
                    element.AddElement("Name").InnerText = item.Name;
                    element.AddElement("Value").InnerText = Environment.ExpandEnvironmentVariables(item.Value ?? "");
                    element.AddElement("Assignment").InnerText = item.Assignment.ToString();
                }
                Settings.Default.ExternalToolsXml = doc.InnerXml;
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog("Failed to update tool setting. " + e.Message);
            }
        }
        /// <summary>
        /// Shows the run dialog with the proposed values and starts the process with whatever the
        /// user confirmed. The user may change the directory, command, shell and variables. The
        /// dialog's Variables list, not the stored one, is used for that launch.
        /// </summary>
        private Process ShowStartProcessDialog(string workingDirectory, string command, ExecuteCommandShell shell, bool redirect = false)
        {
            List<EnvironmentVariable> env = null;
            var button = ButtonResult.Cancel;
            ExecuteCommandShell runshell = ExecuteCommandShell.None;
            // The callback's assignments are read only after ShowDialog returns. If the callback
            // has not run by then, button stays Cancel and null is returned.
            _dialogService.ShowDialog("MiveLia/Modules/ExternalTools/Dialogs/RunCommandDialog", new DialogParameters { { "WorkingDirectory", workingDirectory }, { "Command", command }, { "Shell", shell }, { "Variables", Variables } }, (x) =>
            {
                workingDirectory = x.Parameters.GetValue<string>("WorkingDirectory");
                command = x.Parameters.GetValue<string>("Command");
                env = x.Parameters.GetValue<List<EnvironmentVariable>>("Variables");
                button = x.Result;
                runshell = x.Parameters.GetValue<ExecuteCommandShell>("Shell");
            });
            if (button != ButtonResult.OK)
            {
                return null;
            }
            // The redirect flag picks which private launcher gets the edited values, so a
            // redirected request stays redirected after confirmation.
            return redirect ? RunCommandWithIORedirection(workingDirectory, command, runshell, env) : RunCommand(workingDirectory, command, runshell, env);
        }
        /// <summary>
        /// With confirmDialog false this launches right away using the stored Variables. Otherwise
        /// the dialog decides, and it may return null.
        /// </summary>
        public Process RunCommandWithIORedirection(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog)
        {
            if (confirmDialog)
            {
                return ShowStartProcessDialog(workingDirectory, command, shell, true);
            }
            return RunCommandWithIORedirection(workingDirectory, command, shell, Variables);
        }

        /// <summary>
        /// Like the private RunCommand, but with all three standard streams redirected and no
        /// console window, so the caller can talk to the process. Only the None, Cmd* and
        /// BuiltInKeep modes are handled. Any other value, BuiltInClose included, reaches the
        /// default case and is reported like any launch failure, with null returned.
        /// </summary>
        private Process RunCommandWithIORedirection(string workingDirectory, string command, ExecuteCommandShell shell, IEnumerable<EnvironmentVariable> env)
        {
            var psi = new ProcessStartInfo();

            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;

            try
            {
                // ProcessStartInfo's environment starts as a copy of this process's variables, and
                // the entries are applied over it in list order.
                foreach (var item in env)
                {
                    switch (item.Assignment)
                    {
                        case VariableAssignment.Replace:
                            psi.EnvironmentVariables[item.Name] = item.Value;
                            break;
                        case VariableAssignment.Append:
                            // Append concatenates with no separator, so PATH "C:\a" plus ";C:\b"
                            // gives "C:\a;C:\b". A missing variable reads as null, so Append then
                            // acts like Replace.
                            psi.EnvironmentVariables[item.Name] += item.Value;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                switch (shell)
                {
                    case ExecuteCommandShell.None:
                        // The program is the first token: either a run of characters up to the
                        // first space or quote, or a quoted string optionally led by dots and
                        // slashes. If nothing matches, FileName stays empty and the later Start
                        // fails into the catch.
                        var match = Regex.Match(command, @"^(([^"" ]|\\ )+|([.\\/]*""[^""]+""))");
                        if (match.Success)
                        {
                            psi.FileName = match.Value;
                            // Skips one separator after the program, trims, and turns every
                            // backslash in the arguments into a forward slash. "\"C:\Tools\x.exe\"
                            // \"C:\w\n.txt\"" gives the arguments "\"C:/w/n.txt\"".
                            psi.Arguments = command.Substring(Math.Min(match.Value.Length + 1, command.Length)).Trim().Replace('\\', '/');
                        }
                        break;
                    case ExecuteCommandShell.CmdKeep:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/K \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdClose:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/C \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdVarExpKeep:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/V:ON /K \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdVarExpClose:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/V:ON /C \"" + command + "\"";
                        break;


                    // Runs bash directly instead of in a terminal window, since the I/O is
                    // redirected. With a command, bash first changes into the working directory.
                    case ExecuteCommandShell.BuiltInKeep:
                        psi.FileName = "%STUDIO_CYG_BIN%\\bash";
                        psi.Arguments = "--login";
                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            psi.Arguments = psi.Arguments + $" -c 'cd \"{workingDirectory}\"; {command}'";
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(shell), shell, null);
                }

                // Replaces %NAME% tokens using the final environment, so variables set by the list
                // above apply too. This is how %STUDIO_CYG_BIN% in the program path is resolved.
                foreach (DictionaryEntry e in psi.EnvironmentVariables)
                {
                    psi.FileName = psi.FileName.Replace($"%{e.Key}%", e.Value?.ToString() ?? "");
                    psi.Arguments = psi.Arguments.Replace($"%{e.Key}%", e.Value?.ToString() ?? "");
                }

                psi.UseShellExecute = false;
                psi.WorkingDirectory = workingDirectory;
                psi.ErrorDialog = true;
                // No console window is created, because the process's input and output go through
                // the redirected streams.
                psi.CreateNoWindow = true;

                var proc = new Process { StartInfo = psi, EnableRaisingEvents = true };
                proc.Start();

                if (proc != null)
                {
                    return proc;
                }
                else
                {
                    throw new Exception();
                }

            }
            catch (Exception e)
            {
                // Errors are logged and shown, and the caller receives null and not an exception.
                AppLog.Write("Explorer module", e, Severity.Error);
                _dialogService.ShowErrorDialog($"Failed to run command {psi.FileName} {psi.Arguments}.\n{e.Message}");
            }
            return null;
        }

        /// <summary>
        /// The Python path is passed as a quoted %STUDIO_PYTHON% token, resolved later from the
        /// launch environment. In None mode the quoted-program branch of the regex picks it out as
        /// the program.
        /// </summary>
        public Process RunPython(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog)
        {
            var pythonPath = "\"%STUDIO_PYTHON%\\python.exe\"";
            return RunCommand(workingDirectory, pythonPath + " " + command, shell, confirmDialog);
        }

        public Process RunPythonWithIORedirection(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog)
        {
            var pythonPath = "\"%STUDIO_PYTHON%\\python.exe\"";
            return RunCommandWithIORedirection(workingDirectory, pythonPath + " " + command, shell, confirmDialog);
        }
        /// <summary>
        /// The non-redirected counterpart of RunCommandWithIORedirection. It also serves
        /// context-menu clicks, with each tool's ConfirmDialog flag deciding whether the run dialog
        /// is shown.
        /// </summary>
        public Process RunCommand(string workingDirectory, string command, ExecuteCommandShell shell, bool confirmDialog)
        {
            if (confirmDialog)
            {
                return ShowStartProcessDialog(workingDirectory, command, shell);
            }
            return RunCommand(workingDirectory, command, shell, Variables);
        }
        /// <summary>
        /// Builds and starts a visible, non-redirected process. Variable handling, None-mode
        /// parsing and %NAME% substitution match the redirected launcher, but both BuiltIn modes
        /// open bash inside a mintty window.
        /// </summary>
        private Process RunCommand(string workingDirectory, string command, ExecuteCommandShell shell, IEnumerable<EnvironmentVariable> env)
        {
            var psi = new ProcessStartInfo();
            try
            {

                foreach (var item in env)
                {
                    switch (item.Assignment)
                    {
                        case VariableAssignment.Replace:
                            psi.EnvironmentVariables[item.Name] = item.Value;
                            break;
                        case VariableAssignment.Append:
                            psi.EnvironmentVariables[item.Name] += item.Value;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                switch (shell)
                {
                    case ExecuteCommandShell.None:
                        var match = Regex.Match(command, @"^(([^"" ]|\\ )+|([.\\/]*""[^""]+""))");
                        if (match.Success)
                        {
                            psi.FileName = match.Value;
                            psi.Arguments = command.Substring(Math.Min(match.Value.Length + 1, command.Length)).Trim().Replace('\\', '/');
                        }
                        break;
                    case ExecuteCommandShell.CmdKeep:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/K \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdClose:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/C \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdVarExpKeep:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/V:ON /K \"" + command + "\"";
                        break;
                    case ExecuteCommandShell.CmdVarExpClose:
                        psi.FileName = "cmd.exe";
                        psi.Arguments = "/V:ON /C \"" + command + "\"";
                        break;
                    // The mintty -h option controls holding the window after exit: "error" keeps
                    // it open only when the command fails, and "always" keeps it open in every
                    // case. --dir sets the terminal's starting directory.
                    case ExecuteCommandShell.BuiltInClose:
                        psi.FileName = "%STUDIO_CYG_BIN%\\mintty.exe";
                        psi.Arguments = "--dir \"" + workingDirectory + "\" -h error -e '%STUDIO_CYG_BIN%\\bash' --login";
                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            // The command is wrapped in single quotes for bash -c, so a command
                            // holding a single quote changes how bash splits it.
                            psi.Arguments = psi.Arguments + $" -c '{command}'";
                        }
                        break;
                    case ExecuteCommandShell.BuiltInKeep:
                        psi.FileName = "%STUDIO_CYG_BIN%\\mintty.exe";
                        psi.Arguments = "--dir \"" + workingDirectory + "\" -h always -e '%STUDIO_CYG_BIN%\\bash' --login";
                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            psi.Arguments = psi.Arguments + $" -c '{command}'";
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(shell), shell, null);
                }

                // This runs after the shell choice so tokens placed by the BuiltIn cases, both in
                // FileName and inside the -e argument, are resolved.
                foreach (DictionaryEntry e in psi.EnvironmentVariables)
                {
                    psi.FileName = psi.FileName.Replace($"%{e.Key}%", e.Value?.ToString() ?? "");
                    psi.Arguments = psi.Arguments.Replace($"%{e.Key}%", e.Value?.ToString() ?? "");
                }

                // Shell execution is turned off, as environment variables set on ProcessStartInfo
                // require it to be off.
                psi.UseShellExecute = false;
                psi.WorkingDirectory = workingDirectory;
                psi.ErrorDialog = true;

                var proc = new Process { StartInfo = psi, EnableRaisingEvents = true };
                proc.Start();

                if (proc != null)
                {
                    return proc;
                }
                else
                {
                    throw new Exception();
                }

            }
            catch (Exception e)
            {
                AppLog.Write("Explorer module", e, Severity.Error);
                _dialogService.ShowErrorDialog($"Failed to run command {psi.FileName} {psi.Arguments}.\n{e.Message}");
            }
            return null;
        }
    }
}
