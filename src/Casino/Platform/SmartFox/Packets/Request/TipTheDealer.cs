namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Class defines the tipTheDealer method for the client in the 
	/// Texas Holdem.
	/// </summary>
	public class TipTheDealer : XtRequestBase
	{
		/// <summary>
		/// Sent as a long under the key amount.
		/// </summary>
		public long amount;
		
		/// <summary>
		/// Seat number of the tipping player
		/// </summary>
		public  int seatNumber;
    
		#region Methods
		/// <summary>
		/// Default Constructor
		/// </summary>
		public TipTheDealer() : base() 
		{
		}
		#endregion

		#region Properties
		public override string commandKey 
		{
			get { return "tipTheDealer"; }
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
			paramObj.AddLong("amount", amount);
			// The seat number travels under the key sit, not seatNumber.
			paramObj.AddNumber("sit", seatNumber);
			
			//Add the command
			paramObj.AddString(CommandParamKey, commandKey);
			dataObject.AddObject(ParamKey, paramObj);
			
			//Add the room
			dataObject.AddString(NameKey, "gameRoom");
			// The command name goes into the packet twice: inside the param object under
			// CommandParamKey and at the top level under CommandKey.
			dataObject.AddString(CommandKey, commandKey);
		}
		#endregion
	}
}
