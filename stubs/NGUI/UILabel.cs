// Stands in for NGUI's UILabel: a widget showing text. It holds the text, the colours (the
// widget's colour and the gradient's top and bottom), its dynamic font and size, and whether
// [rrggbb]-style markup in the text is read; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] private string mText = string.Empty;
    [SerializeField] private bool mEncoding = true;
    [SerializeField] private Color mGradientTop = Color.white;
    [SerializeField] private Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] private Font mTrueTypeFont;
    [SerializeField] private int mFontSize = 16;

    public string text
    {
        get { return mText; }
        set
        {
            string newText = value ?? string.Empty;
            if (mText != newText)
            {
                mText = newText;
                MarkAsChanged();
            }
        }
    }

    public bool supportEncoding
    {
        get { return mEncoding; }
        set { mEncoding = value; }
    }

    public Color gradientTop
    {
        get { return mGradientTop; }
        set { mGradientTop = value; }
    }

    public Color gradientBottom
    {
        get { return mGradientBottom; }
        set { mGradientBottom = value; }
    }

    public Font trueTypeFont
    {
        get { return mTrueTypeFont; }
        set { mTrueTypeFont = value; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; }
    }
}
