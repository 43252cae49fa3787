using UnityEngine;

namespace Wellezo.Poker.UI.Avatar
{
    /// <summary>
    /// A texture widget that fills its whole size with any picture without distorting it: the
    /// picture is scaled to cover the widget and the part that does not fit is cut off evenly on
    /// both sides (a wide picture in a square loses its left and right edges).
    /// </summary>
    public class StretchableTexture : UITexture
    {
        public new Texture mainTexture
        {
            get { return base.mainTexture; }
            set
            {
                base.mainTexture = value;
                FitPicture();
            }
        }

        public new int width
        {
            get { return base.width; }
            set
            {
                base.width = value;
                FitPicture();
            }
        }

        public new int height
        {
            get { return base.height; }
            set
            {
                base.height = value;
                FitPicture();
            }
        }

        /// <summary>
        /// Picks the part of the picture shown: all of it along the side that fits, the middle of
        /// it along the other.
        /// </summary>
        private void FitPicture()
        {
            Texture picture = base.mainTexture;
            if (picture == null || picture.width <= 0 || picture.height <= 0 || base.width <= 0 || base.height <= 0)
            {
                uvRect = new Rect(0f, 0f, 1f, 1f);
                return;
            }

            float pictureAspect = (float)picture.width / picture.height;
            float widgetAspect = (float)base.width / base.height;
            if (pictureAspect > widgetAspect)
            {
                float shown = widgetAspect / pictureAspect;
                uvRect = new Rect((1f - shown) / 2f, 0f, shown, 1f);
            }
            else
            {
                float shown = pictureAspect / widgetAspect;
                uvRect = new Rect(0f, (1f - shown) / 2f, 1f, shown);
            }
        }
    }
}
