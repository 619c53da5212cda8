/*
 * Provides Json.NET converters that read enums and times leniently and write them in one fixed
 * form. The two enum readers accept names in any case and map anything unknown to their Undefined
 * member instead of failing. The time reader accepts several shapes but writes only the compact
 * UTC form.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Converters.Json
{
    /// <summary>A call state by its name; a state this app does not know reads as CallUndefined.</summary>
    public class CallStateEnumConverter : JsonConverter<ServiceCallState>
    {
        public override ServiceCallState ReadJson(JsonReader reader, Type objectType, ServiceCallState existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // TryParse also accepts numbers and comma lists, so IsDefined is needed: "4" gives
            // CallInProcess, while "CallOpen, CallClosed" gives 9, which is not a member, and
            // reads as CallUndefined. A null token becomes an empty string and also reads as
            // CallUndefined.
            return Enum.TryParse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), true, out ServiceCallState state) && Enum.IsDefined(state)
                ? state
                : ServiceCallState.CallUndefined;
        }

        public override void WriteJson(JsonWriter writer, ServiceCallState value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
    }

    /// <summary>A logbook event type in lower case ("event", "info", ...); read in any case, unknown ones as Undefined.</summary>
    public class LogbookEventTypeEnumConverter : JsonConverter<LogbookEventType>
    {
        public override LogbookEventType ReadJson(JsonReader reader, Type objectType, LogbookEventType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Enum.TryParse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), true, out LogbookEventType type) && Enum.IsDefined(type)
                ? type
                : LogbookEventType.Undefined;
        }

        /// <summary>
        /// Writes, for example, "event" for Event, which the reader accepts back because it ignores
        /// case.
        /// </summary>
        public override void WriteJson(JsonWriter writer, LogbookEventType value, JsonSerializer serializer) => writer.WriteValue(value.ToString().ToLowerInvariant());
    }

    /// <summary>
    /// Times in a machine's code: seconds since 1970 (UTC), or a date text such as
    /// "yyyyMMddHHmmss" or an ISO date.
    /// </summary>
    public class QrCodeDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            switch (reader.Value)
            {
                // Json.NET hands integer tokens over as long; a fractional number falls to the
                // default case and throws.
                case long seconds:
                    return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
                case DateTime dateTime:
                    return dateTime;
                // The compact form is taken as UTC, so the result has Kind Utc; WriteJson produces
                // this same form, so written values read back here.
                case string text when DateTime.TryParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var compact):
                    return compact;
                case string text:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                default:
                    throw new JsonSerializationException($"Not a time: {reader.Value}");
            }
        }

        /// <summary>
        /// A Local or Unspecified value is converted to UTC first; seconds are kept and fractions
        /// are dropped.
        /// </summary>
        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer) =>
            writer.WriteValue(value.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
    }
}
