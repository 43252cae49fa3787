/*
 * Component that, on Start, fills the SmartFox and Zoom packet collections from JSON text assets
 * in Resources. Each load runs inside its own AutoMarker scope, so the two parsing times are
 * measured separately. ProcessPackets is static, so it can also be called without the component.
 */
using System;

using UnityEngine;

using Wellezo.Casino.Performance;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.Zoom;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Editor
{
	public class PacketPreCompiler:Behavior
	{
		public void Start()
		{
			PacketPreCompiler.ProcessPackets();
		}

		public static void ProcessPackets()
		{
			using (AutoMarker.AutoMark ("SFXPacketParsing"))
			{
				// SmartFox is loaded before Zoom; the two loads do not depend on each other.
				CheckAndLoadPacketCollection( "smartfox", "sfxdata", SmartFoxPacketCollection.instance);
			}

			using (AutoMarker.AutoMark ("ZoomPacketParsing"))
			{
				CheckAndLoadPacketCollection( "zoom", "zoomdata", ZoomPacketCollection.instance);
			}
		}

		private static void CheckAndLoadPacketCollection(string collectionName, string fileName, IPacketCollection packetCollection)
		{
			AssertTrue(!string.IsNullOrEmpty(collectionName), "collectionName is null or empty");
			AssertTrue(!string.IsNullOrEmpty(fileName), "fileName is null or empty");
			AssertTrue(packetCollection != null, "packetCollection is null");

			//Load the collection data from resources and initialize the packet collection from its JSON text
			UnityEngine.Object collectionData = Resources.Load(fileName);
			// Resources.Load returns null for a missing asset, so this check covers both a missing
			// asset and an asset of the wrong type before its text is read.
			AssertTrue(collectionData is TextAsset, "asset is not a TextAsset");

			TextAsset collectionText = collectionData as TextAsset;
			AssertTrue(collectionText != null, "textAsset is null");
			// The whole text of the asset is passed to the collection, which does its own JSON
			// parsing.
			packetCollection.InitFromJson(collectionText.text);
		}
	}
}
