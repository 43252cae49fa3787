using System;
using System.Collections.Generic;
using System.Reflection;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A a packet class that encapsulates all the cards useed in the all in show down
	///
	/// The class encapsulates  the following communication body that come from 
	/// the shout.
	///
	/// "allInWar~0~1~1057629990~0~544.0~12~3~284~3"
	///
	/// </summary> 
	[SmartFoxPacket]
	public class AllInWar : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "allinwar";
		#endregion

		#region Inner Classes
		/// <summary>
		/// An internal class that describes the communication body of each hand.
		/// </summary>
		public class Hand
		{
			#region Members
			/// <summary>
			/// Filled once per type by the static constructor, so each Hand only reads the cache
			/// instead of scanning attributes again.
			/// </summary>
			private static Dictionary<MemberInfo, Attribute> attributeCache;


			[SPath(0)]
			public int seatNumber;


			public List<SmartfoxCard> holeCards;
			#endregion
			
			/// <summary>
			///  Registration to get attribute data from the contianing class. 
			/// </summary>
			static Hand()
			{
				attributeCache = PathAttributeUtilities.GenerateAttributeCache(typeof(Hand), typeof(SPathAttribute));
			}

			/// <summary> 
			/// Constructor of the Hand class. 
			/// dataObj will the the all in war communication body
			/// Starting index index is the index to slice the array from indepdent on the 
			/// order of the packets coming after
			/// </summary>
			public Hand(string[] dataObj, int startingIndex)
			{
				// SPath indices are taken relative to startingIndex, so seatNumber with SPath(0)
				// reads dataObj[startingIndex].
				PathAttributeUtilities.PopulateSPathAttributeData(this, dataObj, startingIndex, attributeCache);
				holeCards = new List<SmartfoxCard>();
				// The two hole cards follow the seat as rank/suit pairs at startingIndex+1..+2 and
				// startingIndex+3..+4.
				holeCards.Add(SmartfoxCard.Parse(dataObj[startingIndex + 1], dataObj[startingIndex + 2]));
				holeCards.Add(SmartfoxCard.Parse(dataObj[startingIndex + 3], dataObj[startingIndex + 4]));
			}
		};
		#endregion
		
		#region Properties

		public List<Hand> hands { get; private set; }

		#endregion

		#region Methods
		/// <summary>
		/// Constructor
		/// </summary>
		public AllInWar() : base() 
		{
			// Starts empty, so hands is never null, even when Parse returns false or finds no
			// hands.
			hands = new List<Hand>();
		}
		
		/// <summary>
		/// The method that actual parses the incoming packet.
		/// The hands list will be populated with hand in the order that it come
		/// out of the packet.
		/// </summary>
		/// <param name="data">
		/// one comman seperated string list.
		/// 
		/// A <see cref="System.String[]"/>
		/// </param>
		/// <returns>
		/// true if the packet can be parsed successfuly, false if not
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool Parse(string[] data)
		{
			//4 elements in the packet + the command key
			int startingIndex = 4;
			
			// Fewer than four elements fails. Exactly four or five elements still returns true,
			// but with no hands.
			if(data.Length < startingIndex)
			{
				return false;
			}
			
			//5 elements in the hand body declared above
			int eachHandIndexSize = 5;
			
			//parsing the entire packet
			for(int index = 0, count = data.Length - 1; startingIndex + index * eachHandIndexSize < count; index++)
			{
				// A hand is read whenever its first index is below Length - 1. For example, 15
				// elements give hands at indices 4 and 9, and index 14 is never a hand start.
				Hand hand = new Hand(data, startingIndex + index * eachHandIndexSize);
				hands.Add(hand);
			}
			
			return true;
		}
		
		#endregion
		
		#region Protected Properties
		
		public override string commandKey 
		{
			get { return Command; }
		}
		#endregion
	}
} // end ns Packets.Response
