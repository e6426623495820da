/*
 * Holds references to a dialog button's parts, which UIDialog fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDialogButton : MonoBehaviour
{
    public Button Button;
    public Image Image;
    public Text Text;
}
