/*
 * Draws one shop offer: an icon, a count, a price, a spawned item model, and an optional badge.
 * Clicking it sends its stored VirtualGood to UIBank.Buy. Each Init destroys the item model from
 * the previous Init before spawning a new one, so reusing the same BankItem does not pile up
 * models.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.IAP;
using Mimenia.SDK.GUI;

public class BankItem : GUIItem
{
    [SerializeField]
    private Image typeImage;

    [SerializeField]
    private Text countText;

    [SerializeField]
    private Text priceText;

    private int id;
    private VirtualGood good;

    [SerializeField]
    private GameObject bg;

    [SerializeField]
    private GameObject bagePlace;

    [HideInInspector]
    [SerializeField]
    private GameObject itemObject;

    [HideInInspector]
    [SerializeField]
    private Transform currentBadge;

    /// <summary>
    /// The given id is not stored, and the given sprite replaces the type icon on every call.
    /// </summary>
    public void Init(int id, VirtualGood _good, Sprite typeSprite, GameObject pPrefab, GameObject pBadge, string price, int amount)
    {
        if (itemObject != null)
        {
            Destroy(itemObject);
        }

        // The new model is placed under bg with unit scale and zero local offset, whatever
        // transform the prefab has.
        itemObject = Instantiate(pPrefab);
        itemObject.transform.SetParent(bg.transform);
        itemObject.transform.localScale = Vector3.one;
        itemObject.transform.localPosition = Vector3.zero;

        good = _good;
        typeImage.sprite = typeSprite;
        priceText.text = price;
        countText.text = amount.ToString();

        if (pBadge != null)
        {
            // A new badge is spawned only when there is none or when its name differs from the
            // prefab's. Otherwise the existing badge is parented again.
            if (currentBadge == null || currentBadge.name != pBadge.name)
            {
                if (currentBadge != null)
                {
                    Destroy(currentBadge.gameObject);
                }

                currentBadge = Instantiate(pBadge).transform;
            }

            currentBadge.SetParent(bagePlace.transform);
            currentBadge.localPosition = bagePlace.transform.position;
            currentBadge.localScale = Vector3.one;
        }
        else
        {
            // With no badge prefab, any earlier badge is destroyed.
            if (currentBadge != null)
            {
                Destroy(currentBadge.gameObject);
            }
        }
    }


    private void OnEnable()
    {
        // The Button component must be on this same GameObject. Its listeners are all cleared on
        // disable.
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnDisable()
    {
        GetComponent<Button>().onClick.RemoveAllListeners();
    }

    public void OnClick()
    {
        UIBank.Buy(good);
    }
}
