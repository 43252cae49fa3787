// Stands in for NGUI's NGUIText: the label markup. A colour is written [rrggbb] and ended by [-];
// [b] [i] [u] [s] [sub] [sup] [url=...] and their closing tags set styles.
using System.Text;
using UnityEngine;

public static class NGUIText
{
    /// <summary>The colour as six hex digits (RRGGBB), for a [RRGGBB] tag.</summary>
    public static string EncodeColor(Color c)
    {
        int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
        int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
        int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
        return ((r << 16) | (g << 8) | b).ToString("X6");
    }

    /// <summary>The text without its markup tags.</summary>
    public static string StripSymbols(string text)
    {
        if (text == null)
        {
            return null;
        }
        StringBuilder result = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            int length = text[i] == '[' ? SymbolLength(text, i) : 0;
            if (length > 0)
            {
                i += length;
            }
            else
            {
                result.Append(text[i]);
                i++;
            }
        }
        return result.ToString();
    }

    /// <summary>The length of the markup tag starting at index, or 0 when there is none.</summary>
    private static int SymbolLength(string text, int index)
    {
        int close = text.IndexOf(']', index + 1);
        if (close < 0)
        {
            return 0;
        }
        string tag = text.Substring(index + 1, close - index - 1);
        switch (tag)
        {
            case "-":
            case "b": case "/b":
            case "i": case "/i":
            case "u": case "/u":
            case "s": case "/s":
            case "sub": case "/sub":
            case "sup": case "/sup":
            case "/url":
                return tag.Length + 2;
        }
        if (tag.StartsWith("url="))
        {
            return tag.Length + 2;
        }
        if ((tag.Length == 6 || tag.Length == 8) && IsHex(tag))
        {
            return tag.Length + 2;
        }
        return 0;
    }

    private static bool IsHex(string s)
    {
        foreach (char c in s)
        {
            bool hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            if (!hex)
            {
                return false;
            }
        }
        return true;
    }
}
