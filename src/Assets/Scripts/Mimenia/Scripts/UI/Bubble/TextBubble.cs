/*
 * Writes bubble text directly or as a percentage; Set(0.157f) rounds 15.7 to 16 and shows "+16%".
 */
using UnityEngine;
using UnityEngine.UI;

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
