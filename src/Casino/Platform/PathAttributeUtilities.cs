using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Handler;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Fills packet members from the values their path attributes point to, converting each value
	/// to the member's type. Shared by the SmartFox and Zoom packet handlers and by packet classes
	/// that parse nested parts of a message themselves.
	/// </summary>
	public static class PathAttributeUtilities
	{
		private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Maps every field and property of the type that carries an attribute of attributeType to
		/// that attribute.
		/// </summary>
		public static Dictionary<MemberInfo, Attribute> GenerateAttributeCache(Type type, Type attributeType)
		{
			Dictionary<MemberInfo, Attribute> cache = new Dictionary<MemberInfo, Attribute>();
			foreach (MemberInfo member in type.GetMembers(MemberFlags))
			{
				if (!(member is FieldInfo) && !(member is PropertyInfo))
				{
					continue;
				}
				Attribute attribute = Attribute.GetCustomAttribute(member, attributeType, true);
				if (attribute != null)
				{
					cache[member] = attribute;
				}
			}
			return cache;
		}

		/// <summary>
		/// Fills the SPath members of target from data, each index taken relative to
		/// startingIndex. Members whose piece is missing or empty keep their value.
		/// </summary>
		public static void PopulateSPathAttributeData(object target, string[] data, int startingIndex, Dictionary<MemberInfo, Attribute> attributeCache)
		{
			foreach (KeyValuePair<MemberInfo, Attribute> entry in attributeCache)
			{
				SPathAttribute spath = entry.Value as SPathAttribute;
				if (spath != null)
				{
					SetMemberFromPiece(target, entry.Key, data, startingIndex + spath.index);
				}
			}
		}

		/// <summary>
		/// Fills target from data with the member-to-index map of a packet collection.
		/// </summary>
		public static void PopulateSPathData(object target, string[] data, Dictionary<MemberInfo, object> indexes)
		{
			foreach (KeyValuePair<MemberInfo, object> entry in indexes)
			{
				SetMemberFromPiece(target, entry.Key, data, Convert.ToInt32(entry.Value, CultureInfo.InvariantCulture));
			}
		}

		private static void SetMemberFromPiece(object target, MemberInfo member, string[] data, int index)
		{
			if (index < 0 || index >= data.Length || string.IsNullOrEmpty(data[index]) && GetMemberType(member) != typeof(string))
			{
				return;
			}
			object value;
			if (TryConvertValue(data[index], GetMemberType(member), out value))
			{
				SetMemberValue(target, member, value);
			}
			else
			{
				Singleton<Log>.instance.Error("PathAttributeUtilities could not convert \"{0}\" for {1}.{2}", data[index], member.DeclaringType.Name, member.Name);
			}
		}

		/// <summary>
		/// The type a field holds or a property takes.
		/// </summary>
		public static Type GetMemberType(MemberInfo member)
		{
			FieldInfo field = member as FieldInfo;
			if (field != null)
			{
				return field.FieldType;
			}
			PropertyInfo property = member as PropertyInfo;
			if (property != null)
			{
				return property.PropertyType;
			}
			return null;
		}

		/// <summary>
		/// Sets a field, or a property through its setter of any visibility. Properties without a
		/// setter are left alone.
		/// </summary>
		public static void SetMemberValue(object target, MemberInfo member, object value)
		{
			FieldInfo field = member as FieldInfo;
			if (field != null)
			{
				field.SetValue(target, value);
				return;
			}
			PropertyInfo property = member as PropertyInfo;
			if (property != null)
			{
				MethodInfo setter = property.GetSetMethod(true);
				if (setter != null)
				{
					setter.Invoke(target, new object[] { value });
				}
			}
		}

		/// <summary>
		/// Converts a value read from a message to type: text to numbers, bools ("1", "0", "true",
		/// "false"), enums, and to data objects and lists (JSON text); parsed values to the numeric
		/// type wanted. Numbers may come with a decimal part ("3.0"). Returns false when the value
		/// does not fit the type.
		/// </summary>
		public static bool TryConvertValue(object value, Type type, out object result)
		{
			result = null;
			Type nullableOf = Nullable.GetUnderlyingType(type);
			Type target = nullableOf ?? type;
			if (value == null)
			{
				return !target.IsValueType || nullableOf != null;
			}
			if (target.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			try
			{
				string text = value as string;
				if (target == typeof(SmartFoxDataObject) && text != null)
				{
					result = JsonHandler.ParseDataObject(text);
					return result != null;
				}
				if (target == typeof(SmartFoxDataList) && text != null)
				{
					result = JsonHandler.ParseDataList(text);
					return result != null;
				}
				if (target == typeof(bool) && text != null)
				{
					if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
					{
						result = true;
						return true;
					}
					if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
					{
						result = false;
						return true;
					}
					return false;
				}
				if (target.IsEnum)
				{
					result = text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}
				if (target == typeof(string))
				{
					result = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				}
				if (IsIntegral(target) && text != null && text.IndexOf('.') >= 0)
				{
					// "3.0" for an int member: only the whole part is kept.
					value = Math.Truncate(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
				}
				if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
				{
					result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException)
			{
				return false;
			}
			return false;
		}

		private static bool IsIntegral(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
				|| type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte);
		}
	}
}
