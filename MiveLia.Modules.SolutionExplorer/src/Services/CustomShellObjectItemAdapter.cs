/*
 * Builds the context menu, the drag data and the delete behaviour for shell items in the solution
 * explorer tree, on top of the base shell adapter. GetItemContextMenu starts from the menu the
 * base class builds. It moves that menu's leading entries into a "System Menu" submenu and keeps
 * only known shell verbs from its tail. It puts its own open, new and copy-path entries in front.
 * The delete verb is rerouted to DeleteShellObjects, which trims nested paths, asks for
 * confirmation and deletes through the Visual Basic file-system API. CreateShellObjectViewModel
 * lets explorer event handlers swap or drop each shell object before a view model is made.
 */
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.Grids;
using QuaneniaSoftware.Windows.Controls.Shell;
using Brirotra;
using Brirotra.Logger;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.SolutionExplorer.Properties;
using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Microsoft.VisualBasic.FileIO;
using Prism.Commands;
using Prism.Common;
using Prism.Dialogs;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Services
{
    /// <summary>
    /// Extends the base adapter by overriding menu building, drag setup and view-model creation.
    /// The menu commands capture the selected view models in closures, so each command acts on the
    /// selection as it was when the menu opened.
    /// </summary>
    internal class CustomShellObjectItemAdapter : ShellObjectItemAdapter
    {
        /// <summary>
        /// The explorer service supplies the open commands, the editor configurations and the root
        /// shell object, and it raises the events for menus and new nodes.
        /// </summary>
        private readonly SolutionExplorerService _explorer;
        private readonly ITemplateBrowserService _templates;
        private readonly ISystemDialogService _dialogs;
        private readonly IPreferencesService _preferences;

        public CustomShellObjectItemAdapter(
            SolutionExplorerService explorer,
            ITemplateBrowserService templates,
            ISystemDialogService dialogs,
            IPreferencesService preferences)
        {
            _explorer = explorer;
            _templates = templates;
            _dialogs = dialogs;
            _preferences = preferences;
        }

        /// <summary>
        /// Returns null when the base class builds no menu, so no menu is shown. Otherwise it
        /// returns a new menu, and the base menu is left empty because each of its items is removed
        /// while being redistributed.
        /// </summary>
        public override ContextMenu GetItemContextMenu(TreeListBox ownerControl, IList<ShellObjectViewModel> viewModels)
        {
            ContextMenu templateMenu = base.GetItemContextMenu(ownerControl, viewModels);
            if (templateMenu == null)
                return null;

            // Collects the leading base entries. It is added after the custom items even if it
            // ends up empty.
            var systemMenu = new MenuItem() { Header = "System Menu" };
            // This snapshot is taken before the loop below removes items from the template menu,
            // so removing them does not disturb the iteration.
            var items = templateMenu.Items.OfType<object>().ToArray();

            // create only custom menu items and inserted items from the
            // template we want to use then copy the cut/copy/paste
            // etc menu items from the template and remaining items
            var explorerMenu = new ContextMenu();
            // Items before this count go to the System Menu, and the last ten are scanned for
            // verbs. Example: 25 template items give 15, so items 0 to 14 move to the submenu and
            // items 15 to 24 are checked. With fewer than ten items the value is negative and
            // every item is checked.
            var index = items.Length - 10; // template menu has 9 fixed + Separator + Custom menus
            // Stays null for a multi-selection or for a single item that is neither a file nor a
            // directory, so headers then read as "Cut " or " Properties".
            string noun = null;

            // Captured for the menu-opening event raised at the end.
            var targets = viewModels.Select(x => x.Model).ToArray();
            // The Open, New and Refresh entries are offered only for a single selection.
            if (viewModels.Count == 1)      // Custom Menus
            {
                var vm = viewModels[0];
                if (vm.Kind == ShellObjectKind.File)
                {
                    explorerMenu.Items.Add(new MenuItem()
                    {
                        Header = "Open",
                        Icon = GetImage("IconsVS/OpenFile.png"),
                        Command = _explorer.OpenFileCommand,
                        CommandParameter = viewModels[0].Model
                    });

                    explorerMenu.Items.Add(new MenuItem()
                    {
                        Header = "Open with Default Application",
                        Icon = GetImage("IconsVS/Open.png"),
                        Command = new DelegateCommand(() =>
                        {
                            // Uses the model path at click time. The helper does nothing unless
                            // the path is an existing file.
                            ExecuteOpenInSystemShellCommand(vm.Model.FileSystemPath);
                        })
                    });

                    var menuOpenWith = new MenuItem() { Header = "Open as" };
                    // Adds one entry per editor configuration, sorted by name. The command
                    // receives the file path paired with the chosen configuration.
                    var configurations = _explorer.EditorConfigurations.OrderBy(x => x.Name);
                    foreach (var configuration in configurations)
                    {
                        menuOpenWith.Items.Add(new MenuItem()
                        {
                            Header = configuration.Name,
                            Command = _explorer.OpenFileWithCommand,
                            CommandParameter = new Tuple<string, IEditorConfiguration>(viewModels[0].Model.FileSystemPath, configuration)
                        });
                    }

                    menuOpenWith.Items.Add(new Separator());
                    // Opens the preferences dialog at the file-association page named by the
                    // command parameter.
                    menuOpenWith.Items.Add(new MenuItem()
                    {
                        Header = "Change Defaults...",
                        Command = MiveLia.Shell.Api.Services.Services.PreferencesService.ShowPreferencesDialogCommand,
                        CommandParameter = "SolutionExplorer:FileAssociations",
                        Icon = GetImage("IconsVS/Settings.png"),
                    });

                    explorerMenu.Items.Add(menuOpenWith);

                    noun = "File";
                }
                else if (vm.Kind == ShellObjectKind.Directory)
                {
                    // Open in explorer
                    explorerMenu.Items.Add(new MenuItem()
                    {
                        Header = "Open in Explorer",
                        Icon = GetImage("IconsVS/FolderOpened.png"),
                        Command = new DelegateCommand(() => { OpenFolder(vm.Model.FileSystemPath); })
                    });

                    var menuNew = new MenuItem() { Header = "New" };
                    explorerMenu.Items.Add(menuNew);

                    menuNew.Items.Add(new MenuItem()
                    {
                        Header = "Folder",
                        Icon = GetImage("IconsVS/NewFolder.png"),
                        Command = viewModels[0].CreateChildFolderCommand
                    });

                    // The wizard commands get the folder path, so the new project or file lands in
                    // the clicked directory.
                    menuNew.Items.Add(new MenuItem()
                    {
                        Header = "Project (Wizard)...",
                        Icon = GetImage("IconsVS/OpenProjectFolder.png"),
                        Command = _templates.ShowNewProjectDialogCommand,
                        CommandParameter = viewModels[0].FileSystemPath,
                    });

                    menuNew.Items.Add(new MenuItem()
                    {
                        Header = "File (Wizard)...",
                        Icon = GetImage("IconsVS/NewDocument.png"),
                        Command = _templates.ShowNewFileDialogCommand,
                        CommandParameter = viewModels[0].FileSystemPath,
                    });

                    menuNew.Items.Add(new Separator());

                    // Each file template gets a quick-create entry. The foreach variable is
                    // captured per iteration, so each command creates its own template.
                    foreach (FileTemplate template in _templates.FileTemplates)
                    {
                        menuNew.Items.Add(new MenuItem()
                        {
                            Header = template.Name,
                            Icon = new DynamicImage()
                            {
                                Width = 16,
                                Height = 16,
                                Source = template.Icon,
                            },
                            Command = new DelegateCommand(() => { CreateFileFromTemplate(viewModels[0], template); }),
                        });
                    }

                    // AddSeparator skips duplicates, so an empty section never produces
                    // back-to-back separators.
                    AddSeparator(explorerMenu);

                    // Reloads this directory's children from the model.
                    explorerMenu.Items.Add(new MenuItem()
                    {
                        Header = "Refresh",
                        Icon = GetImage("IconsVS/Refresh.png"),
                        Command = new DelegateCommand(() => { viewModels[0].Model.RefreshChildren(); })
                    });

                    noun = "Directory";
                }

                // Closes the custom block for files and directories alike.
                AddSeparator(explorerMenu);
            }

            //Insert Custom menus before other custom menu items
            explorerMenu.Items.Add(systemMenu);

            if (viewModels.Count == 1)
            {
                AddSeparator(explorerMenu);

                // Copies the full file-system path as text. A multi-selection gets no path entry.
                explorerMenu.Items.Add(new MenuItem()
                {
                    Header = "Copy Path",
                    Command = new DelegateCommand(() => { Clipboard.SetText(viewModels[0].Model.FileSystemPath); })
                });
            }

            // Parameter of the rerouted delete command. It holds the same models as targets.
            var deleteTargets = viewModels.Select(x => x.Model).ToArray();

            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                // A WPF element can belong to only one items control at a time, so each entry is
                // detached from the base menu before it can be re-added.
                templateMenu.Items.Remove(item);

                // Post-decrement: this is true for exactly the first index items when index starts
                // positive.
                if (index-- > 0)
                {
                    if (item is MenuItem)
                        systemMenu.Items.Add(item);
                    // Separators are not moved. A fresh one is added through AddSeparator so none
                    // doubles or leads.
                    if (item is Separator)
                        AddSeparator(systemMenu);
                }
                else
                {
                    // check for the explorer menu items
                    // ref: <https://msdn.microsoft.com/en-us/library/cc144175.aspx>
                    switch (item)
                    {
                        case Separator separator:
                            AddSeparator(explorerMenu);
                            break;
                        case MenuItem menuItem:
                            // Only shell verb commands are recognised here. Any other menu item in
                            // the tail is dropped.
                            if (menuItem.Command is WindowsShellMenuItemCommand command)
                            {
                                // Known verbs are rebuilt with icons and with headers that name
                                // the noun. Cut, copy, rename, properties and paste keep the base
                                // command and parameter. Delete is replaced so deletion goes
                                // through confirmation and the recycle-bin setting. Unknown verbs
                                // give null and are left out.
                                MenuItem menuItemExplorer = command.Verb switch
                                {
                                    "cut" => new MenuItem()
                                    {
                                        Header = "Cut " + noun,
                                        Icon = GetImage("IconsVS/Cut.png"),
                                        Command = menuItem.Command,
                                        CommandParameter = menuItem.CommandParameter,
                                    },
                                    "copy" => new MenuItem()
                                    {
                                        Header = "Copy " + noun,
                                        Icon = GetImage("IconsVS/Copy.png"),
                                        Command = menuItem.Command,
                                        CommandParameter = menuItem.CommandParameter,
                                    },
                                    "delete" => new MenuItem()
                                    {
                                        Header = "Delete " + noun,
                                        Icon = GetImage("IconsVS/Delete.png"),
                                        Command = new DelegateCommand<IShellObject[]>(OnExecuteDelete, CanExecuteDelete),
                                        CommandParameter = deleteTargets,
                                    },
                                    "rename" => new MenuItem()
                                    {
                                        Header = "Rename",
                                        Icon = GetImage("IconsVS/Rename.png"),
                                        Command = menuItem.Command,
                                        CommandParameter = menuItem.CommandParameter,
                                    },
                                    "properties" => new MenuItem()
                                    {
                                        Header = noun + " Properties",
                                        Command = menuItem.Command,
                                        CommandParameter = menuItem.CommandParameter,
                                    },
                                    "paste" => new MenuItem()
                                    {
                                        Header = "Paste",
                                        Icon = GetImage("IconsVS/Paste.png"),
                                        Command = menuItem.Command,
                                        CommandParameter = menuItem.CommandParameter,
                                    },
                                    _ => null,
                                };

                                if (menuItemExplorer is not null)
                                    explorerMenu.Items.Add(menuItemExplorer);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // A model can add its own entries after the shell verbs have been placed.
            if (viewModels.Count == 1 && viewModels[0].Model is IHasContextMenu ihc)
            {
                ihc.OnContextMenu(explorerMenu);
            }

            // Remove empty separators at the end of the menu
            while (systemMenu.Items.OfType<object>().LastOrDefault() is Separator w)
                systemMenu.Items.Remove(w);

            // Handlers can still change the menu before it is returned. Multi-selection menus
            // raise no event.
            if (viewModels.Count == 1)
                _explorer.RaiseExplorerMenuOpening(new MenuOpeningEventArgs(targets, explorerMenu));

            return explorerMenu;
        }

        /// <summary>
        /// A null argument may execute, but an empty array may not. DeleteShellObjects itself
        /// returns early on either.
        /// </summary>
        private bool CanExecuteDelete(IShellObject[] arg)
        {
            if (arg == null)
            {
                return true;
            }

            return arg.Length != 0;
        }
        private void OnExecuteDelete(IShellObject[] obj)
        {
            // The setting is read at click time and chooses between the recycle bin and permanent
            // removal.
            RecycleOption recycleOption = Settings.Default.SendToRecycleBin ? RecycleOption.SendToRecycleBin : RecycleOption.DeletePermanently;
            DeleteShellObjects(obj, recycleOption);
        }
        /// <summary>
        /// Public, so callers can pass an explicit recycle option instead of the setting.
        /// </summary>
        public void DeleteShellObjects(IShellObject[] obj, RecycleOption recycleOption)
        {
            if (obj == null || obj.Length <= 0)
            {
                return;
            }

            // Drops null paths and any path that lies inside another selected path. The comparison
            // ignores case and appends a separator, so siblings that share a prefix survive.
            // Example: C:\a, C:\a\b.txt and C:\ab give C:\a and C:\ab, since deleting C:\a already
            // removes b.txt. Identical duplicate paths are both kept.
            List<string> targets = obj.Select(x => x.FileSystemPath).Where(x => x != null).Where(i => !obj.Any(s => s.FileSystemPath != null && s.FileSystemPath != i && i.StartsWith(s.FileSystemPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))).ToList();
            string boxTitle;
            string message;
            // A single target gets a message that names it, worded by recycle option and by
            // whether it is a directory.
            if (targets != null && targets.Count == 1)
            {
                string target = targets[0];

                if (recycleOption == RecycleOption.SendToRecycleBin && IsDirectory(target))
                {
                    boxTitle = "Move directory and its contents to recycle bin";
                    message = "Do you want to move \"" + Path.GetFileName(target) + "\" and its contents to recycle bin";
                }
                else if (recycleOption == RecycleOption.SendToRecycleBin)
                {
                    boxTitle = "Move file to recycle bin";
                    message = "Do you want to move \"" + Path.GetFileName(target) + "\" to recycle bin";
                }
                else if (IsDirectory(target))
                {
                    boxTitle = "Delete directory and its contents permanently";
                    message = "Do you want to delete \"" + Path.GetFileName(target) + "\" and its contents permanently";
                }
                else
                {
                    boxTitle = "Delete file permanently";
                    message = "Do you want to delete \"" + Path.GetFileName(target) + "\" permanently";
                }
            }
            else
            {
                string targetType;
                // IsDirectory and IsFile read attributes from disk; a path that no longer
                // exists counts as neither.
                if (targets.All(IsDirectory))
                {
                    targetType = "directories and their contents";
                }
                else if (targets.All(IsFile))
                {
                    targetType = "files";
                }
                else
                {
                    targetType = "files/directories and their contents";
                }

                // Builds a numbered list of names, one per line, such as "    1. a.txt" then "
                // 2. b".
                string listText = string.Join("\n", targets.Select((p, i) => $"    {i + 1}. {Path.GetFileName(p)}"));
                if (recycleOption == RecycleOption.SendToRecycleBin)
                {
                    boxTitle = $"Move {targetType} to recycle bin";
                    message = $"Do you want to move the following {targets.Count} {targetType} to recycle bin?\n{listText}";
                }
                else
                {
                    boxTitle = $"Delete {targetType} permanently";
                    message = $"Do you want to delete the following {targets.Count} {targetType} permanently?\n{listText}";
                }
            }

            // The accept-button label follows the chosen operation.
            string buttonOk = recycleOption == RecycleOption.SendToRecycleBin ? "_Move" : "_Delete";
            // Without the confirmation setting, deletion proceeds at once. With it, any result
            // other than OK cancels the whole deletion.
            if (Settings.Default.ConfirmFileDelete)
            {
                if (_dialogs.ShowQuestionDialog(message, MessageBoxButton.OKCancel, "_Yes", "_No", buttonOk, "_Cancel", "Do this for all items", false, null, boxTitle).Result != ButtonResult.OK)
                {
                    return;
                }
            }

            // Set once the user ticks the checkbox on an error dialog. Later failures are then
            // skipped without asking.
            bool checkRetryAllItems = false;
            foreach (string target in targets)
            {
                try
                {
                    // Paths that are neither an existing file nor a directory are skipped
                    // silently, for example the second copy of a duplicate path.
                    if (File.Exists(target))
                    {
                        // Errors are reported by the system's own dialogs. Under the
                        // ThrowException option, a user cancel surfaces as an
                        // OperationCanceledException.
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(target, UIOption.OnlyErrorDialogs, recycleOption, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                    }
                    else if (Directory.Exists(target))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(target, UIOption.OnlyErrorDialogs, recycleOption, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancelling one item stops all remaining items. Items already deleted stay
                    // deleted.
                    return;
                }
                catch (Exception ex)
                {
                    if (checkRetryAllItems)
                    {
                        continue;
                    }

                    // Answering No or Cancel ends the loop even when the checkbox was ticked.
                    IDialogResult d = _dialogs.ShowErrorDialog($"Failed to delete {target}.\n{ex.Message}\nDo you want to continue?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Yes", "_Cancel", "Do this for all items", true);
                    if (d.Parameters.GetValue<bool>("CheckboxChecked"))
                    {
                        checkRetryAllItems = true;
                    }

                    if (d.Result != ButtonResult.OK)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first item's model is put on the data object, under the tree's item format, so
        /// dragging a multi-selection carries one object. Copy is the only effect offered.
        /// </summary>
        public override DragDropEffects InitializeDataObject(TreeListBox sourceControl, IDataObject dataObject, IEnumerable<object> items)
        {
            if (sourceControl == null)
            {
                throw new ArgumentNullException("sourceControl");
            }

            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.FirstOrDefault() is ShellObjectViewModel viewModel)
            {
                dataObject.SetData("QuaneniaSoftware.TreeListBox.Items", viewModel.Model);
            }

            return DragDropEffects.Copy;
        }

        /// <summary>
        /// Every shell view model may be dragged. Other items fall back to the base rule.
        /// </summary>
        public override bool GetIsDraggable(TreeListBox ownerControl, object item)
        {
            if (item is ShellObjectViewModel)
            {
                return true;
            }

            return base.GetIsDraggable(ownerControl, item);
        }

        /// <summary>
        /// Hands an existing file to explorer, wrapped in quotes so a path with spaces stays one
        /// argument. Blank or missing paths do nothing. Disposing the Process object releases its
        /// handle without ending the started program.
        /// </summary>
        private void ExecuteOpenInSystemShellCommand(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) { return; }

            if (File.Exists(path))
            {
                try
                {
                    using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                    {
                        p.StartInfo.FileName = "explorer";
                        p.StartInfo.Arguments = "\"" + path + "\"";
                        p.Start();
                    }
                }
                catch (Exception e)
                {
                    _dialogs.ShowErrorDialog("Unable to open file.\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Raises the node-created event first, so handlers can replace the shell object or set it
        /// to null.
        /// </summary>
        protected override ShellObjectViewModel CreateShellObjectViewModel(TreeListBox ownerControl, IShellObject shellObject)
        {
            var e = new TreeNodeCreatedEventArgs(shellObject);
            _explorer.RaiseNodeCreated(e);

            // A null result means no view model is made, and the node is left out.
            if (e.ShellObject is null)
                return null;

            // When a replacement arrives, it is also swapped into its parent's child list, found
            // through the replacement's own path. This happens only when that parent's children
            // are already loaded, so the model tree holds the replacement too.
            if (!ReferenceEquals(shellObject, e.ShellObject) && e.ShellObject?.FileSystemPath is string existingPath)
            {
                if (new FileSystemPath(existingPath).ParentPath is { } parentPath)
                {
                    if (_explorer.RootShellObject?.FindShellObject(parentPath) is { AreChildrenLoaded: true } parent)
                    {
                        // IndexOf returns -1 when the original is not among the parent's children,
                        // and the substitution is then skipped.
                        int pos = parent.Children.IndexOf(shellObject);
                        if (pos >= 0)
                            parent.Children[pos] = e.ShellObject;
                    }
                }
            }

            return base.CreateShellObjectViewModel(ownerControl, e.ShellObject);
        }

        /// <summary>
        /// Expands the folder first so the new file shows up, then picks a free name by putting a
        /// counter before the extension. Example: with notes.txt and notes-1.txt present, it
        /// creates notes-2.txt. Only existing files are checked. Any failure, including one from
        /// the template, is shown as an error dialog.
        /// </summary>
        private void CreateFileFromTemplate(ShellObjectViewModel parent, FileTemplate template)
        {
            try
            {
                var path = parent.Model.FileSystemPath;
                parent.IsExpanded = true;

                string file = null;
                int counter = 0;
                string name = template.DefaultFileName;
                string ext = Path.GetExtension(name);
                string raw = Path.GetFileNameWithoutExtension(name);

                while (true)
                {
                    file = Path.Combine(path, counter == 0 ? name : $"{raw}-{counter}{ext}");
                    if (!File.Exists(file))
                        break;

                    counter++;
                }
                template.Create(file);
            }
            catch (System.Exception e)
            {
                _dialogs.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Static, so it resolves the dialog service from the container instead of using the
        /// injected field.
        /// </summary>
        private static void OpenFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    // Starts explorer.exe from the Windows directory with the folder path as its
                    // argument.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe",
                        Arguments = folderPath,
                    });
                }
                else
                {
                    // A missing folder gets a plain message box rather than the dialog service.
                    MessageBox.Show(folderPath + " directory does not exist!", "Unable to open folder", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                var dialogs = ContainerLocator.Container.Resolve<ISystemDialogService>();
                dialogs.ShowErrorDialog(ex.Message);

                // The error is also logged under the Explorer category.
                AppLog.WriteError("Explorer", ex.Message);
            }
        }

        /// <summary>
        /// Keeps menus free of leading and doubled separators. Trailing separators are trimmed
        /// separately, and only for the System Menu.
        /// </summary>
        private static void AddSeparator(ItemsControl menu)
        {
            if (menu.Items.Count == 0)
                return;

            var last = menu.Items.OfType<object>().LastOrDefault();
            if (last is Separator)
                return;

            menu.Items.Add(new Separator());
        }

        /// <summary>
        /// Each icon is a 16 by 16 image, loaded by relative path from the resources of the
        /// MiveLia.Wpf assembly.
        /// </summary>
        private static Image GetImage(string name)
        {
            return new DynamicImage()
            {
                Width = 16,
                Height = 16,
                Source = Images.FromResource(name, "MiveLia.Wpf")
            };
        }

        /// <summary>
        /// Returns false for a path that exists as neither a file nor a directory, so the
        /// attributes are read only for existing paths.
        /// </summary>
        private static bool IsDirectory(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                return false;

            // get the file attributes for file or directory
            FileAttributes attr = File.GetAttributes(path);

            // detect whether its a directory or file
            return (attr & FileAttributes.Directory) == FileAttributes.Directory;
        }

        /// <summary>
        /// Mirrors IsDirectory: false for a missing path, and true only for an existing path that
        /// is not a directory.
        /// </summary>
        private static bool IsFile(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                return false;

            // get the file attributes for file or directory
            FileAttributes attr = File.GetAttributes(path);

            // detect whether its a directory or file
            return (attr & FileAttributes.Directory) != FileAttributes.Directory;
        }
    }
}
