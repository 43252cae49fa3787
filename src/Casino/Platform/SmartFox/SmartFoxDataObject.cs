using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Casino.Platform.SmartFox
{
	/// <summary>
	/// Keyed payload, written as an XML `obj` with t='o' or as a JSON object. Field order follows
	/// the dictionary's enumeration, not insertion order.
	/// </summary>
	public class SmartFoxDataObject
		: IEnumerable,
		IDictionary<string, SmartFoxDataObjectElement>,
		ISmartFoxDataItem
	{
		private Dictionary<string, SmartFoxDataObjectElement> values;

		#region Constructors
		public SmartFoxDataObject()
		{
			values = new Dictionary<string, SmartFoxDataObjectElement>();
		}

		#region ICollection implementation
		void ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.Add(KeyValuePair<string, SmartFoxDataObjectElement> item)
		{
			values.Add(item.Key, item.Value);
		}

		void ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.Clear()
		{
			values.Clear();
		}

		bool ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.Contains(KeyValuePair<string, SmartFoxDataObjectElement> item)
		{
			// Value match is by reference equality on the element.
			return values.ContainsKey(item.Key) && values[item.Key] == item.Value;
		}

		void ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.CopyTo(KeyValuePair<string, SmartFoxDataObjectElement>[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex");
			}

			// Example: Length 5, arrayIndex 3, Count 3 leaves room for 2 < 3, so it throws before
			// writing anything.
			if (array.Length - arrayIndex < values.Count)
			{
				throw new ArgumentException("Given arguments do not have enough capacity for this collection.");
			}

			foreach (KeyValuePair<string, SmartFoxDataObjectElement> dataElement in values)
			{
				array[arrayIndex] = dataElement;
				arrayIndex++;
			}
		}

		bool ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.Remove(KeyValuePair<string, SmartFoxDataObjectElement> item)
		{
			return values.Remove(item.Key);
		}

		int ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.Count
		{
			get { return values.Count; }
		}

		bool ICollection<KeyValuePair<string, SmartFoxDataObjectElement>>.IsReadOnly
		{
			get { return false; }
		}

		// Had to explicitly call this interface implementation to match the type
		// Added for unity extension
		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// The getter returns null for a missing key instead of throwing. The setter adds or
		/// replaces.
		/// </summary>
		public SmartFoxDataObjectElement this[string index]
		{
			get {
				if (values.ContainsKey(index)) {
					return values[index];
				}
				return null;
			}
			set { values[index] = value; }
		}

		/// <summary>
		/// Returns true if this object contains the specified key.
		/// </summary>
		/// <param name="index">The name of the field to search for.</param>
		/// <returns><b>true</b> if this object contains the 'index' element.</returns>
		public bool ContainsKey(string index)
		{
			return values.ContainsKey(index);
		}


		/// <summary>
		/// Generic getter to handle variants
		/// </summary>
		/// <typeparam name="T">The type of the value held at the specified index.</typeparam>
		/// <param name="index">The 'index'-th element held in this SmartFoxDataObject</param>
		/// <returns>'index'-th element held in this SmartFoxDataObject</returns>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">Thrown if the element does not exist.</exception>
		/// <exception cref="System.InvalidCastException">Thrown if the SmartFoxDataObjectElement held is not of the correct type.</exception>
		public T GetItem<T>(string index)
		{
			if(!ContainsKey(index))
			{
				throw new KeyNotFoundException(index);
			}

			return (T)this[index].fieldValue;
		}

		/// <summary>
		/// Field getter that just returns the value based on type.
		/// </summary>
		/// <returns>The value of the 'index'-th element as the appropriate type.</returns>
		/// <param name="index"> The 'index'-th element held in this SmartFoxDataObject.</param>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">Thrown if the element does not exist.</exception>
		public object GetItem(string index)
		{
			if(!ContainsKey(index))
			{
				throw new KeyNotFoundException(index);
			}

			return this[index].fieldValue;
		}

		/// <summary>
		/// Retrieves the specified field value as an Integer.
		/// </summary>
		/// <returns>The specified field's Integer value.</returns>
		/// <param name="index">The field name in this SmartFoxDataObject.</param>
		public int GetInt(string index)
		{
			// The Get* helpers go through Convert, so strings parse and numbers widen or narrow.
			// GetInt on 2.5 gives 2 and on 3.5 gives 4 (round half to even). An unparsable string
			// throws FormatException.
			return Convert.ToInt32(GetItem(index));
		}

		/// <summary>
		/// Retrieves the specified field value as a bool.
		/// </summary>
		/// <returns>The specified field's bool value.</returns>
		/// <param name="index">The field name in this SmartFoxDataObject.</param>
		public bool GetBool(string index)
		{
			return Convert.ToBoolean(GetItem(index));
		}

		/// <summary>
		/// Retrieves the specified field value as a double.
		/// </summary>
		/// <returns>The specified field's double value.</returns>
		/// <param name="index">The field name in this SmartFoxDataObject.</param>
		public double GetDouble(string index)
		{
			return Convert.ToDouble(GetItem(index));
		}

		/// <summary>
		/// Retrieves the specified field value as an long.
		/// </summary>
		/// <returns>The specified field's long value.</returns>
		/// <param name="index">The field name in this SmartFoxDataObject.</param>
		public long GetLong(string index)
		{
			return Convert.ToInt64(GetItem(index));
		}

		/// <summary>
		/// Retrieves the specified field value as a string.
		/// </summary>
		/// <returns>The specified field's string value.</returns>
		/// <param name="index">The field name in this SmartFoxDataObject.</param>
		public string GetString(string index)
		{
			return Convert.ToString(GetItem(index));
		}
		#endregion

		#region ISmartFoxDataItem Implementation
		public string ToXmlString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<obj t='o'>");

			AppendValuesAsXml(builder);

			builder.Append("</obj>");

			return builder.ToString();
		}

		public string ToJsonString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append('{');

			AppendValuesAsJson(builder, false);

			builder.Append('}');

			return builder.ToString();
		}

		public void AppendValuesAsXml(StringBuilder builder)
		{
			foreach(SmartFoxDataObjectElement param in values.Values)
			{
				param.AppendValuesAsXml(builder);
			}
		}

		public void AppendValuesAsJson(StringBuilder builder, bool urlEncode)
		{
			foreach(SmartFoxDataObjectElement param in values.Values)
			{
				param.AppendValuesAsJson(builder, urlEncode);
				builder.Append(',');
			}
			if (values.Count > 0)
				builder.Length--;		// remove terminating ','
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Each Add* helper replaces any existing field with the same name instead of throwing.
		/// </summary>
		public void AddString(string name, string value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.String;
			doe.fieldValue = value;

			values[name] = doe;
		}

		public void AddNumber(string name, int value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.Number;
			doe.fieldValue = value;

			values[name] = doe;
		}

		/// <summary>
		/// Longs and floats are tagged Number, not Float or Double, so they are written with t='n'.
		/// </summary>
		public void AddLong(string name, long value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.Number;
			doe.fieldValue = value;

			values[name] = doe;
		}

		public void AddFloat(string name, float value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.Number;
			doe.fieldValue = value;

			values[name] = doe;
		}

		public void AddObject(string name, SmartFoxDataObject value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.Object;
			doe.fieldValue = value;

			values[name] = doe;
		}

		public void AddBoolean(string name, bool value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.Boolean;
			doe.fieldValue = value;

			values[name] = doe;
		}

		public void AddList(string name, SmartFoxDataList value)
		{
			SmartFoxDataObjectElement doe = new SmartFoxDataObjectElement();
			doe.fieldName = name;
			doe.fieldType = SmartFoxDataObjectElement.FieldType.List;
			doe.fieldValue = value;

			values[name] = doe;
		}
		#endregion

		#region IDictionary Implementation
		/// <summary>
		/// Unlike Dictionary.Add, a duplicate key overwrites rather than throwing.
		/// </summary>
		public void Add(string key, SmartFoxDataObjectElement value)
		{
			this[key] = value;
		}

		public bool Remove(string key)
		{
			return values.Remove(key);
		}

		public bool TryGetValue(string key, out SmartFoxDataObjectElement value)
		{
			if (values.ContainsKey(key))
			{
				value = this[key];
				return true;
			}
			value = null;
			return false;
		}

		public ICollection<string> Keys
		{
			get { return values.Keys; }
		}

		public ICollection<SmartFoxDataObjectElement> Values
		{
			get { return values.Values; }
		}

		public IEnumerator<KeyValuePair<string, SmartFoxDataObjectElement>> GetEnumerator()
		{
			return values.GetEnumerator();
		}
		#endregion
	}
}
