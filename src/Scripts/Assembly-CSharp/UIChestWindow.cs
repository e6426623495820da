/*
 * Window for opening a heart chest. OnOpen binds OK to the chest's TryOpen and shows the price
 * count beside how many of the price item the current player owns.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIChestWindow : WindowBase
{
    private EntityHeartChest entityHeartChest;
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Text heartCount;
    [SerializeField]
    private Text priceText;

    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        entityHeartChest = _entity as EntityHeartChest;
        // Only an EntityHeartChest is accepted; OnOpen relies on this field being set.
        if (entityHeartChest == null)
            return false;

        return base.Open(_entity);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        // Added on every open and removed in OnClose, so calls do not stack.
        okButton.onClick.AddListener(entityHeartChest.TryOpen);
        priceText.text = entityHeartChest.Price.Count.ToString();
        heartCount.text = Player.Current.Items.ItemCount(entityHeartChest.Price.id).ToString();
    }

    public override void OnClose()
    {
        okButton.onClick.RemoveAllListeners();
        base.OnClose();
    }
}
