/*
 * Shows an upgrade bubble over the academy when the current player can afford at least one upgrade
 * among their job-queue entities that allow upgrades. Init collects those entities, runs a first
 * check and subscribes to entity visibility, global item updates and upgrade level changes. Each
 * of these calls Refresh, which starts a one-second delayed coroutine that scans the list and
 * shows or hides the bubble only when the result differs from the current state. ItemsChecking is
 * rebuilt in the editor from every upgrade price, so updates for other items are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class AcademyView : MonoBehaviour, IEntityView {
    public Bubble UpgradeBubble;

    private EntityBase target;
    /// <summary>
    /// Static and shared by all instances, so each check waits one second without allocating a new
    /// wait object.
    /// </summary>
    private static WaitForSeconds waiter = new WaitForSeconds(1f);
    private List<ComponentJobQueueData> existingUpgradeable;
    private bool isBubbleVisible;
    
    [Id(typeof(ItemDatabase))]
    public int[] ItemsChecking;

    public void Init(EntityBase _base, EntityData _data) {
        target = _base;
        
        // Views of other players' entities get no list and no subscriptions, so the handlers below
        // never run for them.
        if (target == null || !target.Player.IsCurrent()) {
            return;
        }

        existingUpgradeable = new List<ComponentJobQueueData>();
        foreach (EntityBase entity in target.Player.Entities.GetEntities()) {
            ComponentJobQueueData job = entity.GetData<ComponentJobQueueData>();
            if (job != null && job.Settings.UpgradesPossible) {
                existingUpgradeable.AddOnce(job);
            }
        }
        
        Refresh();
        
        EntityBase.OnEntityVisibility += OnEntityVisibility;
        PlayerItems.OnGlobalItemsUpdate += Refresh;
        ComponentJobQueueSettings.OnUpgradeLevelChanged += OnUpgraded;
    }

    private void OnDestroy() {
        EntityBase.OnEntityVisibility -= OnEntityVisibility;
        PlayerItems.OnGlobalItemsUpdate -= Refresh;
        ComponentJobQueueSettings.OnUpgradeLevelChanged -= OnUpgraded;
        
        target = null;
    }

    private void OnUpgraded(ComponentJobQueueSettings _componentJobQueueSettings, ComponentJobQueue.UpgradeType _upgradeType, int _arg3) {
        Refresh();
    }

    private void OnEntityVisibility(EntityView _entityView, bool _isVisible) {
        if (_entityView.Entity.Player != target.Player) {
            return;
        }
        
        ComponentJobQueueData job = _entityView.Entity.GetData<ComponentJobQueueData>();
        if (job == null || !job.Settings.UpgradesPossible) {
            return;
        }

        // Becoming visible adds the job and becoming hidden removes it; a refresh is only
        // requested when the visibility differs from the bubble's current state.
        if (_isVisible) {
            existingUpgradeable.Add(job);
        }
        else {
            existingUpgradeable.Remove(job);
        }

        if (isBubbleVisible != _isVisible) {
            Refresh();
        }
    }

    private void Refresh(int _id, int _count, GameObject _obj, StatisticTag _stat) {
        // Reacts only to items in ItemsChecking, and only when the change could flip the bubble: a
        // gain (count not negative) while hidden, or a loss while shown.
        if (isBubbleVisible == (_count < 0) && ItemsChecking.Contains(_id)) {
            Refresh();
        }
    }
    
    private Coroutine timeoutRoutine;
    private void Refresh() {
        // With no upgradeable jobs, the pending check is stopped and the bubble keeps its current
        // state.
        if (existingUpgradeable.Count > 0) {
            this.StartCoroutine(RefreshRoutine(), ref timeoutRoutine);
        }
        else {
            this.StopCoroutine(ref timeoutRoutine);
        }
    }
    
    private IEnumerator RefreshRoutine() {
        yield return waiter;
        
        bool canUpgrade = false;
        // Walks the list from the end, skips locked entities that are not yet repaired, and yields
        // a frame after each unaffordable job so price checks spread across frames.
        for (int i = existingUpgradeable.Count - 1; i >= 0; i--) {
            ComponentJobQueueData job = existingUpgradeable.Get(i);
            if (job == null) {
                continue;
            }

            EntityDatabase.IUnlockable locked = job.Entity as EntityDatabase.IUnlockable;
            if (locked != null && !locked.IsRepaired) {
                continue;
            }
            
            List<Item> price = job.Settings.GetUpgradePrice();
            if (price != null && target.Player.Items.CanRemoveItems(price)) {
                canUpgrade = true;
                break;
            }

            yield return null;
        }

        yield return null;

        // The result matches what is shown, so Bubbles is not called again.
        if (isBubbleVisible == canUpgrade) {
            yield break;
        }

        isBubbleVisible = canUpgrade;
        if (canUpgrade) {
            Bubbles.ShowCustom(target.BubbleNode, "upg", Bubbles.BPrefab(UpgradeBubble.gameObject));
        }
        else {
            Bubbles.Hide(target.BubbleNode, "upg", 0f);
        }
    }

    private void OnValidate() {
        if (!Application.isPlaying) {
            Reset();
        }
    }

    /// <summary>
    /// Editor rebuild of ItemsChecking: collects each distinct item id from every price of every
    /// upgrade level in settings that allow upgrades, sorted ascending.
    /// </summary>
    private void Reset() {
        List<int> items = new List<int>();
        
        foreach (ComponentJobQueueSettings settings in EntityDatabase.instance.Components.GetComponent<ComponentJobQueue>().ExistingSettings) {
            if (!settings.AllowUpgrades) {
                continue;
            }

            foreach (ComponentJobQueueSettings.UpgradeLevel level in settings.Upgrades) {
                foreach (ComponentJobQueueSettings.UpgradeLevel.Price price in level.Prices) {
                    foreach (Item item in price.Items) {
                        items.AddOnce(item.id);
                    }
                }
            }
        }
        
        items.Sort();
        ItemsChecking = items.ToArray();
    }
}
