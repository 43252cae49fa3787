using System.Text;

namespace Wellezo.Casino.Platform.SmartFox
{
	/// <summary>
	/// A piece of a SmartFox data payload (object, list or single field) that can write itself in
	/// the XML form of the xt messages or as JSON.
	/// </summary>
	public interface ISmartFoxDataItem
	{
		string ToXmlString();

		string ToJsonString();

		void AppendValuesAsXml(StringBuilder builder);

		void AppendValuesAsJson(StringBuilder builder, bool urlEncode);
	}
}
