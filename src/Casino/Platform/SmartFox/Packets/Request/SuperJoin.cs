namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	public class SuperJoin : XtRequestBase
	{
		/// <summary>
		/// When true, the request also carries autoRoom set to 1. When false, that key is left out
		/// entirely rather than sent as 0.
		/// </summary>
		public bool shouldReturnRoomList;

		/// <summary>
		/// Sent as roomId and defaults to 1 when the caller leaves it unset.
		/// </summary>
		public int roomToJoin = 1;

		#region Methods
		/// <summary>
		/// Default Constructor
		/// </summary>
		public SuperJoin() : base() 
		{
		}
		#endregion

		#region Properties
		public override string commandKey 
		{
			get { return "superJoin"; }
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

					//Add the game key
					dataObject.AddString(NameKey, "texasLogin");
					
					//Add the param object
					SmartFoxDataObject paramObj = new SmartFoxDataObject();

					//Add room id
					paramObj.AddNumber("roomId", roomToJoin);
					
					if (shouldReturnRoomList)
					{
						paramObj.AddNumber("autoRoom", 1);
					}
					
					dataObject.AddObject(ParamKey, paramObj);			
				}
				#endregion
	}
}
