// Small replacement for FullSerializer's fsJsonParser, written for this project (not the original): parses JSON with System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        // On failure data is null and the result says why.
        public static fsResult Parse(string input, out fsData data)
        {
            data = null;
            if (string.IsNullOrEmpty(input))
                return fsResult.Fail("No JSON to parse");
            try
            {
                var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (JsonDocument doc = JsonDocument.Parse(input, options))
                    data = FromElement(doc.RootElement);
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                return fsResult.Fail("Bad JSON: " + e.Message);
            }
        }

        private static fsData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        dict[p.Name] = FromElement(p.Value);
                    return new fsData(dict);
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(FromElement(item));
                    return new fsData(list);
                case JsonValueKind.String:
                    return new fsData(e.GetString());
                case JsonValueKind.Number:
                    long l;
                    string raw = e.GetRawText();
                    // A whole number beyond Int64 becomes a double here and NaN or Infinity
                    // literals are refused, while FullSerializer's own parser fails on the former
                    // and reads the latter as doubles.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
                        return new fsData(l);
                    return new fsData(e.GetDouble());
                case JsonValueKind.True:
                    return new fsData(true);
                case JsonValueKind.False:
                    return new fsData(false);
                default:
                    return new fsData();
            }
        }
    }
}
