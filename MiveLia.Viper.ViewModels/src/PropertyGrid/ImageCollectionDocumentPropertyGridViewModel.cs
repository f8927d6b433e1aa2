/*
 * Presents the settings of an image collection document in a property grid. Each editable value is
 * a two-way binding that reads from the node stream. A value set through its property is
 * dispatched as a message carrying key.DocumentId instead of being kept here. The file type uses
 * the generic enum combo box, and the camera choice and camera settings are child editors built by
 * the supplied factories.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class ImageCollectionDocumentPropertyGridViewModel : PropertyGridViewModel
{
    private readonly IReactiveTwoWayBinding<Brirotra.FileSystemPath> _targetFolder;
    private readonly IReactiveTwoWayBinding<String?> _fileNameTemplate;
    private readonly IReactiveTwoWayBinding<Boolean> _burstMode;

    public ImageCollectionDocumentPropertyGridViewModel(
        PropertyGridKey.ImageCollection key,
        IObservable<Node.ImageCollection> node,
        Func<CameraSelectionEditorViewModel> createCameraSelectionEditorViewModel,
        Func<CameraSettingsEditorViewModel> createCameraSettingsEditorViewModel,
        Action<Message> dispatch)
        : base(key)
    {
        _targetFolder = CreateTwoWayBinding(
            node.Select(n => n.TargetFolder),
            p => dispatch(new Message.SetImageCollectionDocumentTargetFolder(key.DocumentId, p, true)));

        _fileNameTemplate = CreateTwoWayBinding(
            node.Select(n => n.FileNameTemplate),
            s => dispatch(new Message.SetImageCollectionDocumentFileNameTemplate(key.DocumentId, s, true)));

        _burstMode = CreateTwoWayBinding(
            node.Select(n => n.BurstMode),
            b => dispatch(new Message.SetImageCollectionCameraBurstMode(key.DocumentId, b, true)));

        // The enum type for the combo box is taken from n.FileType. The editor therefore lists
        // every value of that type and casts the chosen one back before the message is dispatched.
        FileType = AddChildViewModel(() => EnumComboBoxEditorViewModel.Create(
            node.Select(n => n.FileType),
            t => dispatch(new Message.SetImageCollectionDocumentFileType(key.DocumentId, t, true))));

        CameraSelection = AddChildViewModel(createCameraSelectionEditorViewModel);
        CameraSettings = AddChildViewModel(createCameraSettingsEditorViewModel);
    }

    /// <summary>
    /// The Editor attribute has the grid edit this property with BrowseFolderEditor in place of its
    /// default editor.
    /// </summary>
    [Category("File")]
    [DisplayName("Target folder")]
    [Editor(typeof(BrowseFolderEditor), typeof(QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public Brirotra.FileSystemPath TargetFolder
    {
        get => _targetFolder.Value;
        set => _targetFolder.Value = value;
    }

    /// <summary>
    /// The user-facing description states that {0} receives an index and {1} the current DateTime
    /// when the template is applied.
    /// </summary>
    [Category("File")]
    [DisplayName("Filename template")]
    [Description(
        "Composite format string used to save new images, will apply two variables, an indexer and current DateTime:\r\n" +
        "   {0} - Indexer\r\n" +
        "   {1} - DateTime\r\n" +
        "Example:\r\n" +
        "   Image {0} {1:yyyy-MM-dd--HH-mm-ss}\r\n" +
        "(https://learn.microsoft.com/en-us/dotnet/standard/base-types/composite-formatting)"
        )]
    public String? FileNameTemplate
    {
        get => _fileNameTemplate.Value;
        set => _fileNameTemplate.Value = value;
    }

    [Category("File")]
    [DisplayName("File type")]
    public EnumComboBoxEditorViewModel FileType { get; set; }

    [Category("Camera")]
    [DisplayName("Camera")]
    public CameraSelectionEditorViewModel CameraSelection { get; }

    [Category("Camera")]
    [DisplayName("Resolution")]
    public CameraSettingsEditorViewModel CameraSettings { get; }

    [Category("Camera")]
    [DisplayName("Burst mode")]
    [Description("Enabling burst mode allows you to capture one image per second.")]
    public Boolean BurstMode
    {
        get => _burstMode.Value;
        set => _burstMode.Value = value;
    }
}
