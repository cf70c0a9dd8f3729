// Stand-in for JsonFx 2 (JsonFx.Json.JsonReader): Read<T> hands on to System.Text.Json over public fields,
// reading a number or boolean into a string field as its text, as JsonFx does.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonReader
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Converters = { new LooseString() },
        };

        public T Read<T>(string value) => JsonSerializer.Deserialize<T>(value, Options);

        sealed class LooseString : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String: return reader.GetString();
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                        using (JsonDocument d = JsonDocument.ParseValue(ref reader)) return d.RootElement.GetRawText();
                    case JsonTokenType.Null: return null;
                    default: throw new JsonException("A string was expected, not " + reader.TokenType);
                }
            }
            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value);
        }
    }
}
