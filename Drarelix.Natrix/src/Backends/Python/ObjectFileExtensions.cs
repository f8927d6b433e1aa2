/*
 * Extension methods that write an ObjectFile as Python source by passing it, a project name and
 * options to a PyWriter, either on a given TextWriter or on a file that is overwritten.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Backends.Python;

public static class ObjectFileExtensions
{
	public static void WritePyFile(this ObjectFile objectFile, string filePath, string projectName = "Model", PyOptions options = null)
	{
		using StreamWriter target = new StreamWriter(filePath, false, Default.Encoding);
		// Since projectName defaults to "Model", the file name is used only when a caller passes
		// null explicitly.
		WritePyFile(objectFile, target, projectName ?? Path.GetFileName(filePath), options);
	}

	public static void WritePyFile(this ObjectFile objectFile, TextWriter target, string projectName, PyOptions options = null)
	{
		using PyWriter writer = new PyWriter(target, objectFile, options);
		writer.WritePyFile(projectName);
	}
}
