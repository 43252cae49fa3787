/*
 * Exposes the "xpEarned" data object, reading one key on every access with no null check on data:
 * level from "level", earned xp from "xpDelta", current xp from "xp" and the level end from
 * "xpLevelEnd".
 */
using System.Text;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class ExperienceEarned : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "xpEarned";
		
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		public int level {
			get {
				return data.GetInt("level");
			}
		}
		
		public string reason {
			get {
				return data.GetString("reason");
			}
		}
		
		public int experienceEarned {
			get {
				return  data.GetInt("xpDelta");
			}
		}
		
		public int currentExperience {
			get {
				return data.GetInt("xp");
			}
		}
		
		public int experienceLevelEnd {
			get {
				return data.GetInt("xpLevelEnd");
			}
		}
		
		public override string commandKey {
			get { return Command; }
		}
	}
}
