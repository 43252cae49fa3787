/*
 * Shared parsing for slots replies. Parse reads the status, sets isError and copies the error code
 * and message on failure. It then always calls ParseAfterErrorCheck, which subclasses override to
 * read their own fields, and returns that method's result.
 */
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
	public abstract class SlotsResponseBase : JsonXtResponseBase, ISmartFoxJsonResponsePacket
	{
		public SlotsResponseBase()
		{
			// The defaults stand for a successful reply, so a success reports code 0 and
			// "success".
			this.errorCode = 0;
			this.errorMessage = "success";
		}

		#region Error Status
		
		/// <summary>
		/// True for error, false for success, and null when the status is missing or is neither of
		/// the two expected values.
		/// </summary>
		public bool? isError { get; private set; }
		public int errorCode { get; private set; }
		public string errorMessage { get; private set; }

		public string GetErrorMessage()
		{
			return this.errorMessage;
		}
		
		public int GetErrorCode()
		{
			return this.errorCode;
		}

		#endregion

		public override bool Parse(SmartFoxDataObject dataObject)
		{
			// Grab the status of the response
			// The status must be present
			if (!dataObject.ContainsKey("status"))
			{
				Casino.Singleton<Log>.instance.Error("Got a " + this.commandKey + " that didn't have a status");
				this.isError = null;
			}
			else
			{
				string status = dataObject.GetString("status");
				if (status == "error")
				{
					isError = true;
					errorCode = dataObject.GetInt("errorCode");
					// Error code and message replace the defaults only on an error status.
					errorMessage = dataObject.GetString("message");
				}
				else if (status == "success")
				{
					isError = false;
				}
				else
				{
					// The status has to be one of these two
					Casino.Singleton<Log>.instance.Error("Got a " + this.commandKey + " with malformed status: {0}", status);
					this.isError = null;
				}
			}

			// Runs even when isError is true or null, so subclass parsing also runs on error
			// replies.
			return this.ParseAfterErrorCheck(dataObject);
		}
		
		public virtual bool ParseAfterErrorCheck(SmartFoxDataObject dataObject)
		{
			return true;
		}
	}
}
