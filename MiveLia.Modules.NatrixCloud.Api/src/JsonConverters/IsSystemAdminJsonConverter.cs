/*
 * Converts a user's group string into a bool while reading JSON. Both sides are compared after
 * ToLower, so "Admin" and "admin" both give true, and "user" gives false. Any other value, a null
 * token, or a target type other than bool throws FormatException. Writing is not supported.
 */
using System;
using Newtonsoft.Json;

namespace MiveLia.Modules.NatrixCloud.Api.JsonConverters;

public class IsSystemAdminJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (objectType != typeof(bool))
        {
            throw new FormatException();
        }

        switch (reader.Value?.ToString().ToLower())
        {
            case "admin":
                return true;
            case "user":
                return false;
            default:
                throw new FormatException($"Invalid token {reader.Value}");
        }
    }

    public override bool CanConvert(Type objectType)
    {
        return true;
    }
}
