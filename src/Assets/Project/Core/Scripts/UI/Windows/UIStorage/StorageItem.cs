/*
 * A storage window card that shows either an item stack or a stored building with its count. Each
 * Init clears the other source, so a click opens the sale window for whichever was set last.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StorageItem : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text countText;

    private Item item;
    private EntityData entity;

    public void Init(Item _item)
    {
        item = _item;
        entity = null;
        icon.sprite = _item.Data.icon;
        countText.text = _item.Count.ToString();
    }

    public void Init(EntityData _entity)
    {
        item = null;
        entity = _entity;
        icon.sprite = _entity.icon;
        var stored = Player.Current.Entities.GetEntitiesInStorage(_entity.id);
        // A missing storage list counts as zero.
        countText.text = (stored != null ? stored.Count : 0).ToString();
    }

    // the card offers its goods or stored building for sale
    public void OnPointerClick(PointerEventData eventData)
    {
        var sale = GUIManager.Instance.GetWindow<UISaleItem>();
        sale.Open();
        if (entity != null)
            sale.Init(entity);
        else
            sale.Init(item);
    }
}
