// Stand-in for the suite's xaml namespace URIs.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/shared", "QuaneniaSoftware.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/editors", "QuaneniaSoftware.Windows.Controls.Editors")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/grids", "QuaneniaSoftware.Windows.Controls.Grids")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/grids", "QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/shell", "QuaneniaSoftware.Windows.Controls.Shell")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/syntaxeditor", "QuaneniaSoftware.Windows.Controls.SyntaxEditor")]
