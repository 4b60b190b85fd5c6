using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TeamsWizard
{
    /// <summary>
    /// Reads a DateTime (UTC) from Unix epoch seconds given as a number or as a numeric string.
    /// </summary>
    public class DateTimeConverterUsingUnixEpoch : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            long seconds = reader.TokenType == JsonTokenType.String
                ? long.Parse(reader.GetString(), CultureInfo.InvariantCulture)
                : reader.GetInt64();
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeSeconds());
        }
    }

    /// <summary>
    /// Reads an int given as a number or as a numeric string.
    /// </summary>
    public class IntConverterUsingString : JsonConverter<int>
    {
        public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.TokenType == JsonTokenType.String
                ? int.Parse(reader.GetString(), CultureInfo.InvariantCulture)
                : reader.GetInt32();
        }

        public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(value);
        }
    }

    /// <summary>
    /// Reads a DateTimeOffset from any string DateTimeOffset.Parse understands.
    /// </summary>
    public class DateTimeOffsetConverterUsingDateTimeParse : JsonConverter<DateTimeOffset>
    {
        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTimeOffset.Parse(reader.GetString(), CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
