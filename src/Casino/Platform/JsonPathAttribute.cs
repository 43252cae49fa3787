using System;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Marks a member of a JSON response packet with the key of the value to read. The key is
	/// looked up in the message object first and then in the body's data object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class JsonPathAttribute : Attribute
	{
		public JsonPathAttribute(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}
}
