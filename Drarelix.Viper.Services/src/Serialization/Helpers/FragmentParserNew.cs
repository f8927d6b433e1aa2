using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Drarelix.Viper.Model;
using Language = Drarelix.Viper.Language;

namespace Drarelix.Viper.Services.Serialization.Helpers
{
	static class FragmentParserNew
	{
		public static async Task GenerateTemplateFileAsync(Stream stream, CodeFragmentRef fragmentRef, string mainMethod)
		{
			var text =
@"#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN """ + fragmentRef.Name + @"""

static inline void " + mainMethod + @"(const float* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		*(output++) = *(input++);
}

#pragma DRARELIX_FRAGMENT_END";

			await using var writer = new StreamWriter(stream, Encoding.UTF8);
			await writer.WriteAsync(text);
		}

		public static CodeFragmentRef ParseFragmentRef(UnitId? unitId, string key)
		{
			var match = Regex.Match(key, @"^/?(?<unit>\[.+\])(?<key>.+)$");
			if (match.Success)
			{
				unitId = new UnitId(match.Groups["unit"].Value.Trim('[', ']'));
				key = match.Groups["key"].Value;
			}

			var i = key.LastIndexOf(':');
			if (key.Contains('[') || i <= 1)
				throw new FormatException("Badly formatted fragment id.");

			var path = new Brirotra.FileSystemPath(key[..i]);
			var name = key[(i + 1)..];

			return new CodeFragmentRef(unitId, path, name);
		}
	}
}
