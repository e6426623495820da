/*
 * Sale confirmation window built on the storage window. Init converts the entity's sell price,
 * plus its fence's price for a fenced house, into a coin amount and shows it next to the entity
 * icon. It then calls the base Init, which opens the window and binds OK. OkButtonClick is
 * overridden so OK sells the entity instead of storing it, paying the priceItem cached by Init, so
 * Init must run before any click. The extra close button is bound on open and cleared on close.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Road;
using UnityEngine;
using UnityEngine.UI;

public class UISaleBuilding : UIMoveBuildingsInStorage {
    [SerializeField] protected Button closeButton;
    [SerializeField] protected Image priceIcon;
    [SerializeField] protected Text priceText;
    /// <summary>
    /// Set in Init and read by OkButtonClick, so it holds the price of the entity last passed to
    /// Init.
    /// </summary>
    Item priceItem;

    [SerializeField] protected Image houseIcon;

    /// <summary>
    /// Hides the base Show so that this window type is fetched and the overriding Init runs.
    /// </summary>
    public new static void Show(EntityBase entity) {
        GUIManager.Instance.GetWindow<UISaleBuilding>().Init(entity);
    }
    public override void Init(EntityBase entity) {
        bool isHoseFarmFactory = entity.EntityData.Category == EntityCategory.Factory ||
            entity.EntityData.Category == EntityCategory.Farm || entity.EntityData.Category == EntityCategory.House;

        // Pending path edits are cancelled only for houses, farms and factories.
        if (isHoseFarmFactory)
            Path.Instance.CancelChanges();

        Item fencePrice = null;
        if (entity.EntityData.Category == EntityCategory.House && HouseFenceBuilder.Instance.FenceExists(entity.ID))
        {
            HouseFenceBuilder.Instance.ReBuild(entity.ID);
            fencePrice = HouseFenceBuilder.Instance.GetFencePrice(entity.ID);
        }

        var entityPrice = entity.EntityData.SellPrice();
        var basicCurrecyId = Player.Current.Items.Coins.id;
        // Converts the price to coins at 75%, truncating. A non-coin price is worth BasicPrice ×
        // Count × 0.75, so 10 items with BasicPrice 3 give (int)22.5 = 22. A coin price is worth
        // Count × 0.75, so 10 coins give 7.
        priceItem = entityPrice.id != basicCurrecyId ? new Item (basicCurrecyId, (int)((float)entityPrice.Data.BasicPrice * ((int)entityPrice.Count * 0.75f))) : new Item(basicCurrecyId, (int)((int)entityPrice.Count * 0.75f));
        if (fencePrice != null) {
            // The fence price is converted by the same rule and added to the total with Item's +
            // operator.
            priceItem += fencePrice.id != basicCurrecyId ? new Item(basicCurrecyId, (int)((float)fencePrice.Data.BasicPrice * ((int)fencePrice.Count * 0.75f))) : new Item(basicCurrecyId, (int)((int)fencePrice.Count * 0.75f));
        }

        priceIcon.sprite = priceItem.Data.icon;
        priceText.text = priceItem.Count.ToString();
        houseIcon.sprite = entity.EntityData.icon;
        base.Init(entity);
    }
    public override void OkButtonClick (EntityBase entity)
    {
        Close (false);
        StartCoroutine (UIMainInterface.MainInterface.ResetObject (false));
        if (entity.EntityData.Category == EntityCategory.House)
        {
            // A house's fence is removed before the sale is recorded.
            HouseFenceBuilder.Instance.DeleteFence(entity.ID);
        }
        Player.Current.Entities.SaleEntity (entity, priceItem, false);
    }

    public override void OnOpen ()
    {
        closeButton.onClick.AddListener (() => {
            Close (false);
        });
        base.OnOpen ();
    }
    public override void OnClose ()
    {
        closeButton.onClick.RemoveAllListeners ();
        base.OnClose ();
    }
}
