using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;

namespace Wellezo.Casino.Unity.UI.CustomColor
{
	/// <summary>
	/// Keeps the last colour for each channel and a multicast callback for each channel. Setting a
	/// colour notifies that channel's subscribers only when the colour changes.
	/// </summary>
	public class CustomColorManager : Singleton<CustomColorManager>
	{
		public const string Channel = "CustomColor";

		public delegate void ColorUpdated(string channel, Color newColor);

		Dictionary<string, ColorUpdated> colorUpdateTable = 
			new Dictionary<string, ColorUpdated>();

		Dictionary<string, Color> colorPerChannel =
			new Dictionary<string, Color>();

		/// <summary>
		/// Subscribes to a channel of updates
		/// </summary>
		/// <param name='channel'>
		/// The channel to subscribe to
		/// </param>
		/// <param name='eventDelegate'>
		/// The callback to trigger once a color is updated
		/// </param>
		public void SubscribeToChannel(string channel, ColorUpdated eventDelegate)
		{
			if(string.IsNullOrEmpty(channel))
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "Got a null or empty channel to subscribe to. Ignoring the request");
				return;
			}
			
			if(colorUpdateTable.ContainsKey(channel))
			{
				// Subscribing the same delegate twice adds it twice, so it is called twice on each
				// update.
				colorUpdateTable[channel] += eventDelegate;
			}
			else
			{
				colorUpdateTable[channel] = eventDelegate;
			}
		}
		
		/// <summary>
		/// Unsubscribes from a channel of updates
		/// </summary>
		/// <param name='channel'>
		/// The channel to unsubscribe from
		/// </param>
		/// <param name='eventDelegate'>
		/// The callback to remove from the channel's event
		/// </param>
		public void UnsubscribeFromChannel(string channel, ColorUpdated eventDelegate)
		{
			if(string.IsNullOrEmpty(channel))
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "Got a null or empty channel to unsubscribe from. Ignoring the request");
				return;
			}
			
			if(!colorUpdateTable.ContainsKey(channel))
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "Got a request to unsubscribe from a channel that does not exist. channel={0}",
				                     channel);
				return;
			}
			
			// Removing the last subscriber leaves the key in place with a null value, and
			// SetChannelColor checks for that.
			colorUpdateTable[channel] -= eventDelegate;
		}
		
		/// <summary>
		/// Gets the color of the channel.
		/// </summary>
		/// <returns>
		/// The channel color.
		/// </returns>
		/// <param name='channel'>
		/// The channel to get the color for.
		/// </param>
		public Color GetChannelColor(string channel)
		{
			return GetChannelColor(channel, Color.white);
		}
		
		/// <summary>
		/// Gets the color of the channel.
		/// </summary>
		/// <returns>
		/// The channel color.
		/// </returns>
		/// <param name='channel'>
		/// The channel to get the color for.
		/// </param>
		/// <param name='defaultColor'>
		/// The default color to return if the channel wasn't found
		/// </param>
		public Color GetChannelColor(string channel, Color defaultColor)
		{
			// Only subscribe and unsubscribe filter out null or empty channels. Here a null
			// channel makes ContainsKey throw ArgumentNullException.
			if(colorPerChannel.ContainsKey(channel))
			{
				return colorPerChannel[channel];
			}
			
			return defaultColor;
		}
		
		/// <summary>
		/// Sets the channel color to a new color.
		/// Will trigger a channel update event if the new channel is different
		/// </summary>
		/// <param name='channel'>
		/// The channel to set the color for.
		/// </param>
		/// <param name='color'>
		/// The new color for the channel.
		/// </param>
		public void SetChannelColor(string channel, Color newColor)
		{
			// The first set on a channel always counts as a change. The colour is stored before
			// listeners are checked, so GetChannelColor returns it even when nobody is subscribed.
			bool colorChanged = !colorPerChannel.ContainsKey(channel) || colorPerChannel[channel] != newColor;
			
			colorPerChannel[channel] = newColor;
			
			if(!colorChanged)
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "SetChannelColor called with the channel's current color. Not sending any event. channel={0}, color={1}", 
				                     channel, newColor);
				return;
			}
			
			if(colorUpdateTable.ContainsKey(channel) && colorUpdateTable[channel] != null)
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "Updated color for channel, sending update event. channel={0}, color={1}", 
				                     channel, newColor);
				colorUpdateTable[channel](channel, newColor);
			}
			else
			{
				Log.instance.Channel(CustomColorManager.Channel,
				                     "Updated color for channel. There are no event listeners. channel={0}, color={1}", 
				                     channel, newColor);
			}
		}
	}
}
