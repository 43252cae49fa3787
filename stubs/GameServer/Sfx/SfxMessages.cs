// Stands in for the SmartFox server's message formats: reads the client's XML requests
// (<msg t='sys|xt'><body action r>... with the xt data object in CDATA) and writes the three
// answer formats the client's packet processor parses: XML <msg> (system and xt data objects),
// "%xt%cmd%room%data...%" strings and JSON xt {"t":"xt","b":{"r","o":{"commandName",...}}}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer.Sfx
{
    /// <summary>
    /// A SmartFox data object or list as the client writes and reads it: var elements typed n, s, b
    /// or x, and nested obj elements (t='o' objects, t='a' lists).
    /// </summary>
    public class SfxData
    {
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SfxData Add(string name, object value)
        {
            values[name] = value;
            return this;
        }

        public object Get(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public string GetString(string name, string fallback = null)
        {
            object value = Get(name);
            return value == null ? fallback : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long GetLong(string name, long fallback = 0)
        {
            object value = Get(name);
            if (value == null)
            {
                return fallback;
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            long parsed;
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)
                ? parsed
                : (long)Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string name, bool fallback = false)
        {
            object value = Get(name);
            if (value == null)
            {
                return fallback;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        public SfxData GetObject(string name)
        {
            return Get(name) as SfxData ?? new SfxData();
        }

        /// <summary>
        /// The vars and objs of this object, without an enclosing element.
        /// </summary>
        public string ToXmlContent()
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> entry in values)
            {
                AppendXml(builder, entry.Key, entry.Value);
            }
            return builder.ToString();
        }

        private static void AppendXml(StringBuilder builder, string name, object value)
        {
            string escapedName = SecurityElement.Escape(name);
            SfxData data = value as SfxData;
            if (data != null)
            {
                builder.AppendFormat("<obj t='o' o='{0}'>{1}</obj>", escapedName, data.ToXmlContent());
                return;
            }
            if (value is IList && !(value is string))
            {
                builder.AppendFormat("<obj t='a' o='{0}'>", escapedName);
                IList list = (IList)value;
                for (int i = 0; i < list.Count; i++)
                {
                    AppendXml(builder, i.ToString(CultureInfo.InvariantCulture), list[i]);
                }
                builder.Append("</obj>");
                return;
            }
            if (value == null)
            {
                builder.AppendFormat("<var n='{0}' t='x'></var>", escapedName);
            }
            else if (value is bool)
            {
                builder.AppendFormat("<var n='{0}' t='b'>{1}</var>", escapedName, (bool)value ? "1" : "0");
            }
            else if (value is string)
            {
                builder.AppendFormat("<var n='{0}' t='s'>{1}</var>", escapedName, SecurityElement.Escape((string)value));
            }
            else
            {
                builder.AppendFormat("<var n='{0}' t='n'>{1}</var>", escapedName, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The same values as JSON (for the data pieces of string messages).
        /// </summary>
        public JsonObject ToJson()
        {
            JsonObject json = new JsonObject();
            foreach (KeyValuePair<string, object> entry in values)
            {
                json[entry.Key] = ToJsonValue(entry.Value);
            }
            return json;
        }

        private static JsonNode ToJsonValue(object value)
        {
            SfxData data = value as SfxData;
            if (data != null)
            {
                return data.ToJson();
            }
            if (value is IList && !(value is string))
            {
                JsonArray array = new JsonArray();
                foreach (object item in (IList)value)
                {
                    array.Add(ToJsonValue(item));
                }
                return array;
            }
            if (value == null)
            {
                return null;
            }
            return JsonValue.Create(value);
        }

        /// <summary>
        /// Reads the children of a dataObj or obj element (vars and nested objs).
        /// </summary>
        public static SfxData FromXml(XElement element)
        {
            SfxData data = new SfxData();
            foreach (XElement child in element.Elements())
            {
                string name = (string)child.Attribute(child.Name.LocalName == "obj" ? "o" : "n") ?? string.Empty;
                data.values[name] = ValueFromXml(child);
            }
            return data;
        }

        private static object ValueFromXml(XElement element)
        {
            string type = (string)element.Attribute("t") ?? "s";
            if (element.Name.LocalName == "obj")
            {
                if (type == "a")
                {
                    return element.Elements().Select(ValueFromXml).ToList();
                }
                return FromXml(element);
            }
            string text = element.Value;
            switch (type)
            {
                case "n":
                    long whole;
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                    {
                        return whole;
                    }
                    double number;
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
                case "b":
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                case "x":
                    return null;
                default:
                    return text;
            }
        }

        public override string ToString()
        {
            return ToJson().ToJsonString();
        }
    }

    /// <summary>
    /// A request of the client: its message type (sys or xt), action, room, the body element and,
    /// for xt requests, the extension name, command and parameters of its data object.
    /// </summary>
    public class SfxRequest
    {
        public string messageType;
        public string action;
        public int roomId;
        public XElement body;
        public string extension;
        public string command;
        public SfxData parameters = new SfxData();
        public string raw;

        /// <summary>
        /// Null for text that is not a SmartFox XML message.
        /// </summary>
        public static SfxRequest Parse(string message)
        {
            if (!message.StartsWith("<", StringComparison.Ordinal))
            {
                return null;
            }
            XElement root;
            try
            {
                root = XElement.Parse(message.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty));
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            SfxRequest request = new SfxRequest();
            request.raw = message;
            request.messageType = (string)root.Attribute("t") ?? string.Empty;
            request.body = root.Element("body") ?? new XElement("body");
            request.action = (string)request.body.Attribute("action") ?? string.Empty;
            int room;
            request.roomId = int.TryParse((string)request.body.Attribute("r"), NumberStyles.Integer, CultureInfo.InvariantCulture, out room) ? room : -1;
            if (request.messageType == "xt")
            {
                XElement dataElement = request.body.Element("dataObj") ?? request.body.Element("obj");
                SfxData data = dataElement == null ? new SfxData() : SfxData.FromXml(dataElement);
                request.extension = data.GetString("name", string.Empty);
                request.command = data.GetString("cmd", data.GetString("_cmd", string.Empty));
                request.parameters = data.Get("param") as SfxData ?? new SfxData();
            }
            return request;
        }

        /// <summary>
        /// The text of a CDATA child (nick, pword, txt) as the client wrote it.
        /// </summary>
        public string ChildText(XElement parent, string name)
        {
            XElement child = parent == null ? null : parent.Element(name);
            if (child == null)
            {
                return string.Empty;
            }
            // Parse dropped the CDATA markers, which decoded the text once: take it from raw.
            string open = "<" + name + "><![CDATA[";
            int start = raw == null ? -1 : raw.IndexOf(open, StringComparison.Ordinal);
            int end = start < 0 ? -1 : raw.IndexOf("]]></" + name + ">", start, StringComparison.Ordinal);
            return end < 0 ? child.Value : raw.Substring(start + open.Length, end - start - open.Length);
        }
    }

    public static class SfxMessages
    {
        public static string Sys(string action, int roomId, string bodyContent)
        {
            return string.Format(CultureInfo.InvariantCulture, "<msg t='sys'><body action='{0}' r='{1}'>{2}</body></msg>", action, roomId, bodyContent);
        }

        /// <summary>
        /// An xt answer carrying a data object whose _cmd names the command (logOK, findRoom ...).
        /// </summary>
        public static string XtXml(string command, int roomId, SfxData data)
        {
            SfxData withCommand = new SfxData().Add("_cmd", command);
            foreach (KeyValuePair<string, object> entry in data.values)
            {
                withCommand.values[entry.Key] = entry.Value;
            }
            return string.Format(CultureInfo.InvariantCulture, "<msg t='xt'><body action='xtRes' r='{0}'><![CDATA[<dataObj>{1}</dataObj>]]></body></msg>", roomId, withCommand.ToXmlContent());
        }

        /// <summary>
        /// "%xt%command%room%piece%piece%...%": pieces are numbers, plain text without '%', or data
        /// objects written as JSON.
        /// </summary>
        public static string XtString(string command, int roomId, params object[] pieces)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("%xt%").Append(command).Append('%').Append(roomId.ToString(CultureInfo.InvariantCulture)).Append('%');
            foreach (object piece in pieces)
            {
                string text;
                SfxData data = piece as SfxData;
                if (data != null)
                {
                    text = data.ToJson().ToJsonString();
                }
                else if (piece is JsonNode)
                {
                    text = ((JsonNode)piece).ToJsonString();
                }
                else if (piece is bool)
                {
                    text = (bool)piece ? "1" : "0";
                }
                else
                {
                    text = Convert.ToString(piece, CultureInfo.InvariantCulture) ?? string.Empty;
                }
                builder.Append(text.Replace("%", "%25")).Append('%');
            }
            return builder.ToString();
        }

        public static string XtJson(string command, int roomId, JsonObject values)
        {
            JsonObject operation = new JsonObject { ["commandName"] = command };
            foreach (KeyValuePair<string, JsonNode> entry in values.ToList())
            {
                values.Remove(entry.Key);
                operation[entry.Key] = entry.Value;
            }
            return new JsonObject
            {
                ["t"] = "xt",
                ["b"] = new JsonObject
                {
                    ["r"] = roomId,
                    ["o"] = operation
                }
            }.ToJsonString();
        }

        public static string Escape(string text)
        {
            // SecurityElement.Escape gives null for null, but here null gives an empty string.
            return SecurityElement.Escape(text ?? string.Empty);
        }
    }
}
