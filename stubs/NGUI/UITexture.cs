// Stands in for NGUI's UITexture: a widget showing a whole texture, or the part of it given by
// uvRect. It holds them; nothing is drawn.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public Texture mainTexture
    {
        get { return mTexture; }
        set
        {
            if (mTexture != value)
            {
                mTexture = value;
                MarkAsChanged();
            }
        }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set
        {
            mRect = value;
            MarkAsChanged();
        }
    }
}
