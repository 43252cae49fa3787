using System;

namespace Wellezo.Casino.JSON
{
	/// <summary>
	/// Marks the Zoom response classes for ZoomPacketCollection.GeneratePacketJson to find. It is
	/// not inherited, so each packet class needs its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class ZoomPacketAttribute : Attribute
	{
	}
}
