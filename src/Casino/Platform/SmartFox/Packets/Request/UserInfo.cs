/*
 * Builds the getUserInfo request sent under the "texasLogin" name. PopulateDataObject writes the
 * command and name at the top level, then adds a parameter object that repeats the command and
 * carries xp, casino_gold and rake. Each of those three is sent as its own value, or as 1 when it
 * was left null. celebrateWinnerPrice is sent only when it has been set.
 */
namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Class describing the getUserInfo request
	/// </summary>
	public class UserInfo : XtRequestBase
	{
		#region Properties
		public int?  xp;
		
		public int?  casinoGold;
		
		public int? rake;
		
		public int?  celebrateWinnerPrice;
		
		public override string commandKey 
		{
			get { return "getUserInfo"; }
		}
		#endregion
		
		#region Constructor/Destructor
		/// <summary>
		/// Constructor
		/// </summary>
		public UserInfo() : base() 
		{
		}

		#endregion
		
		#region Protected Methods
		/// <summary>
		/// Overrides the base create packet method.
		/// </summary>
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			//Add the command
			dataObject.AddString(CommandKey, commandKey);
			
			//Add the room
			dataObject.AddString(NameKey, "texasLogin");
			
			//Add the param object
			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString(CommandParamKey, commandKey);
			
			// A null xp is still sent, as the value 1, so this key is always present; casino_gold
			// and rake below follow the same rule.
			if(xp != null)
			{
				paramObj.AddNumber("xp", (int)xp);
			}
			else
			{
				paramObj.AddNumber("xp", 1);
			}
			
			if(casinoGold != null)
			{
				paramObj.AddNumber("casino_gold", (int)casinoGold);
			}
			else
			{
				paramObj.AddNumber("casino_gold", 1);
			}
			
			if(rake != null)
			{
				paramObj.AddNumber("rake", (int)rake);
			}
			else
			{
				paramObj.AddNumber("rake", 1);
			}
			
			// Unlike the three fields above, this key is left out of the parameters entirely when
			// the value is null.
			if(celebrateWinnerPrice != null)
			{
				paramObj.AddNumber("celebrateWinnerPrice", (int)celebrateWinnerPrice);
			}
			
			dataObject.AddObject(ParamKey, paramObj);		
			
		}
		#endregion
	}
}
