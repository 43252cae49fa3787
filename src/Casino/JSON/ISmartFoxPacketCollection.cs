using System.Collections.Generic;
using System.Reflection;
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.JSON
{
	/// <summary>
	/// Lookup of SmartFox packet classes by action key, as the packet handlers use it.
	/// </summary>
	public interface ISmartFoxPacketCollection
	{
		/// <summary>
		/// A new packet of the class mapped to the action, or null for an unknown action.
		/// </summary>
		ISmartFoxPacket GetPacketByAction(string type);

		/// <summary>
		/// The members of that class to fill and the path of each (an XPath or JSON key string, or
		/// an SPath index), or null for an unknown action.
		/// </summary>
		Dictionary<MemberInfo, object> GetPacketFieldsByAction(string type);
	}
}
