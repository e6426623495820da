using UnityEngine;
using UnityEngine.UI;
using Bubble = Mimenia.SDK.UI.Bubbles.Bubble;

public class TextBubble : Bubble
{
    [SerializeField]
    private Text textMesh;

    public void Set(float bonus)
    {
        int intBonus = Mathf.RoundToInt(bonus * 100);
        textMesh.text = "+" + intBonus + "%";
    }

    public void Set(string text)
    {
        textMesh.text = text;
    }
}
