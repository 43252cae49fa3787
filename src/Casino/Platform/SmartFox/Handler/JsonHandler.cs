using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Handler
{
	/// <summary>
	/// Parses JSON xt messages, {"t":"xt","b":{"r":roomId,"o":{"commandName":cmd, ...data}}}, into
	/// the packet class mapped to "xt-" plus the command, and converts JSON into SmartFox data
	/// objects for the other handlers.
	/// </summary>
	public class JsonHandler
	{
		private const string XtResponseAction = "xt";

		/// <summary>
		/// The command key SmartFox itself writes into extension responses; read when the data
		/// object has no JsonResponseBase.COMMAND_KEY.
		/// </summary>
		private const string SmartFoxCommandKey = "_cmd";

		/// <summary>
		/// Returns null for text that is not a JSON object, an unknown command or a packet whose
		/// Parse rejects the data.
		/// </summary>
		public ISmartFoxPacket Process(string message)
		{
			IDictionary<string, object> root = Json.Deserialize(message) as IDictionary<string, object>;
			if (root == null)
			{
				Singleton<Log>.instance.Error("JsonHandler.Process could not read message={0}", message);
				return null;
			}

			object bodyValue;
			root.TryGetValue(JsonResponseBase.BODY_KEY, out bodyValue);
			IDictionary<string, object> body = bodyValue as IDictionary<string, object>;
			object operationValue = null;
			if (body != null)
			{
				body.TryGetValue(JsonResponseBase.OPERATION_KEY, out operationValue);
			}
			IDictionary<string, object> operation = operationValue as IDictionary<string, object>;
			SmartFoxDataObject dataObject = operation != null ? ToDataObject(operation) : new SmartFoxDataObject();

			string command = null;
			if (dataObject.ContainsKey(JsonResponseBase.COMMAND_KEY))
			{
				command = dataObject.GetString(JsonResponseBase.COMMAND_KEY);
			}
			else if (dataObject.ContainsKey(SmartFoxCommandKey))
			{
				command = dataObject.GetString(SmartFoxCommandKey);
			}
			string actionKey = string.IsNullOrEmpty(command) ? XtResponseAction : string.Format("{0}-{1}", XtResponseAction, command);

			ISmartFoxPacketCollection collection = SmartFoxPacketCollection.instance;
			ISmartFoxJsonResponsePacket packet = collection.GetPacketByAction(actionKey) as ISmartFoxJsonResponsePacket;
			if (packet == null)
			{
				Singleton<Log>.instance.Channel("Smartfox", "JsonHandler.Process no JSON packet for actionKey={0}", actionKey);
				return null;
			}

			Dictionary<MemberInfo, object> fields = collection.GetPacketFieldsByAction(actionKey);
			if (fields != null)
			{
				foreach (KeyValuePair<MemberInfo, object> field in fields)
				{
					string path = field.Value as string;
					object value;
					if (path == null || !(root.TryGetValue(path, out value) || operation != null && operation.TryGetValue(path, out value)))
					{
						continue;
					}
					object converted;
					// Values that do not fit the member (a list of rooms for a List<CasinoRoom>) are
					// left for the packet's Parse to read from the data object.
					if (PathAttributeUtilities.TryConvertValue(ToDataValue(value), PathAttributeUtilities.GetMemberType(field.Key), out converted))
					{
						PathAttributeUtilities.SetMemberValue(packet, field.Key, converted);
					}
				}
			}

			if (!packet.Parse(dataObject))
			{
				Singleton<Log>.instance.Warning("JsonHandler.Process packet rejected its data, actionKey={0}", actionKey);
				return null;
			}
			return packet;
		}

		/// <summary>
		/// Reads JSON object text, or returns null when the text is not a JSON object.
		/// </summary>
		public static SmartFoxDataObject ParseDataObject(string json)
		{
			IDictionary<string, object> values = Json.Deserialize(json) as IDictionary<string, object>;
			return values != null ? ToDataObject(values) : null;
		}

		/// <summary>
		/// Reads JSON array text, or returns null when the text is not a JSON array.
		/// </summary>
		public static SmartFoxDataList ParseDataList(string json)
		{
			object values = Json.Deserialize(json);
			return values is IList && !(values is string) ? ToDataList((IList)values) : null;
		}

		public static SmartFoxDataObject ToDataObject(IDictionary<string, object> values)
		{
			SmartFoxDataObject dataObject = new SmartFoxDataObject();
			foreach (KeyValuePair<string, object> entry in values)
			{
				object value = ToDataValue(entry.Value);
				SmartFoxDataObjectElement element = new SmartFoxDataObjectElement();
				element.fieldName = entry.Key;
				element.fieldType = SmartFoxDataListElement.FieldTypeFromValue(value);
				element.fieldValue = value;
				dataObject[entry.Key] = element;
			}
			return dataObject;
		}

		public static SmartFoxDataList ToDataList(IList values)
		{
			SmartFoxDataList list = new SmartFoxDataList();
			for (int i = 0; i < values.Count; i++)
			{
				list.Add(new SmartFoxDataListElement(i, ToDataValue(values[i])));
			}
			return list;
		}

		/// <summary>
		/// Objects become data objects and arrays data lists; whole numbers are kept as long and
		/// other numbers as double, whatever width the JSON reader gave them.
		/// </summary>
		private static object ToDataValue(object value)
		{
			IDictionary<string, object> dictionary = value as IDictionary<string, object>;
			if (dictionary != null)
			{
				return ToDataObject(dictionary);
			}
			if (value is IList && !(value is string))
			{
				return ToDataList((IList)value);
			}
			if (value is int || value is short || value is byte || value is uint || value is sbyte || value is ushort)
			{
				return System.Convert.ToInt64(value);
			}
			if (value is float || value is decimal)
			{
				return System.Convert.ToDouble(value);
			}
			return value;
		}
	}
}
