/*
 * Each constant here is a compile-time alias for one FieldType value, so a check like fieldType ==
 * DataType.STRING compares enum values directly, and the aliases can also serve as switch case
 * labels.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Names for the field types of parsed data elements, for comparing with
	/// SmartFoxDataObjectElement.fieldType.
	/// </summary>
	public static class DataType
	{
		public const SmartFoxDataObjectElement.FieldType STRING = SmartFoxDataObjectElement.FieldType.String;

		public const SmartFoxDataObjectElement.FieldType NUMBER = SmartFoxDataObjectElement.FieldType.Number;

		public const SmartFoxDataObjectElement.FieldType DOUBLE = SmartFoxDataObjectElement.FieldType.Double;

		public const SmartFoxDataObjectElement.FieldType BOOLEAN = SmartFoxDataObjectElement.FieldType.Boolean;

		public const SmartFoxDataObjectElement.FieldType OBJECT = SmartFoxDataObjectElement.FieldType.Object;

		/// <summary>
		/// ARRAY stands for the List field type; this class has no member named LIST.
		/// </summary>
		public const SmartFoxDataObjectElement.FieldType ARRAY = SmartFoxDataObjectElement.FieldType.List;
	}
}
