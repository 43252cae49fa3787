/*
 * Parses one friend entry from the friend list reply, whose fields sit under short keys, into
 * mostly read-only values. Names are HTML-decoded, the sex field becomes a female flag, and the
 * last-login seconds become a nullable date.
 */
using System;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.FriendManagement
{
	public class BaseFriendListData
	{
		const string FirstNameKey = "1";
		const string LastNameKey = "2";
		const string IsAppUserKey = "3";
		const string SexKey = "4";
		const string UidNumberKey = "5";
		const string IsWellezoInstalledKey = "f";	
		const string LastWellezoLoginKey = "g";
		const string SnidKey = "i";
		const string IsMobileUserKey = "j";
		
		const string FemaleSexKey = "F";
		const string ProfilePictureUrlKey = "pic";
		const string LargeProfilePictureUrlKey = "pic_large";
		
		public const string InternalId = "BaseFriendData";
		
		public readonly Snid Snid;
		public readonly Uid Uid;
		
		public readonly string firstName;
		public readonly string lastName;
		public readonly bool IsFemale;
		public readonly bool IsWellezoInstalled;
		public readonly DateTime? LastWellezoLogin;
		public readonly bool IsMobileUser;
		
		public string largeProfilePictureUrl;
		public string profilePictureUrl;
		
		public BaseFriendListData(CheckableDictionary dict)
		{
			// Snid is read with the strict getter; every other field falls back to a default when
			// absent.
			Snid = new Snid(dict.GetIntStrict(SnidKey));
			Uid = new Uid(dict.GetString(UidNumberKey, string.Empty));

			string tmpFirstName = dict.GetString(FirstNameKey, string.Empty);
			tmpFirstName = CasinoUtility.DecodeHTMLString(tmpFirstName);

			string tmpLastName = dict.GetString(LastNameKey, string.Empty);
			tmpLastName = CasinoUtility.DecodeHTMLString(tmpLastName);

			firstName = tmpFirstName;
			lastName = tmpLastName;
			// True only for the exact, case-sensitive value "F"; any other value, or a missing
			// one, gives false.
			IsFemale = dict.GetString(SexKey, string.Empty).Equals(FemaleSexKey);
			IsWellezoInstalled = dict.GetBool(IsWellezoInstalledKey, false);
			IsMobileUser = dict.GetBool(IsMobileUserKey, false);
			profilePictureUrl = dict.GetString(ProfilePictureUrlKey, string.Empty);
			// Falls back to the small picture URL, so both are the same when pic_large is missing.
			largeProfilePictureUrl = dict.GetString(LargeProfilePictureUrlKey, profilePictureUrl);
			
			// Seconds since the Unix epoch. A value of 0 or missing, or any value up to 1, leaves
			// LastWellezoLogin null.
			double secs =  dict.GetDouble(LastWellezoLoginKey, 0);
			
			if (secs > 1) {
                LastWellezoLogin = ExtensionMethods.FromUnixTimeInSeconds (secs);
			}
			else {
				LastWellezoLogin =  null;
			}
		}
		
		
		/// <summary>
		/// The instance and static forms return the same constant, so code holding either an object
		/// or only the type can get the id.
		/// </summary>
		public string GetComponentId()
		{
			return BaseFriendListData.InternalId;
		}
		
		public static string ComponentId 
		{
			get {
				return BaseFriendListData.InternalId;
			}
		}
		
		public override string ToString ()
		{
			// Leaves out largeProfilePictureUrl.
			return string.Format ("[BaseFriendListData: componentId={0}, snid={1}, uid={2}, firstName={3}, lastName={4}, isFemale={5}, isWellezoInstalled={6}, lastWellezoLogin={7}, isMobileUser={8}, profilePictureUrl={9}]", InternalId, Snid, Uid, firstName, lastName, IsFemale, IsWellezoInstalled, LastWellezoLogin, IsMobileUser, profilePictureUrl);
		}
    }
}
