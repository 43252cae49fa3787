using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Platform.SmartFox.Handler
{
	/// <summary>
	/// Parses XML messages, &lt;msg t='sys|xt'&gt;&lt;body action='...' r='...'&gt;...&lt;/body&gt;&lt;/msg&gt;.
	/// A system message maps to the packet class of its action. An xt message carries a data
	/// object in its body, &lt;dataObj&gt;&lt;var n='_cmd' t='s'&gt;cmd&lt;/var&gt;...&lt;/dataObj&gt; (usually
	/// inside CDATA), and maps to "xtRes-" plus the command, or to the generic "xtRes" packet when
	/// the command has no class of its own.
	/// </summary>
	public class XMLHandler
	{
		private const string XtMessageType = "xt";

		private const string XtResponseAction = "xtRes";

		/// <summary>
		/// The key of the command name in an xt response's data object.
		/// </summary>
		public const string CommandKey = "_cmd";

		/// <summary>
		/// Returns null for malformed XML, an unknown action or a packet that rejects its data.
		/// </summary>
		public ISmartFoxPacket Process(string message)
		{
			XmlDocument document = new XmlDocument();
			SmartFoxDataObject dataObject = null;
			string messageType;
			string actionKey;
			try
			{
				document.LoadXml(message);
				XmlElement root = document.DocumentElement;
				XmlElement body = root["body"];
				messageType = root.GetAttribute("t");
				actionKey = body != null ? body.GetAttribute("action") : string.Empty;
				if (messageType == XtMessageType)
				{
					// Only xt bodies hold a data object; the helper turns its CDATA into elements.
					XElement dataElement = FindDataElement(new SmartFoxXmlHelper(message).Tree);
					dataObject = dataElement != null ? ParseDataObject(dataElement) : new SmartFoxDataObject();
					string command = dataObject.ContainsKey(CommandKey) ? dataObject.GetString(CommandKey) : null;
					actionKey = string.IsNullOrEmpty(command) ? XtResponseAction : string.Format("{0}-{1}", XtResponseAction, command);
				}
			}
			catch (Exception e) when (e is XmlException || e is FormatException)
			{
				Singleton<Log>.instance.LogException(e, "XMLHandler.Process could not read the message", "Smartfox", "Network");
				return null;
			}

			ISmartFoxPacketCollection collection = SmartFoxPacketCollection.instance;
			ISmartFoxPacket packet = collection.GetPacketByAction(actionKey);
			if (packet == null && messageType == XtMessageType)
			{
				actionKey = XtResponseAction;
				packet = collection.GetPacketByAction(actionKey);
			}
			ISmartFoxXmlResponsePacket xmlPacket = packet as ISmartFoxXmlResponsePacket;
			if (xmlPacket == null)
			{
				Singleton<Log>.instance.Channel("Smartfox", "XMLHandler.Process no XML packet for actionKey={0}", actionKey);
				return null;
			}

			Dictionary<MemberInfo, object> fields = collection.GetPacketFieldsByAction(actionKey);
			if (fields != null)
			{
				foreach (KeyValuePair<MemberInfo, object> field in fields)
				{
					SetField(xmlPacket, field.Key, field.Value as string, document, dataObject);
				}
			}

			IXmlXtResponse xtPacket = xmlPacket as IXmlXtResponse;
			if (xtPacket != null && dataObject != null && !xtPacket.SetDataObject(dataObject))
			{
				Singleton<Log>.instance.Warning("XMLHandler.Process packet rejected its data object, actionKey={0}", actionKey);
				return null;
			}
			if (!xmlPacket.Parse())
			{
				Singleton<Log>.instance.Warning("XMLHandler.Process packet rejected its data, actionKey={0}", actionKey);
				return null;
			}
			return xmlPacket;
		}

		/// <summary>
		/// A data object member takes the body's data object; a node list member the selected
		/// nodes; any other member the value of the first selected node. Paths selecting nothing
		/// leave the member as it is.
		/// </summary>
		private static void SetField(object packet, MemberInfo member, string xpath, XmlDocument document, SmartFoxDataObject dataObject)
		{
			if (xpath == null)
			{
				return;
			}
			Type memberType = PathAttributeUtilities.GetMemberType(member);
			if (memberType == typeof(SmartFoxDataObject))
			{
				if (dataObject != null)
				{
					PathAttributeUtilities.SetMemberValue(packet, member, dataObject);
				}
				return;
			}
			XmlNodeList nodes = document.SelectNodes(xpath);
			if (memberType == typeof(XmlNodeList))
			{
				PathAttributeUtilities.SetMemberValue(packet, member, nodes);
				return;
			}
			if (nodes == null || nodes.Count == 0)
			{
				return;
			}
			XmlNode node = nodes[0];
			string text = node.NodeType == XmlNodeType.Element ? node.InnerText : node.Value;
			object value;
			if (PathAttributeUtilities.TryConvertValue(text, memberType, out value))
			{
				PathAttributeUtilities.SetMemberValue(packet, member, value);
			}
			else
			{
				Singleton<Log>.instance.Error("XMLHandler could not convert \"{0}\" at {1} for {2}.{3}", text, xpath, member.DeclaringType.Name, member.Name);
			}
		}

		/// <summary>
		/// The dataObj element of the body, with CDATA markers already removed by the helper.
		/// </summary>
		private static XElement FindDataElement(XElement message)
		{
			XElement body = message.Element("body");
			if (body == null)
			{
				return null;
			}
			return body.Element("dataObj") ?? body.Element("obj");
		}

		/// <summary>
		/// Reads the var and obj children of a dataObj or &lt;obj t='o'&gt; element.
		/// </summary>
		public static SmartFoxDataObject ParseDataObject(XElement element)
		{
			SmartFoxDataObject dataObject = new SmartFoxDataObject();
			foreach (XElement child in element.Elements())
			{
				string name = (string)child.Attribute(child.Name.LocalName == "obj" ? "o" : "n") ?? string.Empty;
				object value = ParseValue(child);
				SmartFoxDataObjectElement item = new SmartFoxDataObjectElement();
				item.fieldName = name;
				item.fieldType = SmartFoxDataListElement.FieldTypeFromValue(value);
				item.fieldValue = value;
				dataObject[name] = item;
			}
			return dataObject;
		}

		/// <summary>
		/// Reads the children of an &lt;obj t='a'&gt; element in order.
		/// </summary>
		public static SmartFoxDataList ParseDataList(XElement element)
		{
			SmartFoxDataList list = new SmartFoxDataList();
			int index = 0;
			foreach (XElement child in element.Elements())
			{
				list.Add(new SmartFoxDataListElement(index, ParseValue(child)));
				index++;
			}
			return list;
		}

		/// <summary>
		/// obj elements give data objects (t='o') or lists (t='a'); var elements give a value of
		/// their type: 'n' a long (or a double with a decimal part), 'b' a bool, 'x' null, any
		/// other type the text.
		/// </summary>
		private static object ParseValue(XElement element)
		{
			string type = (string)element.Attribute("t") ?? "s";
			if (element.Name.LocalName == "obj")
			{
				if (type == "a")
				{
					return ParseDataList(element);
				}
				return ParseDataObject(element);
			}
			string text = element.Value;
			switch (type)
			{
			case "n":
			case "f":
			case "d":
				long whole;
				if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
				{
					return whole;
				}
				return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			case "b":
				return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
			case "x":
				return null;
			default:
				return text;
			}
		}
	}
}
