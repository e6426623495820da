/*
 * Fills a slot widget in one of two modes: the callback overload shows a priced button and hides
 * the empty text and image, while the sprite overload hides the button and shows the sprite, or
 * the empty text when no sprite is given.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class TaskItem : GUIItem
{
    [SerializeField]
    private Text emptyText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Button OpenClotButton;
    
    public void Init(System.Action onClick, int price)
    {
        // Clearing first keeps repeated Init calls from stacking handlers, so a click runs only
        // the latest callback.
        OpenClotButton.onClick.RemoveAllListeners();
        OpenClotButton.onClick.AddListener(() => 
        {
            onClick();
        });
        OpenClotButton.gameObject.SetActive(true);
        priceText.text = price.ToString();
        emptyText.enabled = false;
        image.enabled = false;
    }

    public void Init(Sprite currentSprite = null)
    {
        OpenClotButton.gameObject.SetActive(false);
        bool condition = currentSprite == null;
        emptyText.enabled = condition;
        image.enabled = !condition;
        if(!condition) image.sprite = currentSprite;
    }
}
