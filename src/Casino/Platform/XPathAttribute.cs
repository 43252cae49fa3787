using System;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Marks a member of an XML response packet with the XPath of the value to read from the
	/// message, e.g. "/msg/body/@r".
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class XPathAttribute : Attribute
	{
		private readonly string xpath;

		public XPathAttribute(string xpath)
		{
			this.xpath = xpath;
		}

		public string GetXPath()
		{
			return xpath;
		}
	}
}
