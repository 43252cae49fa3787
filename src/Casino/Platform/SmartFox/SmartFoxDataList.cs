/*
 * Holds an ordered list of data items that serializes itself as an array. XML wraps the items in
 * an obj element of type 'a', and JSON wraps them in square brackets. Each item writes its own
 * markup through the shared item interface, so lists and objects nest recursively. The collection
 * members pass straight through to the underlying List, so insertion order is output order.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Casino.Platform.SmartFox
{
	public class SmartFoxDataList
		: IEnumerable,
		ICollection<ISmartFoxDataItem>,
		IEnumerable<ISmartFoxDataItem>,
		ISmartFoxDataItem
	{
		private IList<ISmartFoxDataItem> dataObjects;

		public SmartFoxDataList()
		{
			dataObjects = new List<ISmartFoxDataItem>();
		}

		#region IEnumerable Implementation
		IEnumerator IEnumerable.GetEnumerator()
		{
			return dataObjects.GetEnumerator();
		}
		#endregion

		public ISmartFoxDataItem this[int index]
		{
			get { return dataObjects[index]; }
			set { dataObjects[index] = value; }
		}

		/// <summary>
		/// Generic getter to handle variants
		/// </summary>
		/// <typeparam name="T">The type of the value held at the specified index.</typeparam>
		/// <param name="index">The 'index'-th element held in this SmartFoxDataObject</param>
		/// <returns></returns>
		/// <exception cref="System.InvalidCastException">Thrown if the element does not exist or the SmartFoxDataObjectElement held is not of the correct type.</exception>
		public T GetItem<T>(int index)
		{
			// Returns the item itself when it already is a T. Otherwise it unwraps a data element
			// and returns its value if that value is a T. Any other mismatch yields default(T),
			// for example 0 for int, rather than throwing. An index outside the list still throws
			// from the indexer.
			object item = this[index];

			if(item is T)
			{
				return (T)item;
			}
			else if(item is SmartFoxDataObjectElement)
			{
				SmartFoxDataObjectElement o = (SmartFoxDataObjectElement)item;
				object val = o.fieldValue;
				if(val is T)
				{
					return (T)val;
				}
			}

			return default(T);
		}

		public string ToXmlString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<obj t='a'>");

			AppendValuesAsXml(builder);

			builder.Append("</obj>");

			return builder.ToString();
		}

		public string ToJsonString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append('[');

			AppendValuesAsJson(builder, false);

			builder.Append(']');

			return builder.ToString();
		}

		public void AppendValuesAsXml(StringBuilder builder)
		{
			foreach(ISmartFoxDataItem param in dataObjects)
			{
				param.AppendValuesAsXml(builder);
			}
		}

		public void AppendValuesAsJson(StringBuilder builder, bool urlEncode)
		{
			foreach (ISmartFoxDataItem param in dataObjects)
			{
				// Array entries are written without field names, so data elements go through the
				// overload with includeKey false. For example, a number 5 followed by a string a
				// gives 5,"a", before the trailing comma is removed.
				if (param is SmartFoxDataObjectElement)
				{
					((SmartFoxDataObjectElement)param).AppendValuesAsJson(builder, false, urlEncode);
				}
				else
					param.AppendValuesAsJson(builder, urlEncode);
				builder.Append(',');
			}
			// Every item is followed by a comma, so the last one is cut off. For an empty list
			// nothing was appended and the builder is left as it was, which gives [].
			if (dataObjects.Count > 0)
				builder.Length--;		// remove terminating ','
		}

		#region ICollection Wrapper Methods
		public void Add(ISmartFoxDataItem item)
		{
			dataObjects.Add(item);
		}

		public void Clear()
		{
			dataObjects.Clear();
		}

		public bool Contains(ISmartFoxDataItem item)
		{
			return dataObjects.Contains(item);
		}

		public void CopyTo(ISmartFoxDataItem[] array, int arrayIndex)
		{
			dataObjects.CopyTo(array, arrayIndex);
		}

		public bool Remove(ISmartFoxDataItem item)
		{
			return dataObjects.Remove(item);
		}
		#endregion

		#region IDictionary Implementation
		public int Count
		{
			get { return dataObjects.Count; }
		}

		public bool IsReadOnly
		{
			get { return dataObjects.IsReadOnly; }
		}

		public IEnumerator<ISmartFoxDataItem> GetEnumerator()
		{
			return dataObjects.GetEnumerator();
		}
		#endregion
	}
}
