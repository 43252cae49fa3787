using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// Base of the presence subscription requests: a list of player ids sent to the zone's
	/// extension from the lobby or to the table's from a table.
	/// </summary>
	public abstract class PlayerPresenceRequest : XtRequestBase
	{
		public const string PlayerIdsKey = "ids";

		private readonly List<string> playerIds = new List<string>();

		protected PlayerPresenceRequest(bool isLobby)
		{
			this.isLobby = isLobby;
		}

		public bool isLobby { get; private set; }

		public void AddPlayerId(string snuid)
		{
			playerIds.Add(snuid);
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, isLobby ? XtNameLobby : XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			SmartFoxDataList ids = new SmartFoxDataList();
			for (int i = 0; i < playerIds.Count; i++)
			{
				ids.Add(new SmartFoxDataListElement(i, playerIds[i]));
			}
			paramObj.AddList(PlayerIdsKey, ids);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}

	/// <summary>
	/// Subscribes to the presence of the players added; the server answers with
	/// playerPresenceUpdate now and whenever one of them moves.
	/// </summary>
	public class PlayerPresenceSubscribe : PlayerPresenceRequest
	{
		public PlayerPresenceSubscribe(bool isLobby) : base(isLobby)
		{
		}

		public override string commandKey
		{
			get { return "playerPresenceSubscribe"; }
		}
	}
}
