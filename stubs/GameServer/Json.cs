// Helpers of the stand-in server for the JSON it reads and writes (System.Text.Json nodes).
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Json
    {
        /// <summary>
        /// Null when the text is not a JSON object.
        /// </summary>
        public static JsonObject ParseObject(string text)
        {
            // Unlike JsonNode.Parse, which throws JsonException on text that is not JSON, this
            // gives null; valid JSON that is not an object also gives null.
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static JsonNode Parse(string text)
        {
            // Malformed text gives null here instead of the JsonException that JsonNode.Parse
            // throws.
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static long ToLong(JsonNode node, long fallback)
        {
            if (node == null)
            {
                return fallback;
            }
            switch (node.GetValueKind())
            {
                case JsonValueKind.Number:
                    decimal number;
                    return node.AsValue().TryGetValue(out number) ? (long)number : (long)node.GetValue<double>();
                case JsonValueKind.String:
                    long parsed;
                    return long.TryParse(node.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : fallback;
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
                default:
                    return fallback;
            }
        }

        public static bool ToBool(JsonNode node, bool fallback)
        {
            if (node == null)
            {
                return fallback;
            }
            switch (node.GetValueKind())
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    return ToLong(node, 0) != 0;
                case JsonValueKind.String:
                    string text = node.GetValue<string>();
                    return text == "1" || text == "true" || text == "True";
                default:
                    return fallback;
            }
        }

        public static JsonArray Array(IEnumerable<JsonNode> items)
        {
            JsonArray array = new JsonArray();
            foreach (JsonNode item in items)
            {
                array.Add(item);
            }
            return array;
        }

        public static JsonArray Strings(params string[] items)
        {
            JsonArray array = new JsonArray();
            foreach (string item in items)
            {
                array.Add(item);
            }
            return array;
        }

        /// <summary>
        /// A plain .NET value (string, number, bool, list, dictionary) as a JSON node.
        /// </summary>
        public static JsonNode FromValue(object value)
        {
            return JsonSerializer.SerializeToNode(value);
        }
    }
}
