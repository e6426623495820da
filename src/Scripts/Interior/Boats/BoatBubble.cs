/*
 * Displays a required item with an owned/required counter, green when the current player holds
 * enough and red otherwise. The counter stays current by listening to the global item-updated
 * event. The public Init stores the item and the forced-animation flag, then the private Init
 * redraws the icon, text and animation. The event handler reruns that redraw when the updated id
 * matches while the object is active. Each subscription is removed before it is added, so repeated
 * Init or OnEnable calls leave a single handler.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;


public class BoatBubble : GUIItem
{
    public static readonly Color GoodColor = new Color(112f / 255f, 222f / 255f, 58f / 255f);
    public static readonly Color BadColor = new Color(1, 42f / 255f, 0);

    public Text CountText;
    public Image ItemImage;
    public SpriteRenderer ItemSprite;

    [SerializeField]
    private Animation myAnimation;
    private bool _enough;
    private Item _myItem;
    private bool _forcePlayAnimation;

    public bool Active
    {
        set { gameObject.SetActive(value); }
    }

    public void ForcePlayAnimation()
    {
        // The flag persists, so later redraws keep the click animation running even when the
        // player lacks enough items.
        _forcePlayAnimation = true;
        myAnimation.Play("ClickIcoAnim");
    }

    public void Init(Item item, bool forcePlayAnimation = false)
    {
        _myItem = item;
        _forcePlayAnimation = forcePlayAnimation;

        PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
        PlayerItems.ItemsUpdatedEventGlobal += PlayerItemsOnItemsUpdatedEventGlobal;
        Init();
        Active = true;
    }

    private void Init()
    {
        if (ItemImage)
        {
            ItemImage.sprite = _myItem.Data.icon;
        }
        if (ItemSprite)
        {
            ItemSprite.sprite = _myItem.Data.icon;
        }

        var requestValue = (int) _myItem.Count;
        var value = Player.Current.Items.ItemCount(_myItem.id);
        // Example: a request of 5 with 3 owned gives "3/5" in BadColor and, unless forced, the
        // stop animation. With 5 owned it gives "5/5" in GoodColor.
        _enough = requestValue <= value;
        CountText.color = _enough ? GoodColor : BadColor;
        CountText.text = value + "/" + requestValue;

        myAnimation.Play(_enough || _forcePlayAnimation ? "ClickIcoAnim" : "ClickIcoStop");
    }

    private void PlayerItemsOnItemsUpdatedEventGlobal(Player player, int pId, int pCount, StatisticTag pStatisticTag)
    {
        // Unity's overloaded equality reports a destroyed component as null, so a handler left on
        // the static event removes itself here.
        if (this == null)
        {
            Debug.LogError("Event called from destroyed object...");
            PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
            return;
        }
        if (_myItem != null && gameObject.activeSelf && _myItem.id == pId)
        {
            Init();
        }
    }

    void OnEnable()
    {
        PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
        PlayerItems.ItemsUpdatedEventGlobal += PlayerItemsOnItemsUpdatedEventGlobal;
    }

    void OnDisable()
    {
        PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
    }
}
