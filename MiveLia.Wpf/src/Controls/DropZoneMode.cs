/*
 * The two drop zone modes, Folder and File.
 */
namespace MiveLia.Wpf.Controls;

public enum DropZoneMode
{
    Folder,
    File
}
