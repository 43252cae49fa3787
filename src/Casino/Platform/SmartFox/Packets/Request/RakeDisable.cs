namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Class defines the disable rake method for the client in the 
	/// Texas Holdem.
	/// </summary>
	public class RakeDisable : XtRequestBase
	{
		#region Methods
		/// <summary>
		/// Default Constructor
		/// </summary>
		public RakeDisable() : base() 
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Command name read by PopulateDataObject below.
		/// </summary>
		public override string commandKey 
		{
			get { return "rakeDisable"; }
		}
		#endregion
    
		#region Protected Methods
		/// <summary>
		/// Overrides the base create packet method.
		/// </summary>
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			//Add the param object
			SmartFoxDataObject paramObj = new SmartFoxDataObject();

			//Add the room
			dataObject.AddString(NameKey, "gameRoom");
			// The param object is empty. Here it is added before the command string, the reverse
			// of the order StandUp uses.
			dataObject.AddObject(ParamKey, paramObj);	
			
			//Add the command
			dataObject.AddString(CommandKey, commandKey);
		}
		#endregion
	}
}
