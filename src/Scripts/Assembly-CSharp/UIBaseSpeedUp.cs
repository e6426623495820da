/*
 * Base window for speeding up a timed thing. Open fills in the localized title and description,
 * wires the close and upgrade controls, shows a 3D mob model and starts the UpdateTimer coroutine.
 * Subclasses override InitRewards, UpdateTimer and CouseBoatNow; the defaults do nothing, yield
 * once, or just close. Mob models are instantiated once per mobEntityData name and turned into
 * inert UI-layer display copies under mobParent. They are cached in allMobs and reactivated on
 * later opens. OnClose hides them, stops the animation loop and drops button listeners.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBaseSpeedUp : BannerRouterWindow
{
    [SerializeField]
    private Button closeButton;
    /// <summary>
    /// Subclasses add this button's listener; OnClose removes it.
    /// </summary>
    [SerializeField]
    protected Button couseNowButton;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    protected Text timeText;
    [SerializeField]
    protected Text speedUpPriceText;
    [SerializeField]
    protected UIUpgradeButton upgradeButton;
    [SerializeField]
    protected GUIList rewardItems;
    [SerializeField]
    private string title_locale = "port";
    [SerializeField]
    private string description_locale = "port_speed_up";
    [SerializeField]
    private string reward_locale = "port_reward {0}";
    [SerializeField]
    protected EntityData mobEntityData;
    [SerializeField]
    private GameObject mobParent;
    /// <summary>
    /// A single animation coroutine handle shared by whichever mob is shown.
    /// </summary>
    private Coroutine mobAnimatorRoutine;

    /// <summary>
    /// Cache of instantiated mobs, matched by GameObject name.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();




    public override void OnOpen()
    {
        base.OnOpen();
        UpdateBanners(true);
        // With no banner available the mob model is shown; otherwise the banner replaces it.
        if (banners == null || myFile == null)
        {
            mobParent.SetActive(true);
            bannerButton.gameObject.SetActive(false);
        }
        else
        {
            mobParent.SetActive(false);
            bannerButton.gameObject.SetActive(true);
        }
    }
    public override void OnClose()
    {
        base.OnClose();
        // Open adds fresh lambdas every time, so without this clearing one click would fire once
        // per earlier opening.
        couseNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        rewardItems.Clear();

        HideMobsPrefabs();
    }

    public override bool Open(EntityBase _entity)
    {
        // If the base rejects the entity, nothing below is set up.
        if (!base.Open(_entity))
            return false;

        titleText.text = Language.Get(title_locale);
        descriptionText.text = Language.Get(description_locale);

        closeButton.onClick.AddListener(() => Close(false));
        upgradeButton.Init(_entity, this);
        ShowMob();
        StartCoroutine(UpdateTimer());

        return true;
    }

    protected virtual void InitRewards()
    {
    }
    protected virtual IEnumerator UpdateTimer()
    {
        yield return null;
    }
    protected virtual void CouseBoatNow()
    {
        Close(false);
    }

    private void StartClickerAnim(GameObject clicker)
    {
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this,
            ref mobAnimatorRoutine);
    }

    private void HideMobsPrefabs()
    {
        foreach (GameObject mob in allMobs)
        {
            mob.SetActive(false);
        }
        this.StopCoroutine(ref mobAnimatorRoutine);
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        // Reuses the cached copy whose name equals mobEntityData.name. SetMobsPrefab assigns that
        // name, so a different entity data gets its own copy.
        foreach (GameObject mob in allMobs)
        {
            if (mobEntityData.name == mob.name)
            {
                mob.SetActive(true);
                StartClickerAnim(mob);
                return;
            }
        }
        // No cached copy exists yet, so one is built, cached and started.
        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject item = UnityEngine.Object.Instantiate(prefab);

        // Gameplay and click components are disabled so the copy only displays and does not act as
        // a world unit.
        UnitAppearance unitAppearance = item.GetComponent<UnitAppearance>();
        if (unitAppearance != null)
            unitAppearance.enabled = false;

        Billboard billboard = item.GetComponent<Billboard>();
        if (billboard != null)
            billboard.enabled = false;

        YardUnit yardUnit = item.GetComponent<YardUnit>();
        if (yardUnit != null)
            yardUnit.enabled = false;

        BoxCollider boxCollider = item.GetComponent<BoxCollider>();
        if (boxCollider != null)
            boxCollider.enabled = false;

        ClickerObject clickerObject = item.GetComponent<ClickerObject>();
        if (clickerObject != null)
            clickerObject.enabled = false;

        item.gameObject.layer = 5;
        item.name = mobEntityData.name;

        item.transform.SetParent(mobParent.transform);
        // Unity's built-in layer 5 is UI. Every child is included, inactive ones too, so the whole
        // model renders with the window's camera setup.
        Transform[] transforms = item.GetComponentsInChildren<Transform>(true);
        item.layer = 5;
        foreach (var t in transforms)
            t.gameObject.layer = 5;

        item.SetActive(false);
        item.transform.SetParent(mobParent.transform);
        // The copy is reset to the parent's origin at unit scale.
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        item.transform.rotation = new Quaternion(0, 0, 0, 0);
        item.SetActive(true);
        allMobs.Add(item);
        StartClickerAnim(item);
    }

    public void ShowMob()
    {
        mobParent.SetActive(true);

        // Reactivates mobParent and then shows or builds the mob for the current mobEntityData.
        ShowMobsPrefab(mobEntityData.prefab);
    }
}
