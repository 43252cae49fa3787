/*
 * Turns the "challengesUpdate" data list into ChallengesProgressionModel entries. Parse ignores
 * its string argument and works from the list that SPath fills.
 */
using System.Collections;
using System.Collections.Generic;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class ChallengesProgressionUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "challengesUpdate";
		#endregion
		
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataList data;

		public IList<ChallengesProgressionModel> challengesProgressionData;

		public ChallengesProgressionUpdate() : base() 
		{
		}
		
		/// <summary>
		/// Entries that are not data objects, or that the model factory returns as null, are
		/// skipped. Success needs at least one model: a list of three with one bad entry yields two
		/// models and true, and an all-bad list yields false.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null) 
			{
				return false;	
			}
			
			challengesProgressionData = new List<ChallengesProgressionModel>();
			
			for (int i = 0, iCount = data.Count; i < iCount; i++)
			{
				SmartFoxDataObject dataObject = data.GetItem<SmartFoxDataObject>(i);
				if (dataObject == null)
				{
					continue;
				}
				
				ChallengesProgressionModel challengeProgressModel = ChallengesProgressionModel.FromSmartfoxDataObject(dataObject);
				if (challengeProgressModel == null)
				{
					continue;
				}
				
				challengesProgressionData.Add(challengeProgressModel);
			}
			
			return challengesProgressionData.Count > 0;
		}
		
		public override string commandKey 
		{
			get { return Command; }
		}

	} // end class ChallengesProgressionUpdate
}
