
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A failed login response packet.
	/// IMPORTANT: Please make sure that any changes you make here are also
	/// reflected in the SfaPacketParser class, in the IsKnownLogKo() method.
	/// </summary>
	[SmartFoxPacket]
	public class LogKo : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "logKO";
		
		/// <summary>
		/// errorType compares the server text with these strings exactly, including spacing and
		/// punctuation. Any other text maps to None. Changing one also needs the matching change in
		/// SfaPacketParser.IsKnownLogKo.
		/// </summary>
		private const string SESSION_EXPIRED 			= "Session expired.  Please reload the application to continue.";
		private const string INVALID_USERNAME 			= "Invalid Username. Try removing and reinstalling the application. If the problem persists, email support@help.example";
		private const string WRONG_PASSWORD 			= "Wrong password. Email support@help.example to report this bug.";
		private const string CLIENT_END_OF_LIFE 		= "Client version no longer supported. Please reload the application to try again.";
		private const string ALREADY_IN_USE				= "Your username is already in use. Please close all browser windows and try again. If the error persists, contact support@help.example";
		
		/// <summary>
		/// LogKo error types
		/// </summary>
		public enum LogKoError
		{
			/// <summary>
			/// No error
			/// </summary>
			None,
			
			/// <summary>
			/// Session expired
			/// </summary>
			SessionExpired,
			
			/// <summary>
			/// Invalid username
			/// </summary>
			InvalidUserName,
			
			/// <summary>
			/// Wrong password
			/// </summary>
			WrongPassword,
			
			/// <summary>
			/// Client no longer supported
			/// </summary>
			ClientNoLongerSupported,
			
			/// <summary>
			/// Username already in use
			/// </summary>
			UserNameAlreadyInUse
		}
		
	    /// <summary>
        /// Gets the command key.
	    /// </summary>
	    public override string commandKey
        {
            get { return Command; }
        }
        
		/// <summary>
		/// The error message. 
		/// </summary>
		public string errorString
		{
			get
			{
				// A missing "err" key gives an empty string, which errorType maps to None.
				if(dataObject.ContainsKey("err") == true)
				{
					// The cast requires the stored value to be a string. Any other type throws
					// InvalidCastException.
					return (string)dataObject["err"].fieldValue;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Error string's localized key.
		/// </summary>
		/// <value>The localized error string's key.</value>
		public string errorStringLocKey
		{
			get
			{
				// Each error type has its own "sfx.err." key. A value not listed falls back to the
				// key used for None.
				switch(errorType)
				{
					case LogKoError.None: 						return "sfx.err.None";
					case LogKoError.SessionExpired: 			return "sfx.err.Expired";
					case LogKoError.InvalidUserName: 			return "sfx.err.InvalidUserName";
					case LogKoError.WrongPassword: 				return "sfx.err.WrongPassword";
					case LogKoError.ClientNoLongerSupported: 	return "sfx.err.ClientNoLongerSupported";
					case LogKoError.UserNameAlreadyInUse: 		return "sfx.err.UserNameAlreadyInUse";				
				} 
				return "sfx.err.None";

			}
		}		
		
		/// <summary>
		/// The error type enum value.
		/// </summary>
		/// <value>The type of error we have.</value>
		public LogKoError errorType
		{
			get
			{
				// Matched again on every access, and errorString reads dataObject each time.
				switch(errorString)
				{
					case SESSION_EXPIRED: 			return LogKoError.SessionExpired;
					case INVALID_USERNAME: 			return LogKoError.InvalidUserName;
					case WRONG_PASSWORD: 			return LogKoError.WrongPassword;
					case CLIENT_END_OF_LIFE: 		return LogKoError.ClientNoLongerSupported;
					case ALREADY_IN_USE: 			return LogKoError.UserNameAlreadyInUse;				
				} 
				return LogKoError.None;
			}
		}
		/// <summary>
		/// Explicit interface member that forwards to the base SetDataObject.
		/// </summary>
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	}
	
}
