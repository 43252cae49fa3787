using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.Platform.Feature
{
	/// <summary>
	/// Asks where the player stands in every shootout; the answer is "userShootoutStates".
	/// </summary>
	public class GetShootoutUserStates : XtRequestBase
	{
		public override string commandKey
		{
			get { return "getUserShootoutStates"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);
			dataObject.AddObject(ParamKey, new SmartFoxDataObject());
		}
	}
}
