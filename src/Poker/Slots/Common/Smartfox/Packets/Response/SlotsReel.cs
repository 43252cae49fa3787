/*
 * Holds one reel's result from a spin reply: where the reel stopped and whether it is locked.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
	public class SlotsReel
	{
		public int position;
		public bool isLocked;
		
		public SlotsReel()
		{
			
		}

		public void Populate(SmartFoxDataObject dataObject)
		{
			this.position = dataObject.GetInt("position");

			string boolStr = dataObject.GetString("isLocked");
			// The lock flag arrives as text, and only the exact lowercase "true" sets it. "True",
			// any other text, or a missing value all give false.
			this.isLocked = ((boolStr != null) && (boolStr == "true"));
		}
		
		public override string ToString ()
		{
			return string.Format ("[ {0}, {1} ]", this.position, this.isLocked);
		}
	}
}
