using System;

namespace Wellezo.Casino.Platform.PacketParsing
{
	/// <summary>
	/// Marks a member of a string packet with the position of its value among the pieces of the
	/// message (see RoomPacketElementIndex for SmartFox "%xt%" strings).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class SPathAttribute : Attribute
	{
		public SPathAttribute(int index)
		{
			this.index = index;
		}

		public int index { get; private set; }
	}
}
