/*
 * Shows one ship request as a tappable box. While the request is open, a bubble displays the
 * required item, and a tap pays for it. When the payment succeeds, the request is marked complete,
 * Init redraws the box as closed, and OnComplete reports the request to its subscriber. _imClose
 * remembers whether the box was already closed, so the puff and sound play only on the
 * open-to-closed change.
 */
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine;
using System;


public class BoatBox : MonoBehaviour, IClickable
{
    public IconCountBubble bubble;
    [SerializeField]
    private SpriteToggle spriteToggle;

    [NonSerialized]
    public EntityRailway.Request TargetRequest;
    public Action<EntityRailway.Request> OnComplete;

    private bool _imClose = true;

    void IClickable.OnTap()
    {
        // Taps act only when the current player is also the active one.
        if (Player.Current != Player.Active)
        {
            return;
        }
        if (TargetRequest != null && !TargetRequest.IsComplete)
        {
            Pay();
        }
    }

    private void Pay()
    {
        Payment.Pay(TargetRequest.Item, StatisticTag.CompleteRequest, () =>
        {
            TargetRequest.IsComplete = true;
            Init(TargetRequest);
            if (OnComplete != null)
                OnComplete(TargetRequest);
        }, null, this.gameObject);
    }

    /// <summary>
    /// A null request or an unavailable steamship hides the box and leaves TargetRequest unchanged.
    /// </summary>
    public void Init(EntityRailway.Request _request)
    {
        if (_request == null || !Steamship.instance.available)
        {
            Hide();
            return;
        }

        TargetRequest = _request;

        if (!TargetRequest.IsComplete)
        {
            _imClose = false;
            bubble.Set(_request.Item, null);
            spriteToggle.Active = false;
            bubble.gameObject.SetActive(true);
        }
        else
        {
            bubble.gameObject.SetActive(false);

            // Only a box that was open gets the puff and the "box" sound. A request that is
            // already complete when drawn just shows the closed sprite.
            if (!_imClose)
            {
                spriteToggle.Active = true;
                ClickerObjectBase.PlayPuff(transform.position, "Puff");
                AudioController.Play("box");
            }
            else
            {
                spriteToggle.Active = true;
            }
            _imClose = true;
        }
    }

    public void OnLoad()
    {
        if (TargetRequest != null)
            Init(TargetRequest);
    }

    public void Load()
    {
        // A completed request is redrawn through Init. Otherwise the box is made visible with
        // spriteToggle off, and the bubble is left untouched.
        if (TargetRequest != null && TargetRequest.IsComplete)
        {
            Init(TargetRequest);
        }
        else
        {
            gameObject.SetActive(true);
            spriteToggle.Active = false;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
