using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class StorageItem : GUIItem
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text countText;

    public void Init(Item _item)
    {
        icon.sprite = _item.Data.icon;
        countText.text = _item.Count.ToString();
    }

    public void Init(EntityData _entity)
    {
        icon.sprite = _entity.icon;
        var stored = Player.Current.Entities.GetEntitiesInStorage(_entity.id);
        countText.text = (stored != null ? stored.Count : 0).ToString();
    }
}
