/*
 * Fills one tile that announces a new item, a new entity or a capacity increase. Each init method
 * either shows a flat sprite in itemImage or, for an entity with no icon, shows a 3D instance of
 * the entity's prefab parented under itemImage. These instances are cached in buildingsPrefabs by
 * name, so a tile reused for the same entity reactivates its instance instead of instantiating a
 * new one. HideBuildingsPrefabs deactivates them all before anything else is shown. InitItem and
 * InitEntity show the "new" marker, while Init shows a "+count" text instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class NewItemsPrefab : MonoBehaviour
{
    [SerializeField]
    Image itemImage;
    [SerializeField]
    GameObject newImage;
    [SerializeField]
    Text countText;

    [SerializeField]
    Vector2 entityIconSize = new Vector2(95f, 95f);
    [SerializeField]
    Vector2 itemIconSize = new Vector2(80f, 80f);

    /// <summary>
    /// Cache of instances made by CreatePrefab, looked up by comparing GameObject names with
    /// EntityData.name.
    /// </summary>
    List<GameObject> buildingsPrefabs = new List<GameObject>();
    public void InitItem(int id)
    {
        this.newImage.SetActive(true);
        this.countText.enabled = false;

        HideBuildingsPrefabs();
        itemImage.enabled = true;
        itemImage.sprite = ItemDatabase.instance[id].icon; ;
        itemImage.GetComponent<RectTransform>().sizeDelta = itemIconSize;
    }

    public void InitEntity(int id)
    {
        this.newImage.SetActive(true);
        this.countText.enabled = false;

        if (EntityDatabase.instance[id].icon != null)
        {
            HideBuildingsPrefabs();
            itemImage.enabled = true;
            itemImage.sprite = EntityDatabase.instance[id].icon;
            itemImage.GetComponent<RectTransform>().sizeDelta = entityIconSize;
        }
        else
        {
            SetPrefab(EntityDatabase.instance[id]);
        }
    }

    /// <summary>
    /// Used for capacity increases: a count of 3 shows "+3" and hides the "new" marker.
    /// </summary>
    public void Init(int id, int count)
    {
        this.newImage.SetActive(false);
        this.countText.enabled = true;

        if (EntityDatabase.instance[id].icon != null)
        {
            HideBuildingsPrefabs();
            itemImage.enabled = true;
            itemImage.sprite = EntityDatabase.instance[id].icon;
            itemImage.GetComponent<RectTransform>().sizeDelta = entityIconSize;
        }
        else
        {
            SetPrefab(EntityDatabase.instance[id]);
        }

        countText.text = "+" + count;
    }
    private void SetPrefab(EntityData entityData)
    {
        HideBuildingsPrefabs();
        bool isExist = false;
        // Only the Image component is disabled, not its GameObject, so an instance parented under
        // it still renders.
        itemImage.enabled = false;

        foreach (GameObject obj in buildingsPrefabs)
        {
            // Matching by name works because CreatePrefab renames each instance to entity.name, so
            // two entities with the same name would share one instance.
            if (obj.name == entityData.name)
            {
                obj.SetActive(true);
                isExist = true;
                break;
            }
        }
        if (!isExist)
        {
            CreatePrefab(entityData, itemImage.gameObject);
        }
    }

    private void HideBuildingsPrefabs()
    {
        foreach (GameObject obj in buildingsPrefabs)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Prepares a world prefab to be shown inside the UI. It turns off billboard turning and
    /// animation, forces the sorting order to 1, and puts the root and every child, inactive ones
    /// included, on layer 5.
    /// </summary>
    private void CreatePrefab(EntityData entity, GameObject parentObj)
    {
        GameObject instBuild;
        instBuild = Instantiate(entity.prefab);
        Billboard billBoard = instBuild.GetComponentInChildren<Billboard>();

        if (billBoard != null)
        {
            billBoard.enabled = false;
            billBoard.transform.rotation = new Quaternion(0, 0, 0, 0);
        }

        SortingGroup sort = instBuild.GetComponentInChildren<SortingGroup>();

        if (sort != null)
        {
            sort.sortingOrder = 1;
        }

        Animator anim = instBuild.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.enabled = false;
        }

        instBuild.gameObject.layer = 5;
        instBuild.transform.SetParent(parentObj.transform);
        var transforms = instBuild.GetComponentsInChildren<Transform>(true);
        instBuild.layer = 5;
        foreach (var t in transforms)
            t.gameObject.layer = 5;

        buildingsPrefabs.Add(instBuild);
        // The instance is switched off while it is renamed and placed, then switched back on, so
        // it is visible as soon as it is created.
        instBuild.SetActive(false);

        instBuild.name = entity.name;
        instBuild.transform.SetParent(parentObj.transform);
        // A fixed local offset and a 15x scale place the model relative to itemImage.
        instBuild.transform.localPosition = new Vector3(3f, -10f, -0.1f);
        instBuild.transform.localScale = new Vector3(15f, 15f, 15f);
        instBuild.transform.rotation = new Quaternion(0, 0, 0, 0);
        instBuild.SetActive(true);
    }
}
