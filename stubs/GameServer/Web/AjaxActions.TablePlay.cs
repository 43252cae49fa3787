// Stands in for the AJAX side of table play: the switches of the table features, which the
// levers answer lists as featureEnables.
namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The table, its gifts and the table invites.
        /// </summary>
        public static readonly string[] TablePlayFeatures =
        {
            "PokerTableFeature"
        };
    }
}
