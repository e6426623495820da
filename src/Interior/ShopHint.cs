/*
 * Fills and shows a shop tooltip for one entity. Init writes the localized name and icon, then,
 * depending on the category, either lists the icons of the items the entity's job queue produces
 * or shows a population figure with its sprite, and finally activates the object. Hide plays the
 * "Hide" animator state and deactivates the object half a second later through a coroutine.
 */
using UnityEngine;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine.UI;

public class ShopHint : MonoBehaviour
{
    [SerializeField]
    private GUIList descriptionItems;
    [SerializeField]
    private Image hintIcon;
    [SerializeField]
    private Text hintName;
    [SerializeField]
    private Text hintText;
    [SerializeField]
    private Animator animator;

    public void Init(EntityData entity)
    {

        // Clearing first removes any slots left from the previous entity; the switch below then
        // requests slots by index, starting at 0.
        descriptionItems.Clear();
        hintName.text = entity.name.Localize();

        if (entity.icon != null)
        {
            hintIcon.enabled = true;
            hintIcon.sprite = entity.icon;
        }
        else
        {
            hintIcon.enabled = false;
        }

        switch (entity.Category)
        {
            case EntityCategory.Factory:
            case EntityCategory.Farm:
            case EntityCategory.Yard:
                var count = 0;
                ComponentJobQueueSettings settings = null;
                // A yard takes its recipes from the entity stored under "animal", not from the
                // yard itself; factories and farms read their own job queue settings.
                if (entity.Category == EntityCategory.Yard)
                {
                    var animal = entity.GetValue<EntityData>("animal");
                    settings = animal.GetSettings<ComponentJobQueueSettings>();
                }
                else
                {
                    settings = entity.GetSettings<ComponentJobQueueSettings>();
                }
                hintText.text = "produce".Localize();
                if (settings.RecipeList != null && settings.RecipeList.Count > 0)
                {
                    // count gives each recipe its own slot. With three recipes, slots 0, 1 and 2
                    // get the item icons in list order.
                    foreach (var recipe in settings.RecipeList)
                    {
                        var item = (HintItemPrefab)descriptionItems.getElement(count++);
                        item.Init(recipe.Item.Data.icon);
                    }
                }
                break;
            case EntityCategory.House:
            case EntityCategory.Administration:
                // A house shows its population info value; an administration shows the limit
                // computed for the current player. Slot 0 gets the number with a "+" prefix and
                // slot 1 the matching sprite. Any other category fills no slots and leaves
                // hintText as it was.
                hintText.text = (entity.Category == EntityCategory.House ? "give_population" : "max_people").Localize();
                var info = Population.GetPopulationInfo(entity);
                var value = entity.Category == EntityCategory.House ? info.Value : info.Limit(Player.Current);
                var item2 = ((HintItemPrefab)descriptionItems.getElement(0));
                item2.Init("+" + value);
                item2 = (HintItemPrefab)descriptionItems.getElement(1);
                item2.Init(ShopWindow.GetPriceSprite(entity.Category == EntityCategory.House
                                                         ? SpritesEnum.Population
                                                         : SpritesEnum.MaxPopulation));
                break;
        }

        gameObject.SetActive(true);
    }
    public void Hide()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        // An inactive object returns early because Unity cannot start a coroutine on it. Stopping
        // earlier coroutines keeps two pending deactivations from overlapping.
        StopAllCoroutines();
        StartCoroutine(PlayAppearence());
    }

    private IEnumerator PlayAppearence()
    {
        animator.CrossFade("Hide", 0);
        // The wait gives the Hide state time to play before the object is deactivated.
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
    }
}
