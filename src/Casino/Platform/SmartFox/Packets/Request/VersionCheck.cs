/*
 * A system "verChk" request written as a single ver element whose v attribute is versionNumber,
 * for example <ver v='3'/> when it is 3.
 */
using System.Text;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	public class VersionCheck : SystemRequestBase
	{
		public VersionCheck() : base()
		{}
		
		public override void AppendAsXml(StringBuilder builder)
		{
			builder.AppendFormat("<ver v='{0}'/>", versionNumber);
		}
		
		public override string actionKey {
			get{ return "verChk"; } 
		}
		
		public int versionNumber;
	}
}
