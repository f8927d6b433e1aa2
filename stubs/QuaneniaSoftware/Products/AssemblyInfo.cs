// Stand-in for QuaneniaSoftware.Products.AssemblyInfo (the suite's product information). It describes an assembly's licence kind and holds no key.
namespace QuaneniaSoftware.Products
{
    /// <summary>
    /// The licence kinds under which an assembly is distributed.
    /// </summary>
    public enum AssemblyLicenseType
    {
        QuaneniaSyntaxEditorRuntime,
    }

    /// <summary>
    /// The platforms for which an assembly is distributed.
    /// </summary>
    public enum AssemblyPlatform
    {
        Wpf,
    }

    /// <summary>
    /// Additional information about an assembly of the suite.
    /// </summary>
    public abstract class AssemblyInfo
    {
        public abstract AssemblyLicenseType LicenseType { get; }

        public abstract AssemblyPlatform Platform { get; }

        public abstract string ProductCode { get; }

        public abstract int ProductId { get; }
    }
}
