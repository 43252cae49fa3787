// Stands in for NGUI's UITextList: a block of paragraphs shown on one label, newest last.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int paragraphHistory = 100;

    private readonly List<string> paragraphs = new List<string>();

    public void Add(string text)
    {
        paragraphs.Add(text);
        if (paragraphs.Count > paragraphHistory)
        {
            paragraphs.RemoveAt(0);
        }
        if (textLabel != null)
        {
            textLabel.text = string.Join("\n", paragraphs);
        }
    }
}
