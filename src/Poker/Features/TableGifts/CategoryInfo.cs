/*
 * Plain data holder for one gift category's id, display name, picture address and string name.
 */
namespace Wellezo.Poker.Features.TableGifts
{
    public class CategoryInfo
    {
        public int id{ get; set; }
        public string name { get; set; }
        public string picUrl { get; set; }
        public string strName { get; set; }

        public CategoryInfo()
        {

        }
    }
}
