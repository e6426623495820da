/*
 * Pop-up for the running special offer. Show stores the OfferType and opens the window. OnOpen
 * fills in the bundle amount, old and new prices and the discount, and sets the slider from the
 * remaining time out of offerTime. Update polls SpecialOffers.offertime every half second, moving
 * the slider and closing the window at zero. Buying calls IAPWrapper.Purchase with the offered
 * bundle's tag and closes the window.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UISuperOfferInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button buyNowButton;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private UITimeSlider slider;

    [SerializeField]
    private Text saleValueText;
    [SerializeField]
    private Text oldPrice;
    [SerializeField]
    private Text newPrice;
    [SerializeField]
    private Text salePercent;

    OfferType myOffer;

    /// <summary>
    /// Time left until Update next refreshes; it counts down by Time.deltaTime.
    /// </summary>
    float _tm = -1;

    private void BuyDiamondsNow()
    {
        if (myOffer != null && myOffer.myGood != null)
        {
            IAPWrapper.Purchase(myOffer.myGood.tag);
        }
        else
        {
            Debug.LogError("offer is null");
        }

        Close(false);
    }

    public void Show(OfferType pOffer)
    {
        myOffer = pOffer;
        Open();
    }

    public override void OnOpen()
    {
        buyNowButton.onClick.AddListener(BuyDiamondsNow);
        closeButton.onClick.AddListener(() => Close(false));
        // Remaining time is offertime minus now. With offertime 5000 and a clock of 4400, the
        // slider shows 600 out of offerTime.
        slider.SetWithoutAnimation(-(int)(Clocks.time - SpecialOffers.offertime), myOffer.offerTime);
        saleValueText.text = myOffer.myGood.amount.ToString();
        oldPrice.text = myOffer.baseGood.price;
        newPrice.text = myOffer.myGood.price;
        salePercent.text = "-" + myOffer.sale + "%";
        base.OnOpen();
    }

    public override void OnClose()
    {
        // myOffer is cleared on close and OnOpen dereferences it, so reopening goes through Show.
        myOffer = null;
        buyNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    void Update()
    {
        if (_tm > 0)
        {
            _tm -= Time.deltaTime;
            return;
        }

        _tm = 0.5f;

        long left = SpecialOffers.offertime - Clocks.time;
        // Once expired, the value is clamped to zero and the window closes.
        if (left <= 0)
        {
            left = 0;
            Close(false);
        }

        if (slider.isActiveAndEnabled)
            slider.Value = (int)left;        
    }
}
