/*
 * Entry in a language picker. Awake fills both labels from languageCode, and SetActive switches
 * between the selected look and the unselected look.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageToggleButton : MonoBehaviour {
    [SerializeField] private GameObject okImage;
    [SerializeField] private Image frameImage;
    [SerializeField] private Text activeText;
    [SerializeField] private Text passiveText;
    [SerializeField] private LanguageCode languageCode;

    public void SetActive(bool active)
    {
        // Selected shows the check image and the active label and hides the frame. Unselected
        // reverses all three.
        if (active)
        {
            okImage.SetActive(true);
            frameImage.enabled = false;
            passiveText.gameObject.SetActive(false);
            activeText.gameObject.SetActive(true);
        }
        else
        {
            okImage.SetActive(false);
            frameImage.enabled = true;
            activeText.gameObject.SetActive(false);
            passiveText.gameObject.SetActive(true);
        }
    }

    void Awake()
    {
        // ZH and TW get the fixed labels "S" and "T". Every other code shows its enum name with
        // only the first letter capitalized.
        switch (languageCode)
        {
            case LanguageCode.ZH:
                activeText.text = "S";
                passiveText.text = "S";
                break;
            case LanguageCode.TW:
                activeText.text = "T";
                passiveText.text = "T";
                break;
            default:
                activeText.text = ToStandartRegister(languageCode.ToString());
                passiveText.text = ToStandartRegister(languageCode.ToString());
                break;
        }
    }

    /// <summary>
    /// Capitalizes only the first letter, so "EN" becomes "En". Strings shorter than two characters
    /// are returned unchanged.
    /// </summary>
    private string ToStandartRegister(string source)
    {
        if (source.Length < 2)
            return source;

        return source.Substring(0, 1).ToUpper() + source.Substring(1, source.Length - 1).ToLower();
    }
}
