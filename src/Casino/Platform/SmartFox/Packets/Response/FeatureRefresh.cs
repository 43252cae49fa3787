/*
 * Reads the "featureRefresh" data object and replaces the features list with the strings found in
 * its "f" list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// ABTesting response packet
	/// </summary>
	[SmartFoxPacket]
	public class FeatureRefresh : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// All the features for this payer
		/// </summary>
		public IList<string> features { get; private set; }
		
		#region Statics

		public const string Command = "featureRefresh";
		#endregion

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		public FeatureRefresh() : base() 
		{
			// Starts as an empty list, so features is not null before the first Parse or after a
			// failed one.
			this.features= new List<string>();
		}
		
		public override string commandKey
		{ 
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			try
			{
				SmartFoxDataList list = data.GetItem<SmartFoxDataList>("f");
				int count = list.Count;
				
				IList<string> newFeatures = new List<string>(count);
				
				for (int i = 0; i < count; ++i)
				{
					var item = list.GetItem<SmartFoxDataListElement>(i);
					// Values that are not strings are dropped rather than converted.
					string feature = item.fieldValue as string;
					if (feature != null)
					{
						newFeatures.Add(feature);
					}
				}
				
				// The new list is assigned only after the loop, so a failure partway through keeps
				// the previous features; the error is logged as a warning and Parse returns false.
				this.features = newFeatures;	
			}
			catch (Exception ex)
			{
				Singleton<Log>.instance.Warning("class=\"FeatureRefresh\" msg=\"Failed to parse packet\" exception={0}", ex);
				return false;
			}
			
			return true; 
		}
	}
}
