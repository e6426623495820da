/*
 * Writes one of two fixed score strings into a serialized UI label.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAnimation : MonoBehaviour {

    [SerializeField]
    private Text scoreText;

    public void InitText()
    {
        scoreText.text = "20/40";
    }

    public void ChangeText()
    {
        scoreText.text = "24/40";
    }
}
