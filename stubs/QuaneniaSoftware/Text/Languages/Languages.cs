// Stand-in for the JSON, XML, C# and .NET language add-ons of the suite and its language definition loader: the language objects the editor module registers, no lexing or parsing of their own.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using QuaneniaSoftware.Text.Languages.DotNet.Reflection;

namespace QuaneniaSoftware.Text.Implementation
{
    /// <summary>
    /// Loads a language from a language definition (.langdef) file.
    /// </summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        /// <summary>
        /// Reads the language key of the definition's root element.
        /// </summary>
        public ISyntaxLanguage LoadFromStream(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            return new SyntaxLanguage((string)root?.Attribute("LanguageKey") ?? "PlainText");
        }
    }
}

namespace QuaneniaSoftware.Text.Languages.JavaScript.Implementation
{
    /// <summary>
    /// The JSON language.
    /// </summary>
    public class JsonSyntaxLanguage : QuaneniaSoftware.Text.Implementation.SyntaxLanguage
    {
        public JsonSyntaxLanguage() : base("Json")
        {
        }
    }
}

namespace QuaneniaSoftware.Text.Languages.Xml
{
    /// <summary>
    /// Resolves the XML schemas that an XML document refers to.
    /// </summary>
    public class XmlSchemaResolver
    {
    }

}

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
    /// <summary>
    /// The results of an XML parse.
    /// </summary>
    public interface IXmlParseData : QuaneniaSoftware.Text.Parsing.IParseData
    {
    }

    /// <summary>
    /// The XML language.
    /// </summary>
    public class XmlSyntaxLanguage : QuaneniaSoftware.Text.Implementation.SyntaxLanguage
    {
        public XmlSyntaxLanguage() : base("Xml")
        {
        }

        public void RegisterXmlSchemaResolver(XmlSchemaResolver resolver) => RegisterService(resolver);
    }
}

namespace QuaneniaSoftware.Text.Languages.DotNet
{
    /// <summary>
    /// The results of a .NET language parse.
    /// </summary>
    public interface IDotNetParseData : QuaneniaSoftware.Text.Parsing.IParseData
    {
    }
}

namespace QuaneniaSoftware.Text.Languages.DotNet.Reflection
{
    /// <summary>
    /// A cache of reflected assemblies.
    /// </summary>
    public interface IAssemblyRepository
    {
        void PruneCache();
    }

    /// <summary>
    /// Holds the assembly repository the application uses.
    /// </summary>
    public static class AmbientAssemblyRepositoryProvider
    {
        public static IAssemblyRepository Repository { get; set; }
    }
}

namespace QuaneniaSoftware.Text.Languages.DotNet.Reflection.Implementation
{
    /// <summary>
    /// An assembly repository whose cache lies in a folder.
    /// </summary>
    public class FileBasedAssemblyRepository : IAssemblyRepository
    {
        public FileBasedAssemblyRepository(string cachePath)
        {
            CachePath = cachePath;
        }

        public string CachePath { get; }

        public void PruneCache()
        {
        }
    }
}

namespace QuaneniaSoftware.Text.Languages.CSharp.Implementation
{
    /// <summary>
    /// A project of C# code and the assemblies it references.
    /// </summary>
    public class CSharpProjectAssembly
    {
        public CSharpProjectAssembly(string name)
        {
            Name = name;
        }

        public IList<Assembly> AssemblyReferences { get; } = new List<Assembly>();

        public string Name { get; }
    }

    /// <summary>
    /// The C# language.
    /// </summary>
    public class CSharpSyntaxLanguage : QuaneniaSoftware.Text.Implementation.SyntaxLanguage
    {
        public CSharpSyntaxLanguage() : base("CSharp")
        {
        }

        public void RegisterProjectAssembly(CSharpProjectAssembly projectAssembly) => RegisterService(projectAssembly);
    }
}
