/*
 * Opens a folder picker from a string property editor's button. The chosen folder is written back
 * into the edited object's property through reflection, wrapped in a new FileSystemPath.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using QuaneniaSoftware.Windows.Input;
using Brirotra;
using System.IO;
using System.Windows;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class BrowseFolderEditor : ExtendedStringPropertyEditor
{
    public BrowseFolderEditor()
    {
        ButtonCommand = new DelegateCommand<object>(BrowseFolder);
    }

    void BrowseFolder(object args)
    {
        string name;
        object target;

        if (args is IPropertyModel propertyModel && propertyModel.Value is FileSystemPath)
        {
            name = propertyModel.Name;
            target = propertyModel.Target;
        }
        else
        {
            return;
        }

        var propertyInfo = target.GetType().GetProperty(name);
        // The property must exist on the target's runtime type and be declared exactly as
        // FileSystemPath, or the click does nothing.
        if (propertyInfo == null || propertyInfo.PropertyType != typeof(FileSystemPath))
        {
            return;
        }

        var openFileDialog = new Microsoft.Win32.OpenFolderDialog
        {
            Multiselect = false,
        };

        // Cancelling the dialog, or picking a folder that does not exist when checked, leaves the
        // property unchanged.
        if (openFileDialog.ShowDialog() == true && Directory.Exists(openFileDialog.FolderName))
        {
            propertyInfo.SetValue(target, new FileSystemPath(openFileDialog.FolderName));
        }
    }
}
