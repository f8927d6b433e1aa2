using System.Reflection;

#pragma warning disable SA1633

[assembly: AssemblyMetadata("Serviceable", "True")]
[assembly: AssemblyMetadata("PackageProjectUrl", "https://www.vendor.example/tools")]
#pragma warning restore SA1633
