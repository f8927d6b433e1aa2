/*
 * Translates the ImValueType enum into byte sizes, short names, readable names, C type names and
 * .NET types, and parses short names and .NET types back. The four enum-to-name and enum-to-type
 * switches throw ArgumentException for a member they do not list. The parsers are tolerant of
 * aliases and case, but the .NET-type mapping cannot tell the scaled types from the plain signed
 * integers.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Object;

public static class ValueTypeExtension
{
	/// <summary>
	/// The size in bytes of this value type.
	/// </summary>
	public static int ByteSize(this ImValueType type) => (int)type & 0x0F;

	/// <summary>
	/// Built once in the static initializer from every member except the one valued 0; because
	/// GetShortName throws for unlisted members, adding an enum member without a short name makes
	/// the whole class fail to initialize.
	/// </summary>
	public static string[] ShortNames = Enum.GetValues(typeof(ImValueType)).Cast<ImValueType>().Where(x => x != 0).Select(GetShortName).ToArray();

	// Maps type name to type
	public static bool TryParseShortName(this string type, out ImValueType result)
	{
		// Matching ignores case, and a leading "system." is stripped so .NET names such as
		// System.Int32 or System.Single also parse; a null string matches no case and returns
		// false.
		string tLower = type?.ToLowerInvariant();
		if(tLower != null && tLower.StartsWith("system."))
		{
			tLower = tLower["system.".Length..];
		}
		// special cases for when it's fixed point types
		switch(tLower)
		{
			case "q7": result = ImValueType.Q7; return true;
			case "q15": result = ImValueType.Q15; return true;
			case "q31": result = ImValueType.Q31; return true;
			case "d8": result = ImValueType.D8; return true;
			case "d16": result = ImValueType.D16; return true;
			case "d32": result = ImValueType.D32; return true;
			case "f32":
			case "single":
			case "float":
			case "float32": result = ImValueType.Float32; return true;
			case "f64":
			case "double":
			case "float64": result = ImValueType.Float64; return true;
			case "i8":
			case "s8":
			case "sbyte":
			case "int8": result = ImValueType.Int8; return true;
			case "u8":
			case "ubyte":
			case "uint8":
			case "byte": result = ImValueType.UInt8; return true;
			case "i16":
			case "s16":
			case "short":
			case "int16": result = ImValueType.Int16; return true;
			case "u16":
			case "ushort":
			case "uint16": result = ImValueType.UInt16; return true;
			case "i32":
			case "s32":
			case "int":
			case "int32": result = ImValueType.Int32; return true;
			case "u32":
			case "uint32":
			case "uint": result = ImValueType.UInt32; return true;
			case "i64":
			case "s64":
			case "int64":
			case "long": result = ImValueType.Int64; return true;
			case "u64":
			case "uint64":
			case "ulong": result = ImValueType.UInt64; return true;
			case "bool": result = ImValueType.Bool; return true;
			case "string": result = ImValueType.String; return true;
			// "void" parses successfully to None, the same value a failed parse leaves in result,
			// so callers must check the returned bool to tell them apart.
			case "void": result = ImValueType.None; return true;
		}
		result = ImValueType.None;
		return false;
	}

	/// <summary>
	/// Every short name returned here is also accepted by TryParseShortName and maps back to the
	/// same member, so short names round-trip.
	/// </summary>
	public static string GetShortName(this ImValueType type)
	{
		return type switch
		{
			ImValueType.None => "void",
			ImValueType.Float32 => "f32",
			ImValueType.Float64 => "f64",
			ImValueType.Int8 => "s8",
			ImValueType.Int16 => "s16",
			ImValueType.Int32 => "s32",
			ImValueType.Int64 => "s64",
			ImValueType.UInt8 => "u8",
			ImValueType.UInt16 => "u16",
			ImValueType.UInt32 => "u32",
			ImValueType.UInt64 => "u64",
			ImValueType.Q7 => "q7",
			ImValueType.Q15 => "q15",
			ImValueType.Q31 => "q31",
			ImValueType.D8 => "d8",
			ImValueType.D16 => "d16",
			ImValueType.D32 => "d32",
			ImValueType.Bool => "bool",
			ImValueType.String => "string",
			_ => throw new ArgumentException()
		};
	}

	/// <summary>
	/// The fixed and scaled types are described only by their bit width.
	/// </summary>
	public static string GetLongName(this ImValueType type)
		=> type switch
		{
			ImValueType.None => "void",
			ImValueType.Float32 => "float (32 bit)",
			ImValueType.Float64 => "double (64 bit)",
			ImValueType.Int8 => "sbyte (8 bit)",
			ImValueType.Int16 => "short (16 bit)",
			ImValueType.Int32 => "int (32 bit)",
			ImValueType.Int64 => "long (64 bit)",
			ImValueType.UInt8 => "byte (8 bit)",
			ImValueType.UInt16 => "ushort (16 bit)",
			ImValueType.UInt32 => "uint (32 bit)",
			ImValueType.UInt64 => "ulong (64 bit)",
			ImValueType.Q7 => "fixed (8 bit)",
			ImValueType.Q15 => "fixed (16 bit)",
			ImValueType.Q31 => "fixed (32 bit)",
			ImValueType.D8 => "scaled (8 bit)",
			ImValueType.D16 => "scaled (16 bit)",
			ImValueType.D32 => "scaled (32 bit)",
			ImValueType.String => "string",
			ImValueType.Bool => "boolean",
			_ => throw new ArgumentException()
		};

	/// <summary>
	/// The scaled types share the C storage types of the signed integers of equal width, and 64-bit
	/// floats are emitted as float64_t rather than double.
	/// </summary>
	public static string GetCType(this ImValueType type) => type switch
	{
		ImValueType.None => "void",
		ImValueType.Float32 => "float",
		ImValueType.Float64 => "float64_t",
		ImValueType.Int8 or ImValueType.D8 => "int8_t",
		ImValueType.UInt8 => "uint8_t",
		ImValueType.Int16 or ImValueType.D16 => "int16_t",
		ImValueType.UInt16 => "uint16_t",
		ImValueType.Int32 or ImValueType.D32 => "int32_t",
		ImValueType.UInt32 => "uint32_t",
		ImValueType.Q7 => "q7_t",
		ImValueType.Q15 => "q15_t",
		ImValueType.Q31 => "q31_t",
		ImValueType.Int64 => "int64_t",
		ImValueType.UInt64 => "uint64_t",
		ImValueType.Bool => "bool",
		ImValueType.String => "char *",
		_ => throw new ArgumentException()
	};

	/// <summary>
	/// The scaled types map to the same .NET integer types as the signed integers, while the
	/// fixed-point types map to the Q7, Q15 and Q31 wrapper structs.
	/// </summary>
	public static Type GetCliType(this ImValueType type)
	{
		return type switch
		{
			ImValueType.None => typeof(void),
			ImValueType.Float32	=> typeof(float),
			ImValueType.Float64	=> typeof(double),
			ImValueType.Int8 => typeof(sbyte),
			ImValueType.Int16 => typeof(short),
			ImValueType.Int32 => typeof(int),
			ImValueType.Int64 => typeof(long),
			ImValueType.UInt8 => typeof(byte),
			ImValueType.UInt16	=> typeof(ushort),
			ImValueType.UInt32 => typeof(uint),
			ImValueType.UInt64 => typeof(ulong),
			ImValueType.Bool => typeof(bool),
			ImValueType.String => typeof(string),
			ImValueType.Q7 => typeof(Q7),
			ImValueType.Q15 => typeof(Q15),
			ImValueType.Q31 => typeof(Q31),
			ImValueType.D8 => typeof(sbyte),
			ImValueType.D16 => typeof(short),
			ImValueType.D32 => typeof(int),
			_ => throw new ArgumentException()
		};
	}

	/// <summary>
	/// Reverses GetCliType only where it can: sbyte, short and int always give the signed integer
	/// members, never the scaled ones, and any type not listed, such as char or decimal, throws
	/// ArgumentException.
	/// </summary>
	public static ImValueType ConvertToValueType(this System.Type type)
	{
		if (type == typeof(float))
		{
			return ImValueType.Float32;
		}

		if (type == typeof(double))
		{
			return ImValueType.Float64;
		}

		if (type == typeof(sbyte))
		{
			return ImValueType.Int8;
		}

		if (type == typeof(short))
		{
			return ImValueType.Int16;
		}

		if (type == typeof(int))
		{
			return ImValueType.Int32;
		}

		if (type == typeof(long))
		{
			return ImValueType.Int64;
		}

		if (type == typeof(byte))
		{
			return ImValueType.UInt8;
		}

		if (type == typeof(ushort))
		{
			return ImValueType.UInt16;
		}

		if (type == typeof(uint))
		{
			return ImValueType.UInt32;
		}

		if (type == typeof(ulong))
		{
			return ImValueType.UInt64;
		}

		if (type == typeof(Q7))
		{
			return ImValueType.Q7;
		}

		if (type == typeof(Q15))
		{
			return ImValueType.Q15;
		}

		if (type == typeof(Q31))
		{
			return ImValueType.Q31;
		}

		if (type == typeof(void))
		{
			return ImValueType.None;
		}

		if (type == typeof(bool))
		{
			return ImValueType.Bool;
		}

		if (type == typeof(string))
		{
			return ImValueType.String;
		}

		throw new ArgumentException();
	}

}
