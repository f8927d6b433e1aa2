/*
 * Opens a read stream for a resource named by a pack URI whose authority starts with
 * "application". The path after ";component/" is looked up in the loaded assembly named before the
 * semicolon in the first path segment; if that assembly is not found or yields no stream, the
 * calling assembly is searched instead. URIs of any other scheme or authority return null.
 */
using Drarelix.Viper.Infrastructure.FileSystem;
using System;
using System.IO;
using System.Reflection;

namespace MiveLia.Modules.ViperProject
{
	public static class ResourceHelper
	{
		public static Stream LoadResourceFromUri(Uri uri)
		{
			Stream stream = null;

			if (uri.Authority.StartsWith("application") && uri.Scheme == "pack")
			{
				var uriString = uri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
				int pos = uriString.IndexOf(";component/");

				if (pos == -1)
				{
					pos = 0;
				}
				else
				{
					// Skips the 11 characters of ";component/", so for the path
					// Foo;component/a.xaml, pos moves from 3 to 14, leaving a.xaml.
					pos += 11;
				}

				if (uri.Segments.Length > 1 && uri.Segments[0] == "/" && uri.Segments[1].EndsWith(";component/"))
				{
					var splitPos = uri.Segments[1].IndexOf(";");

					if (splitPos > 0)
					{
						var assemblyName = uri.Segments[1].Substring(0, splitPos);
						var asmArray = AppDomain.CurrentDomain.GetAssemblies();
						foreach (var asm in asmArray)
						{
							if (asm.GetName().Name == assemblyName)
							{
								stream = GetAssemblyResourceStream(asm, uriString.Substring(pos));
								break;
							}
						}
					}
				}

				if (stream == null)
				{
					stream = GetAssemblyResourceStream(Assembly.GetCallingAssembly(), uriString.Substring(pos));
				}
			}

			return stream;
		}

		public static Stream GetAssemblyResourceStream(Assembly asm, string path)
		{
			return new AssemblyFileSystem(asm, asm.GetName().Name).AccessFile(new Brirotra.FileSystemPath(path)).OpenForRead();
		}
	}
}
