/*
 * Base for remote services that joins player message codes from the shared EconomyManager instance
 * into a comma-separated string and exposes a fixed rejected-request code; subclasses supply the
 * connection.
 */
using System.Collections.Generic;
using System.Text;
using Economy;

/** This abstract class contains all the common logic that applies to every remote service, conccretions of this class implement connection
 * to the remote service.
 **/
namespace Economy
{
	public abstract class AbstractRemoteService
	{
		public const int SERVER_REJECTED_REQUEST_CODE = 428;

		bool airplaneMode = false;

		#region Public API
		public bool AirplaneMode {
			get {
				return airplaneMode;
			}
			private set {
				airplaneMode = value;
			}
		}
		
		public void Initialize(string apiUri, string authorizationHeaderFormat) {
		}
		#endregion
		#region MonoBehaviour methods
		public void OnDestroy() {
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Yields an empty string until the manager has started, so no player messages are read
		/// before then.
		/// </summary>
		protected string GetAcknowledgePlayerMessageCodes() {
			if ( ! EconomyManager.GetInstance().HasStarted() ) {
				return string.Empty;
			}

			StringBuilder message = new StringBuilder();
			// Commas go only between codes, so codes 3 and 7 give "3,7"; an empty message list
			// gives an empty string.
			bool firstCode = true;

			List<PlayerMessage> playerMessages = EconomyManager.GetInstance().GetPlayerMessages( true );
			foreach( PlayerMessage plMsg in playerMessages ) {
				if( !firstCode ){
					message.Append(",");
				}
				
				message.Append(plMsg.Code);
				firstCode = false;
			}
			return message.ToString();
		}

		/// <summary>
		/// Exposes the constant through an instance method, so callers holding a service can
		/// compare response codes.
		/// </summary>
		public int GetServerRejectedRequestCode() {
			return SERVER_REJECTED_REQUEST_CODE;
		}
		#endregion
	}
}
