using System;
using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Handler;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// An extension request whose parameters are given as a plain dictionary, the way JSON values
	/// are held: strings, numbers, bools, lists and nested dictionaries. They are sent in the
	/// ParamKey object of the xt data object, to the extension named by extensionType.
	/// </summary>
	public abstract class XtJsonRequestBase : XtRequestBase
	{
		protected abstract ExtensionType extensionType { get; }

		protected abstract void PopulateParameters(Dictionary<string, object> parameters);

		public static string GetExtensionName(ExtensionType extensionType)
		{
			switch (extensionType)
			{
			case ExtensionType.Lobby:
				return XtNameLobby;
			case ExtensionType.GameRoom:
				return XtNameGameRoom;
			case ExtensionType.CasinoGame:
				return CasinoRequestBase.XtNameCasinoGame;
			default:
				throw new ArgumentOutOfRangeException("extensionType", extensionType, "Unknown extension type");
			}
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			PopulateParameters(parameters);

			dataObject.AddString(NameKey, GetExtensionName(extensionType));
			dataObject.AddString(CommandKey, commandKey);
			dataObject.AddObject(ParamKey, JsonHandler.ToDataObject(parameters));
		}
	}
}
