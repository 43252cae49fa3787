/*
 * Builds the "hyperFindMttRoom2" extension request for a group. PopulateDataObject writes the
 * fixed name "texasLogin" and the command key, then nests a parameter object that carries groupId.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
public class HyperFindMttRoomV2 : XtRequestBase
{
        public int groupId;

        public override string commandKey
        {
            get
            {
                return "hyperFindMttRoom2";
            }
        }

        protected override void PopulateDataObject (SmartFoxDataObject dataObject)
        {
            dataObject.AddString (NameKey, "texasLogin");
            dataObject.AddString (CommandKey, commandKey);

            var paramObject = new SmartFoxDataObject ();

            // groupId is an int but is sent as a long.
            paramObject.AddLong ("groupId", groupId);

            dataObject.AddObject (ParamKey, paramObject);
        }
    }
}
