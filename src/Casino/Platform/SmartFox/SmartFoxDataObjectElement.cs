/*
 * Represents one named, typed value and writes it as XML or JSON. The field type picks the markup.
 * Objects and lists open a nested obj element, or a brace or bracket pair, and hand the value,
 * cast to the item interface, back to its own Append methods. Scalars become a var element or a
 * bare JSON value. Field types map to one- or two-letter wire codes in both directions, and
 * unknown codes fall back to string.
 */
using System;
using System.Text;
using System.Security;
using System.Collections.Generic;

namespace Wellezo.Casino.Platform.SmartFox
{
	public class SmartFoxDataObjectElement : ISmartFoxDataItem
	{
		public enum FieldType {
			String,
			Number,
			Object,
			List,
			Boolean,
			Float,
			Double,
			Simple,
		}

		public SmartFoxDataObjectElement() { }

		// General case, all sorts of stuff here. Let the caller employ their own validation logic.
		public static FieldType FieldTypeFromObject(object obj)
		{
			// The checks run in order, so int and long both map to Number. Only List<object>
			// counts as a list; other list types fall through. Because 'is object' holds for every
			// non-null value, anything unmatched becomes Object, and only null reaches Simple.
			if(obj is int || obj is long) { return FieldType.Number; }
			if(obj is float) { return FieldType.Float; }
			if(obj is double) { return FieldType.Double; }
			if(obj is bool) { return FieldType.Boolean; }
			if(obj is string) { return FieldType.String; }
			if(obj is List<object>) { return FieldType.List; }
			if(obj is object) { return FieldType.Object; }
			return FieldType.Simple;
		}

		public static FieldType FieldTypeFromString(string fieldType)
		{
			// This is the inverse of StringFromFieldType for every listed code. Any unknown or
			// null code reads as String; for example, "x" gives String.
			switch(fieldType)
			{
			case "n": return FieldType.Number;
			case "o": return FieldType.Object;
			case "a": return FieldType.List;
			case "s": return FieldType.String;
			case "b": return FieldType.Boolean;
			case "f": return FieldType.Float;
			case "d": return FieldType.Double;
			case "si": return FieldType.Simple;
			default: return FieldType.String;
			}
		}

		public static string StringFromFieldType(FieldType fieldType)
		{
			switch(fieldType)
			{
			case FieldType.Number: return "n";
			case FieldType.Object: return "o";
			case FieldType.List: return "a";
			case FieldType.String: return "s";
			case FieldType.Boolean: return "b";
			case FieldType.Float: return "f";
			case FieldType.Double: return "d";
			case FieldType.Simple: return "si";
			default: return "s"; // push as string as fallback
			}
		}

		#region Properties
		public string fieldName {get; set;}
		public FieldType fieldType {get; set;}
		public object fieldValue {get; set;}
		#endregion

		#region ISmartFoxDataItemImplemenation
		public string ToXmlString()
		{
			StringBuilder builder = new StringBuilder();
			AppendValuesAsXml(builder);
			return builder.ToString();
		}

		public string ToJsonString()
		{
			StringBuilder builder = new StringBuilder();
			AppendValuesAsJson(builder, false);
			return builder.ToString();
		}

		public void AppendValuesAsXml(StringBuilder builder)
		{
			switch(fieldType)
			{
			case FieldType.Object:
				// Object and list values must implement the item interface, or the cast below
				// throws InvalidCastException. Names and scalar text pass through
				// SecurityElement.Escape so quotes and angle brackets cannot break the attributes
				// or element.
				builder.AppendFormat("<obj t='o' o='{0}'>", SecurityElement.Escape(fieldName));
				((ISmartFoxDataItem)fieldValue).AppendValuesAsXml(builder);
				builder.Append("</obj>");
				break;
			case FieldType.List:
				builder.AppendFormat("<obj t='a' o='{0}'>", SecurityElement.Escape(fieldName));
				((ISmartFoxDataItem)fieldValue).AppendValuesAsXml(builder);
				builder.Append("</obj>");
				break;
			default:
				builder.AppendFormat("<var n='{0}' t='{1}'>{2}</var>", SecurityElement.Escape(fieldName), StringFromFieldType(fieldType), SecurityElement.Escape(Convert.ToString(fieldValue)));
				break;
			}
		}

		public void AppendValuesAsJson(StringBuilder builder, bool urlEncode)
		{
			AppendValuesAsJson(builder, true, urlEncode);
		}

		public void AppendValuesAsJson(StringBuilder builder, bool includeKey, bool urlEncode)
		{
			// Object members get "name": in front of their value, while array entries skip it.
			// With urlEncode, quotes, braces and brackets are written as %22, %7b/%7d and %5b/%5d.
			if (includeKey)
			{
				builder.AppendFormat("{0}{1}{0}:", urlEncode ? "%22" : "\"", EscapeJsonString(fieldName));
			}
			switch(fieldType)
			{
				case FieldType.Object:
					builder.Append(urlEncode ? "%7b" : "{");
					((ISmartFoxDataItem)fieldValue).AppendValuesAsJson(builder, urlEncode);
					builder.Append(urlEncode ? "%7d" : "}");
					break;
				case FieldType.List:
					builder.Append(urlEncode ? "%5b" : "[");
					((ISmartFoxDataItem)fieldValue).AppendValuesAsJson(builder, urlEncode);
					builder.Append(urlEncode ? "%5d" : "]");
				break;
				case FieldType.String:
					builder.AppendFormat("{0}{1}{0}", urlEncode ? "%22" : "\"", EscapeJsonString(fieldValue));
				break;
				case FieldType.Boolean:
					// The cast assumes a real bool is stored. JSON needs the lowercase literals,
					// which bool.ToString would not give.
					builder.Append((bool)fieldValue ? "true" : "false");
				break;
				default:
					// Every other scalar is appended through its ToString, without quotes.
					builder.Append(fieldValue);
					break;
			}
		}

		private static string EscapeJsonString(object value)
		{
			string text = Convert.ToString(value);
			if (text == null)
			{
				return null;
			}
			StringBuilder escaped = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
				case '"': escaped.Append("\\\""); break;
				case '\\': escaped.Append("\\\\"); break;
				case '\n': escaped.Append("\\n"); break;
				case '\r': escaped.Append("\\r"); break;
				case '\t': escaped.Append("\\t"); break;
				default:
					if (c < ' ')
						escaped.AppendFormat("\\u{0:x4}", (int)c);
					else
						escaped.Append(c);
					break;
				}
			}
			return escaped.ToString();
		}
		#endregion
	}
}
