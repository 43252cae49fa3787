// Stands in for NGUI's UIBasicSprite: the base of sprites and textures, with a flip and a fill
// amount (the part of the image shown).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally
    }

    [SerializeField] protected Flip mFlip = Flip.Nothing;
    [SerializeField] protected float mFillAmount = 1f;

    public Flip flip
    {
        get { return mFlip; }
        set
        {
            if (mFlip != value)
            {
                mFlip = value;
                MarkAsChanged();
            }
        }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (mFillAmount != clamped)
            {
                mFillAmount = clamped;
                MarkAsChanged();
            }
        }
    }
}
