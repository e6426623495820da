/*
 * Turns item and population changes into particles that fly across the HUD toward the matching
 * indicator and drive its pulse and counter animations. Awake registers every indicator in
 * targetCounts and subscribes to the player's item-updated event. OnItemUpdated routes each gain
 * to a popup or to SetupResourceParticles, with world positions projected onto the HUD plane. Each
 * particle raises per-indicator and per-item counters that its completion callback lowers, so an
 * indicator animates from the first particle in flight until the last. Particle materials are
 * cached per item id and per sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Static handles are set in Awake so other code can reach the HUD, its rect and its camera;
    /// instance is cleared on destroy.
    /// </summary>
    public static HUD instance;
    public new Camera camera;
    [SerializeField]
    Transform particlePrefab;
    [SerializeField]
    ResourceIndicator storageIndicator;
    [SerializeField]
    PeopleIndicator peopleIndicator;
    [SerializeField]
    IndicatorLink[] links = new IndicatorLink[0];
    public static event Action<int> OnAnimationEnd;

    /// <summary>
    /// Number of particles currently heading to each indicator; AnimationEnd runs when this count
    /// drops back to zero.
    /// </summary>
    Dictionary<ResourceIndicator, int> targetCounts = new Dictionary<ResourceIndicator, int>();
    /// <summary>
    /// Indexed by item id: the number of that item's particles still in flight.
    /// </summary>
    int[] itemAnimCount;
    /// <summary>
    /// Per-id cache in front of materialDict; materialDict is keyed by sprite, so items that share
    /// an icon share a material.
    /// </summary>
    Material[] itemMaterials;
    Dictionary<Sprite, Material> materialDict = new Dictionary<Sprite, Material>();
    /// <summary>
    /// Load figure raised and lowered by the spawning methods; SetupResourceParticles uses it to
    /// dampen particle amounts.
    /// </summary>
    int particleCount = 0;
    public static RectTransform rect;
    public static Camera Camera;

    void Awake()
    {
        instance = this;
        if (camera == null)
            camera = transform.parent.GetComponentInChildren<Camera>();
        Camera = camera;
        rect = GetComponent<RectTransform>();
        // Sized maxID + 1 so every id up to maxID can index the array directly.
        itemAnimCount = new int[ItemDatabase.instance.maxID + 1];
        itemMaterials = new Material[itemAnimCount.Length];
        // Dictionary.Add throws on a repeated key, so each indicator may appear only once across
        // links, storageIndicator and peopleIndicator.
        foreach (IndicatorLink linker in links)
            targetCounts.Add(linker.Indicator, 0);
        targetCounts.Add(storageIndicator, 0);
        targetCounts.Add(peopleIndicator, 0);
        // Unsubscribed again in OnDestroy.
        Mimenia.SDK.Player.Current.Items.ItemUpdatedEventEnd += OnItemUpdated;
    }

    void OnItemUpdated(int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem)
    {
        // Losses, zero counts and hidden display types show nothing.
        if (_count <= 0 || _type == DisplayType.Hidden || _type == DisplayType.DoNotShow)
            return;
        // Popups go to the drop window. Otherwise particles start at the object's world position
        // and follow it, or start at the zero position when there is no object.
        if (_type == DisplayType.Popup)
            ItemDropInterface.instance.Show(_id, _count);
        else if (_object != null)
            SetupResourceParticlesToWorldPoint(_id, _object.transform.position, _count, Mimenia.SDK.Player.Current.Items.ItemCount(_id));
        else
            SetupResourceParticles(_id, Vector3.zero, _count, Mimenia.SDK.Player.Current.Items.ItemCount(_id));
    }

    void OnDestroy()
    {
        Mimenia.SDK.Player.Current.Items.ItemUpdatedEventEnd -= OnItemUpdated;
        Destroy();
    }

    void Destroy()
    {
        instance = null;
    }

    public void ShowResourceDrop(Transform worldObject, List<Item> items)
    {
        foreach (Item absItem in items)
            SetupResourceParticlesToWorldPoint(absItem.id, worldObject.position, (int)absItem.Count);
    }

    public void SetupResourceParticlesToWorldPoint(
        int id, 
        Vector3 position, 
        int addedAmount, 
        int currentAmount)
    {
        // Projects the world point to the screen with the main camera, then back onto the HUD
        // rectangle's plane through the HUD camera.
        Vector2 point = RectTransformUtility.WorldToScreenPoint(Camera.main, position);
        Vector3 newPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, point, camera, out newPosition);
        Transform particle = SetupResourceParticles(id, newPosition, addedAmount, currentAmount);

        // Keeps the particle tied to the world point while the main camera moves.
        StartCoroutine(FollowRoutine(position, particle));
    }
    /// <summary>
    /// Population-loss particle with no target transform; it calls AnimationStart on every spawn,
    /// whereas the item path calls it only for the first particle.
    /// </summary>
    public Transform SetupResourceParticles(
        Vector3 position,
        int removedAmount)
    {
        if (removedAmount == 0)
            return null;
        PeopleIndicator targetIndicator = peopleIndicator;
        targetIndicator.AnimationStart();
        targetCounts[targetIndicator] += 1;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.People));
        AttractedParticles.EventHandler handler = () =>
        {
            targetIndicator.Pulse();
        };
        AttractedParticles.EventHandler delegater = () =>
        {
            targetIndicator.FinalPulse();
            targetCounts[targetIndicator] -= 1;
            if (targetCounts[targetIndicator] <= 0)
                targetIndicator.AnimationEnd();
        };
        particle.Set(null, default(Vector3), removedAmount, handler,
            delegater, null, 1f, 1f, false);
        return particle.transform;
    }

    /// <summary>
    /// Single population particle using the max-population sprite; particleCount includes it until
    /// its end callback runs.
    /// </summary>
    public Transform SetupPeopleResourceParticles(
        Vector3 position)
    {
        PeopleIndicator targetIndicator = peopleIndicator;
        targetIndicator.AnimationStart();
        targetCounts[targetIndicator] += 1;
        particleCount++;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople));
        AttractedParticles.EventHandler handler = () =>
        {
            targetIndicator.Pulse();
        };
        AttractedParticles.EventHandler delegater = () =>
        {
            targetIndicator.FinalPulse();
            targetIndicator.ValueTweenProgress();
            targetCounts[targetIndicator] -= 1;
            if (targetCounts[targetIndicator] <= 0)
                targetIndicator.AnimationEnd();
            particleCount--;
        };

        particle.Set(targetIndicator.target, default(Vector3), 1, handler,
            delegater, null, 1.5f, 1f, false);
        return particle.transform;
    }

    /// <summary>
    /// Population gain: the delay returned by Set is handed to SetTargetValue together with the
    /// current population.
    /// </summary>
    public Transform SetupPeopleResourceParticles(
        Vector3 position, 
        int addedAmount)
    {
        ResourceIndicator targetIndicator = peopleIndicator;
        targetIndicator.AnimationStart();
        targetCounts[targetIndicator] += 1;
        particleCount++;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.People));
        int delay = particle.Set(targetIndicator.target, default(Vector3), addedAmount,
            () => 
            {
                targetIndicator.Pulse();
                targetIndicator.ValueTweenProgress();
            },
            () =>
            {
                targetIndicator.FinalPulse();
                targetIndicator.ValueTweenProgress();
                targetCounts[targetIndicator] -= 1;
                if (targetCounts[targetIndicator] <= 0)
                    targetIndicator.AnimationEnd();
                particleCount--;
            },
            null, 1f, 1f, false);
        targetIndicator.SetTargetValue(Mimenia.SDK.Player.Current.Population.Value, delay);
        return particle.transform;
    }

    /// <summary>
    /// Brackets the population refresh with AnimationStart and AnimationEnd on the people
    /// indicator.
    /// </summary>
    public void ShowPeoplePanel()
    {
        peopleIndicator.AnimationStart();
        UIMainInterface.MainInterface.Population_OnValuesGlobalChanged();
        peopleIndicator.AnimationEnd();
    }

    public void SetupResourceParticlesToWorldPoint(
        int id,
        Vector3 position,
        int removedAmount)
    {
        Vector2 point = RectTransformUtility.WorldToScreenPoint(Camera.main, position);
        Vector3 newPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, point, camera, out newPosition);
        Transform particle = SetupResourceParticles(id, newPosition, removedAmount);

        StartCoroutine(FollowRoutine(position, particle));
    }

    /// <summary>
    /// Repositions the particle every frame until it is destroyed or deactivated, for example when
    /// it returns to the pool. It looks up its own rect and camera rather than using the statics.
    /// </summary>
    IEnumerator FollowRoutine(Vector3 worldPosition, Transform particle)
    {
        RectTransform rect = GetComponent<RectTransform>();
        Camera camera = GetComponentInChildren<Camera>();
        while (particle != null && particle.gameObject.activeInHierarchy)
        {
            Vector2 point = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);
            Vector3 position;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, point, camera, out position);
            particle.position = position;
            yield return null;
        }
    }
    /// <summary>
    /// Item gain: returns null without spawning when the item has no data, but only after the
    /// indicator has been looked up.
    /// </summary>
    public Transform SetupResourceParticles(int id, Vector3 position, int addedAmount, int currentAmount)
    {
        ResourceIndicator targetIndicator = GetIndicator(id);
        ItemData itemData = DataManager.items[id];
        if (itemData == null)
            return null;
        AttractedParticles particle = SpawnResourceParticle(position, itemData);
        // Dampens the amount as load grows: with 20 in flight, 80 / 100 = 0.8, so an addedAmount
        // of 10 counts as ceil(8) = 8 toward particleCount.
        float multipleValue = 80f / (80f + particleCount);
        int amount = Mathf.CeilToInt(addedAmount * multipleValue);
        itemAnimCount[id] += 1; 
        // Post-increment, so AnimationStart fires only for the first particle in flight to this
        // indicator.
        if (targetCounts[targetIndicator]++ == 0)
            targetIndicator.AnimationStart();

        particle.Set(targetIndicator.target, default(Vector3), addedAmount,
            () => 
            {
                targetIndicator.Pulse();
                targetIndicator.SetTargetValue(currentAmount, 1);
                targetIndicator.ValueTweenProgress();
            },
            delegate
            {
                targetIndicator.FinalPulse();
                // While other particles of the same item are still flying, the indicator keeps
                // this spawn's snapshot value. The last one to land switches to the live count, so
                // the final value is correct even if updates arrived in between.
                targetIndicator.SetTargetValue(--itemAnimCount[id] > 0 ?
                    currentAmount :
                    Mimenia.SDK.Player.Current.Items.ItemCount(id), 1);
                targetIndicator.ValueTweenProgress();
                if (--targetCounts[targetIndicator] <= 0)
                    targetIndicator.AnimationEnd();
                // Removes exactly the dampened amount that was added, keeping particleCount
                // balanced.
                particleCount -= amount;
                OnAnimationEnd?.Invoke(id);
            },
            null, 1f, multipleValue, 
            id == Mimenia.SDK.Player.Current.Items.Experience.id);

        // Raised only after Set, so multipleValue above was computed without this particle.
        particleCount += amount;
        return particle.transform;
    }

    /// <summary>
    /// Item loss: a coin particle spawns at the coin indicator and is given position as a Vector3
    /// instead of a target, and the counter receives the live coin count with Set's delay. Other
    /// items spawn at position with no target and no callbacks.
    /// </summary>
    public Transform SetupResourceParticles(int id, Vector3 position, int removedAmount)
    {
        if (removedAmount == 0)
            return null;

        ItemData itemData = DataManager.items[id];
        bool isCoin = id == ItemDatabase.instance.basicCurrencyId;
        if (isCoin)
        {
            ResourceIndicator targetIndicator = GetIndicator(id);
            Vector3 point = DropContainer.GetCameraPoint(targetIndicator.target.transform);
            AttractedParticles particle = SpawnResourceParticle(point, itemData);
            int delay = particle.Set(
                null, position, removedAmount, null, null,
                () => 
                {
                    targetIndicator.ValueTweenProgress();
                },
                1f, 1f, false);
            targetIndicator.SetTargetValue((int)Mimenia.SDK.Player.Current.Items.Coins.Count, delay);
            return particle.transform;

        }

        AttractedParticles particleOutside = SpawnResourceParticle(position, itemData);
        particleOutside.Set(null, default(Vector3), removedAmount, null, null, null, 1f, 1f, false);
        return particleOutside.transform;
    }

    ResourceIndicator GetIndicator(int id)
    {
        // Scans from the end, so when two links share an ItemID the later one wins; unlinked ids
        // go to storageIndicator.
        for (int i = links.Length - 1; i >= 0; i--)
        {
            if (links[i].ItemID == id)
            {
                return links[i].Indicator;
            }
        }
        return storageIndicator;
    }

    AttractedParticles SpawnResourceParticle(Vector3 position, ItemData _item)
    {
        // Particles come from the "particles" pool, so a reused instance may still carry an
        // earlier material until it is replaced below.
        AttractedParticles particle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();
        Renderer renderer = particle.GetComponent<Renderer>();
        // Checks the id cache first, then the sprite cache, and creates a material only for a
        // sprite seen for the first time; the result is stored under the id. _item.id must not
        // exceed maxID.
        Material material = itemMaterials[_item.id];
        if (material == null)
        {
            Material matFromDict;
            if (materialDict.TryGetValue(_item.icon, out matFromDict))
                material = matFromDict;
            else
            {
                material = CreateMaterial(renderer.sharedMaterial, _item.icon);
                materialDict.Add(_item.icon, material);
            }
            itemMaterials[_item.id] = material;
        }
        // Assigned as sharedMaterial, so every particle with the same icon uses one material
        // instance.
        renderer.sharedMaterial = material;
        return particle;
    }

    /// <summary>
    /// Same as above but cached by sprite only, for icons that are not items.
    /// </summary>
    AttractedParticles SpawnResourceParticle(Vector3 position, Sprite _icon)
    {
        AttractedParticles particle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();
        Renderer renderer = particle.GetComponent<Renderer>();
        Material material;
        if (materialDict.TryGetValue(_icon, out material) == false)
        {
            material = CreateMaterial(renderer.sharedMaterial, _icon);
            materialDict.Add(_icon, material);
        }
        renderer.sharedMaterial = material;
        return particle;
    }

    private Material CreateMaterial(Material _source, Sprite _icon)
    {
        // The source may be another icon's material left on a reused particle; its texture, offset
        // and scale are all replaced.
        Material newMaterial = new Material(_source);
        newMaterial.name = _icon.name;
        newMaterial.mainTexture = _icon.texture;
        // Offset and scale select the rectangle returned by SpriteTools.UVs; a rect with min (0.5,
        // 0) and size (0.5, 1) draws only the right half of the texture.
        Rect UVs = SpriteTools.UVs(_icon);
        newMaterial.mainTextureOffset = UVs.min;
        newMaterial.mainTextureScale = UVs.size;
        return newMaterial;
    }

    /// <summary>
    /// Inspector pairing of an item id with the indicator its particles fly to; read by
    /// GetIndicator.
    /// </summary>
    [Serializable]
    public class IndicatorLink
    {
        [IdAttribute(typeof(ItemDatabase))]
        public int ItemID;
        public ResourceIndicator Indicator;
    }
}
