/*
 * A Unity UI Button subclass that adds no members of its own.
 */
using UnityEngine.UI;

public class GrayedButton : Button
{
}
