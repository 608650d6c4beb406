// Small replacement for FullSerializer's fsJsonPrinter, written for this project (not the original): writes JSON with System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer
{
    public static class fsJsonPrinter
    {
        /// <summary>
        /// Only the compressed form is offered here; FullSerializer also has PrettyJson for
        /// indented output.
        /// </summary>
        public static string CompressedJson(fsData data)
        {
            return Print(data, false);
        }

        private static string Print(fsData data, bool indented)
        {
            var options = new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                    Write(writer, data);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter writer, fsData data)
        {
            if (data == null || data.IsNull)
            {
                writer.WriteNullValue();
            }
            else if (data.IsBool)
            {
                writer.WriteBooleanValue(data.AsBool);
            }
            else if (data.IsInt64)
            {
                writer.WriteNumberValue(data.AsInt64);
            }
            else if (data.IsDouble)
            {
                double d = data.AsDouble;
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    // NaN and infinities are written as quoted strings here, where
                    // FullSerializer's printer writes them as bare tokens.
                    writer.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // Keep a decimal point so that the number reads back as a double.
                    string s = d.ToString("R", CultureInfo.InvariantCulture);
                    if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
                        s += ".0";
                    writer.WriteRawValue(s);
                }
            }
            else if (data.IsString)
            {
                writer.WriteStringValue(data.AsString);
            }
            else if (data.IsList)
            {
                writer.WriteStartArray();
                foreach (fsData item in data.AsList)
                    Write(writer, item);
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, fsData> kv in data.AsDictionary)
                {
                    writer.WritePropertyName(kv.Key);
                    Write(writer, kv.Value);
                }
                writer.WriteEndObject();
            }
        }
    }
}
