/*
 * Popup announcing dropped items one at a time from a queue. Show enqueues an item and asks
 * GUIManager to open the window; Open shows the head item's icon, or refuses when the queue is
 * empty. The window closes after time seconds, on a click, or on the camera's pre-click. Closing
 * runs drop, which plays resource particles for the head item, dequeues it and shows the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDropInterface : WindowBase, IPointerClickHandler
{
    [SerializeField] private Image itemImage;
    public static ItemDropInterface instance;

    private Action drop;
    public float time = 3f;
    private List<Item> queue = new List<Item>();

    public void Show(int id, int count, bool isNew = true)
    {

        // Once the player has paid, queued drops and the pending action are discarded and nothing
        // opens.
        if (Payment.DidPaid)
        {
            drop = null;
            queue.Clear();
            return;
        }

        if (isNew)
        {
            // An id that is already waiting is not queued again, and its count is not added.
            bool inQueue = false;
            foreach (Item item in queue)
            {
                if (item.id == id)
                {
                    inQueue = true;
                    break;
                }
            }

            if(!inQueue) queue.Add(new Item(id, count));
        }

        drop = () =>
        {
            if (queue.Count == 0) return;

            int currentCount = Player.Current.Items.ItemCount(queue[0].id);
            HUD.instance.SetupResourceParticles(queue[0].id, Vector3.zero, (int) queue[0].Count, currentCount);

            queue.Remove(queue[0]);
            
            if (queue.Count >= 1)
                // isNew = false - attempt to avoid bug with queue repeats
                Show(queue[0].id, (int) queue[0].Count, false);
        };

        GUIManager.Instance.OpenWindowQueued<ItemDropInterface>(null);
    }


    public override bool Open(EntityBase _entity)
    {
        if (queue.Count > 0)
        {
            itemImage.sprite = queue[0].Data.icon;
            return base.Open(_entity);
        }

        return false;
    }

    public override void OnOpen()
    {
        GUIVignette.Show(5f);

        // Subscribed only while the window is open; OnClose removes it.
        GameCamera.instance.preClick += OnPreClick;
        StartCoroutine(Wait());
    }

    public override void OnClose()
    {
        GUIVignette.Hide(5f);


        GameCamera.instance.preClick -= OnPreClick;

        drop.Execute();
    }

    private void OnPreClick()
    {
        // Stops the auto-close timer before closing early.
        StopAllCoroutines();
        Close(false);
    }

    protected override void Awake()
    {
        instance = this;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        this.Close(false);
    }

    public IEnumerator Wait()
    {
        yield return new UnityEngine.WaitForSeconds(time);
        Close(false);
    }
}
