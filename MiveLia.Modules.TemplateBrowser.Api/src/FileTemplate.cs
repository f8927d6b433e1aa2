/*
 * Mutable description of a new-file template whose Create delegate receives the target path to
 * produce the file.
 */
using System.Windows.Media;

namespace MiveLia.Modules.TemplateBrowser.Api;

public class FileTemplate
{
    public string Name { get; set; }

    public ImageSource Icon { get; set; }

    public string Description { get; set; }

    public string DisplayPath { get; set; }

    public string DefaultFileName { get; set; }

    public FileTemplateCreateItem Create { get; set; }
}
