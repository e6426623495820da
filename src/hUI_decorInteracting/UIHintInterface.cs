/*
 * A hint window that shows the city name and the population against its limit. Opening it fills
 * the fields from the current player. With no current player, it logs an error and closes.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIHintInterface : WindowBase
{
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    private RectTransform hintTransform;
    [SerializeField]
    private Transform hintBG;
    [SerializeField]
    private Text currentCountText;
    [SerializeField]
    private Text maxCountText;
    [SerializeField]
    private Text attentionText;
    [SerializeField]
    private ImageToggle attentionImage;
    public static UIHintInterface Instance;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public void Init()
    {
        if (Mimenia.SDK.Player.Current == null)
        {
            Debug.LogError("Player.Current");
            Close(false);
            return;
        }

        // The title is hidden when the player has no city billboard entity.
        EntityCityBillboard entityCityBillboard = Mimenia.SDK.Player.Current.Entities.GetEntity<EntityCityBillboard>();

        if (entityCityBillboard != null)
        {
            titleText.text = entityCityBillboard.CityName;
            titleText.enabled = true;
        }
        else
        {
            titleText.enabled = false;
        }

        // The shown population includes incomplete population, so the warning can show before the
        // base value reaches the limit.
        int popValue = Mimenia.SDK.Player.Current.Population.Value + Mimenia.SDK.Player.Current.Population.IncompletePopulationInfo.Value;
        int popLimit = Mimenia.SDK.Player.Current.Population.Limit;
        currentCountText.text = popValue.ToString();
        maxCountText.text = popLimit.ToString();

        // At or above the limit, the warning image and attention text appear. For example, 40
        // people plus 5 incomplete against a limit of 45 gives 45 >= 45, so the warning shows.
        bool condition = popValue >= popLimit;
        attentionImage.Active = condition;
        attentionText.text = condition ? Language.Get("attention_text_people") : Language.Get("default_text_people");
    }

    public override void OnOpen()
    {
        Init();
    }
}
