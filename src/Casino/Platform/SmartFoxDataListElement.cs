using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// One item of a SmartFoxDataList. Its name is its position in the list, which the XML form
	/// writes as the var name and the JSON form leaves out.
	/// </summary>
	public class SmartFoxDataListElement : SmartFoxDataObjectElement
	{
		public SmartFoxDataListElement()
		{
		}

		public SmartFoxDataListElement(int index, object value)
		{
			fieldName = index.ToString();
			fieldType = FieldTypeFromValue(value);
			fieldValue = value;
		}

		/// <summary>
		/// Like FieldTypeFromObject, but nested data objects and lists keep their own types, so
		/// that they are written as obj elements.
		/// </summary>
		public static FieldType FieldTypeFromValue(object value)
		{
			if (value is SmartFoxDataObject)
			{
				return FieldType.Object;
			}
			if (value is SmartFoxDataList)
			{
				return FieldType.List;
			}
			if (value is string)
			{
				return FieldType.String;
			}
			if (value is float || value is double)
			{
				// Written with t='n' like the other numbers.
				return FieldType.Number;
			}
			return FieldTypeFromObject(value);
		}
	}
}
