/*
 * Converts a flags enum to and from a JSON array of strings, such as ["A","B"]. The constructor
 * builds two lookup tables once from the enum's members. Read ORs together the values of the
 * strings it recognises. Write emits the kept string of each member whose bits are all set in the
 * value. A member's EnumMember value, when present, is the string written; Read accepts both that
 * value and the plain member name.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;

namespace Dornenor.Utils;

public class JsonStringArrayEnumConverter<TEnum> : JsonConverter<TEnum> where TEnum : struct, Enum
{
    /// <summary>
    /// Holds one string per distinct value, taken from the first name met for it; Write walks these
    /// keys.
    /// </summary>
    private Dictionary<TEnum, string> EnumToString { get; } = new();
    private Dictionary<string, TEnum> StringToEnum { get; } = new();

    private Array EnumValues { get; }

    public JsonStringArrayEnumConverter()
    {
        Type tEnum = typeof(TEnum);

        EnumValues = Enum.GetValues(tEnum);

        foreach (TEnum value in EnumValues)
        {
            EnumMemberAttribute memberAttribute = tEnum.GetMember(value.ToString())[0]
                                                      .GetCustomAttributes(typeof(EnumMemberAttribute), false)
                                                      .Cast<EnumMemberAttribute>()
                                                      .FirstOrDefault();

            // Members sharing one value are listed once per name but read as the same name, so
            // the first entry is kept; an EnumMember value equal to another member's name throws.
            StringToEnum.TryAdd(value.ToString(), value);

            if (memberAttribute?.Value != null)
            {
                EnumToString.TryAdd(value, memberAttribute.Value);
                StringToEnum.Add(memberAttribute.Value, value);
            }
            else
            {
                EnumToString.TryAdd(value, value.ToString());
            }
        }
    }

    public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                // A JSON null reads as the zero value instead of failing.
                return default(TEnum);

            case JsonTokenType.StartArray:
            {
                var value = default(TEnum);

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    var enumString = reader.GetString();

                    // Strings missing from the table are skipped, so ["A","Other"] reads as A.
                    if (StringToEnum.TryGetValue(enumString, out TEnum res))
                    {
                        value = Join(value, res);
                    }
                }

                return value;
            }

            default:
                // A bare number or a single string is rejected here, because only an array or null
                // is accepted.
                throw new JsonException();
        }
    }

    public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();

        // Each value once, under the name kept for it: members that share a value are one entry.
        foreach (TEnum opt in this.EnumToString.Keys)
        {
            if (value.HasFlag(opt))
            {
                // Every value passes HasFlag for zero, so the zero member is written only when the
                // value itself is zero. With None=0, A=1 and B=2, the value 3 writes "A","B" and
                // the value 0 writes "None".
                if (!opt.Equals(default(TEnum)) || value.Equals(opt))
                {
                    writer.WriteStringValue(this.EnumToString[opt]);
                }
            }
        }

        writer.WriteEndArray();
    }

    private static TEnum Join(TEnum a, TEnum b)
    {
        // Signed underlying types are combined as Int64, which keeps negative values intact. ulong
        // takes its own path because values above long.MaxValue would overflow Convert.ToInt64.
        // For example, 1 | 4 gives 5.
        if (Enum.GetUnderlyingType(a.GetType()) != typeof(ulong))
        {
            return (TEnum)Enum.ToObject(a.GetType(), Convert.ToInt64(a, CultureInfo.InvariantCulture) | Convert.ToInt64(b, CultureInfo.InvariantCulture));
        }
        else
        {
            return (TEnum)Enum.ToObject(a.GetType(), Convert.ToUInt64(a, CultureInfo.InvariantCulture) | Convert.ToUInt64(b, CultureInfo.InvariantCulture));
        }
    }
}
