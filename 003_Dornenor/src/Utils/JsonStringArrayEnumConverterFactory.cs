/*
 * Lets System.Text.Json pick the string-array converter for enums marked with FlagsAttribute. It
 * builds one JsonStringArrayEnumConverter closed over each such type, and leaves non-flag enums
 * and all other types to other converters.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Dornenor.Utils;

public class JsonStringArrayEnumConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        if (typeToConvert == null)
        {
            return false;
        }

        return typeToConvert.IsEnum && typeToConvert.IsDefined(typeof(FlagsAttribute), inherit: false);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        return (JsonConverter)Activator.CreateInstance(typeof(JsonStringArrayEnumConverter<>).MakeGenericType(new Type[] { typeToConvert }));
    }
}
