namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Class defines the standUp method for the client in the 
	/// Texas Holdem.
	/// </summary>
	public class StandUp : XtRequestBase
	{
		#region Methods
		/// <summary>
		/// Default Constructor
		/// </summary>
		public StandUp() : base() 
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Command name placed at the top level of the packet under CommandKey.
		/// </summary>
		public override string commandKey 
		{
			get { return "standUp"; }
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Overrides the base create packet method.
		/// </summary>
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			//Add the room
			dataObject.AddString(NameKey, "gameRoom");
			
			//Add the command
			dataObject.AddString(CommandKey, commandKey);
			
			//Add the param object
			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			// The param object stays empty, because standing up needs nothing beyond the room name
			// and the command.
			dataObject.AddObject(ParamKey, paramObj);			
		}
		#endregion
		
	}
}
