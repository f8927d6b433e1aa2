/*
 * String helpers for reading serialized data: removing common indentation from code text, and
 * turning attribute strings into numbers, flags, GUIDs, enums, shapes, typed arrays and call
 * signatures. Most parsers report bad input with null or a default value, while language names,
 * call signatures and malformed base64 throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object;
using Language = Drarelix.Viper.Language;

namespace Drarelix.Viper.Services.Serialization.Helpers
{
	static class StringExtensions
	{
		/// <summary>
		/// Strips the smallest leading-whitespace count shared by all non-blank lines, with tabs
		/// and spaces each counting as one character. For example, "    a\n      b" gives shortest
		/// 4 and returns "a\n  b".
		/// </summary>
		public static string TrimCode(this string text)
		{
			text = text.Replace("\r", "");
			var shortest = int.MaxValue;
			var lines = text.Split('\n');

			foreach (var line in lines)
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				// The loop stops at the first non-whitespace character, which a non-blank line
				// always has, so line[i] stays in range even while shortest is still int.MaxValue.
				for (var i = 0; i < shortest; ++i)
				{
					if (!char.IsWhiteSpace(line[i]))
					{
						shortest = i;
						break;
					}
				}
			}

			var builder = new StringBuilder();
			foreach (var line in lines)
			{
				// Blank lines keep their place as empty lines. If every line is blank, shortest
				// stays int.MaxValue, only newlines are appended, and the final trim returns an
				// empty string.
				if (string.IsNullOrWhiteSpace(line))
					builder.Append("\n");
				else
					builder.Append(line[shortest..] + "\n");
			}

			// TrimEnd drops trailing blank lines and whitespace, and TrimStart('\n') removes
			// leading blank lines without touching the first line's remaining indentation.
			return builder.ToString().TrimEnd().TrimStart('\n');
		}

		public static double? ParseDouble(this string text)
			=> double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

		public static int? ParseInteger(this string text)
			=> Int32.TryParse(text, out var value) ? value : null;

		public static Guid? ParseGuid(this string text)
			=> Guid.TryParse(text, out var value) ? value : null;

		public static bool? ParseBoolean(this string text)
			=> text.ToLower() switch
			{
				"yes" or "on" or "true" or "1" => true,
				"no" or "off" or "false" or "0" => false,
				_ => bool.TryParse(text, out var value) ? value : null,
			};

		public static Shape ParseShape(this string text)
		{
			// The TryParse result is ignored, so unparseable text returns whatever TryParse leaves
			// in the out parameter.
			Shape.TryParse(text, out var value);
			return value;
		}

		public static ImValueType? ParseImValueType(this string text)
			=> ValueTypeExtension.TryParseShortName(text, out var value) ? value : null;

		public static T ParseEnum<T>(this string text)
			where T : Enum
			=> Enum.TryParse(typeof(T), text, out var value) ? (T)value : default;

		public static Array ParseBase64(this string text, ImValueType valueType, Shape shape)
		{
			var array = shape.EmptyArray(valueType.GetCliType());

			var bytes = Convert.FromBase64String(text);
			// The decoded bytes are copied raw into the array built from shape and element type;
			// more bytes than that array holds make BlockCopy throw.
			Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);

			return array;
		}

		public static ParameterValueType? ParseParameterValueType(this string text)
			=> text switch
			{
				"Unknown" => ParameterValueType.Unknown,
				"Tensor" => ParameterValueType.Tensor,
				"Integer" => ParameterValueType.Integer,
				"Real" => ParameterValueType.Real,
				"Boolean" => ParameterValueType.Boolean,
				"Shape" => ParameterValueType.Shape,
				"String" => ParameterValueType.String,
				"FileReference" => ParameterValueType.FileReference,
				"DirectoryReference" => ParameterValueType.DirectoryReference,
				"Regularizer" => ParameterValueType.Regularizer,
				_ => null
			};

		public static Language ParseFunctionLanguage(this string text)
			=> text.ToLower() switch
			{
				"c" => Language.C,
				"python" => Language.Python,
				_ => throw new ArgumentException("Language must be 'C' or 'Python'"),
			};

		public static FunctionUnitFileCallSignature ParseFunctionUnitFileCallSignature(this string text)
		{
			// The pattern takes an optional dotted class prefix, a function name and at least one
			// comma-separated parameter, so "run()" fails. For example, "pkg.mod.run(x, out=y)"
			// yields class "pkg.mod", function "run", and parameters "x" and "out=y".
			var match = Regex.Match(text, "^((?<class>[a-zA-Z0-9_.]+)\\.)?(?<function>[a-zA-Z0-9_]+)\\(\\s?(?<param>[a-zA-Z0-9_=\\s]+)(\\s?,\\s?(?<param>[a-zA-Z0-9_=\\s]+))*\\s?\\)$", RegexOptions.ExplicitCapture);
			if (!match.Success)
				throw new FormatException($"Failed to parse call: {text}");

			var functionName = match.Groups["function"].Value;
			var parameters = match.Groups["param"].Captures.Select(x => x.Value);
			// When no prefix matched, the group's Value is an empty string, not null.
			var classPath = match.Groups["class"]?.Value;

			var alias = new List<FunctionUnitAliasParameter>();

			foreach (var parameter in parameters)
			{
				// For "out=y" the part after '=' is passed first and the part before it second. A
				// lone name gets null as the second argument, and more than one '=' throws.
				var items = parameter.Split('=').Select(x => x.Trim()).ToArray();
				if (items.Length == 1)
				{
					alias.Add(new FunctionUnitAliasParameter(items[0], null));
				}
				else if (items.Length == 2)
				{
					alias.Add(new FunctionUnitAliasParameter(items[1], items[0]));
				}
				else
				{
					throw new FormatException("Invalid token");
				}
			}

			return new FunctionUnitFileCallSignature(functionName, classPath, alias.ToImmutableArray());
		}
	}
}
