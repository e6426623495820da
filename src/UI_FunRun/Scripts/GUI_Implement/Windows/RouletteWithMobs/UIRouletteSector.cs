/*
 * One roulette sector that shows a prize item's icon and count. A static CurrentlySelected tracks
 * the highlighted sector shared across all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Items;
using Mimenia.SDK;

public class UIRouletteSector : MonoBehaviour
{
    public Image icon;
    public Text text;

    [System.NonSerialized]
    public Item myItem;

    private static UIRouletteSector currentlySelected;

    /// <summary>
    /// The setter calls Colorize(white) on the previous sector and Colorize(green) on the new one,
    /// and it accepts null on either side.
    /// </summary>
    public static UIRouletteSector CurrentlySelected
    {
        get
        {
            return UIRouletteSector.currentlySelected;
        }

        set
        {
            if (UIRouletteSector.currentlySelected != null)
            {
                UIRouletteSector.currentlySelected.Colorize(Color.white);
            }

            UIRouletteSector.currentlySelected = value;

            if (UIRouletteSector.currentlySelected != null)
            {
                UIRouletteSector.currentlySelected.Colorize(Color.green);
            }
        }
    }

    private void Colorize(Color pColor) {
    }

    /// <summary>
    /// newItem and its Data must be non-null, since the icon and count are read straight from them.
    /// </summary>
    public void Init (Item newItem)
	{
        myItem = newItem;

        icon.sprite = myItem.Data.icon;
        text.text = myItem.Count.ToString();
	}
}
