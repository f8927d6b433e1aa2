/*
 * Reads enum values from JSON without failing on unknown input. A string is matched to a member
 * name ignoring case, and an integer is accepted only if it is a defined value; anything else
 * falls back. For a plain enum the fallback is a member named Unknown, or else the first declared
 * member. For a nullable enum the fallback is null.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace MiveLia.Modules.NatrixCloud.Api.JsonConverters;

public class TolerantEnumConverter : Newtonsoft.Json.JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // don't forget handle nullable too
        return (IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType).IsEnum;
    }

    public override object ReadJson(JsonReader reader, Type objectType,
        object existingValue, JsonSerializer serializer)
    {

        var isNullable = IsNullableType(objectType);
        var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
        var names = Enum.GetNames(enumType);

        if (reader.TokenType == JsonToken.String)
        {
            string enumText = reader.Value.ToString();

            if (!string.IsNullOrEmpty(enumText))
            {
                var match = names.Where(n => string.Equals(n, enumText,
                    StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (match != null)
                    return Enum.Parse(enumType, match);
            }
        }
        else if (reader.TokenType == JsonToken.Integer)
        {
            // An integer such as 1 is accepted only if some member has that value; otherwise
            // control falls through to the fallback below.
            int enumVal = Convert.ToInt32(reader.Value);
            if (((int[])Enum.GetValues(enumType)).Contains(enumVal))
                return Enum.Parse(enumType, enumVal.ToString());
        }

        // Example with BlobStatus: "uploaded" matches Uploaded. "pending" matches nothing, and
        // since there is no Unknown member, the result is Created, the first name.
        if (!isNullable)
        {
            var match = names.Where(n => string.Equals(n, "Unknown",
                        StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (match == null)
                match = names.First();
            return Enum.Parse(enumType, match);
        }

        return null;
    }

    /// <summary>
    /// Writes the member name as a string, which ReadJson accepts back in any letter case.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }

    bool IsNullableType(Type t)
    {
        return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
}
