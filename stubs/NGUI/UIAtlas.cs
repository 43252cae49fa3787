// Stands in for NGUI's UIAtlas: a set of named sprites on one texture. It holds the sprite names;
// a replacement atlas, when set, answers in its place.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public List<string> spriteNames = new List<string>();

    [SerializeField] private UIAtlas mReplacement;

    public UIAtlas replacement
    {
        get { return mReplacement; }
        set
        {
            // An atlas can't stand in for itself.
            UIAtlas rep = value;
            if (rep == this)
            {
                rep = null;
            }
            mReplacement = rep;
        }
    }

    public BetterList<string> GetListOfSprites()
    {
        if (mReplacement != null)
        {
            return mReplacement.GetListOfSprites();
        }
        BetterList<string> list = new BetterList<string>();
        foreach (string spriteName in spriteNames)
        {
            list.Add(spriteName);
        }
        return list;
    }
}
