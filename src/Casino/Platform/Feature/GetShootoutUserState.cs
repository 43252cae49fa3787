using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.Platform.Feature
{
	/// <summary>
	/// Asks where the player stands in a shootout; the answer is "userShootoutState". Without an
	/// id the server answers for the shootout the player is in.
	/// </summary>
	public class GetShootoutUserState : XtRequestBase
	{
		/// <summary>
		/// 0 leaves the id out.
		/// </summary>
		public int shootout_id;

		public override string commandKey
		{
			get { return "getUserShootoutState"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			if (shootout_id != 0)
			{
				paramObj.AddNumber("shootout_id", shootout_id);
			}
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
