/*
 * Spawns clicker objects from the "clickers" pool inside bounds taken from the area's configured
 * groups, keeping no more than MaxCount alive at once. On its first effective call, Activate
 * flattens every group's clicker entries into one list. After that it either spawns a single entry
 * at once, or shuffles the list and runs a coroutine that spawns entries with random pauses.
 * Deactivate and Clear shrink the live list that Count and the cap read. Groups are persisted
 * through the Savedata array: the serialization callbacks reduce each group to a manager index
 * plus optional bounds and rebuild the groups after loading.
 */
using System.Collections;
using System.Collections.Generic;
using Candlelight;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Gizmos = Candlelight.Gizmos;

[ExecuteInEditMode]
public class ClickerArea : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// -1 means no id yet; the Index getter fills it from the owner, and OnBeforeSerialize writes
    /// the result back so the id is saved.
    /// </summary>
    [SerializeField]
    [PropertyBackingField("Index")]
    private int index = -1;

    [SerializeField]
    [CanBeNull]
    private ClickerManager owner;

    /// <summary>
    /// Serialized form of Groups, filled in OnBeforeSerialize and turned back into ClickerGroup
    /// instances in OnAfterDeserialize.
    /// </summary>
    [SerializeField][HideInInspector]
    private Savedata[] groupIndexes = new Savedata[0];

    [Tooltip("Максимальное число сгенерированных кликеров")]
    public int MaxCount = 5;

    /// <summary>
    /// Every (group, clicker entry) pair, built once on the first Activate that finds groups; null
    /// means it has not been built, and later edits to Groups are not added to it.
    /// </summary>
    private List<ParsedInfo> info;
    [SerializeField]
    public List<ClickerGroup> Groups = new List<ClickerGroup>();

    /// <summary>
    /// Clickers currently spawned by this area; created together with info, so it stays null until
    /// the first successful Activate.
    /// </summary>
    private List<ClickerObject> objects;

    /// <summary>
    /// Handle to the staggered spawn coroutine; Activate stops a running one before starting
    /// another so two never spawn in parallel.
    /// </summary>
    private Coroutine activationRoutine;

    /// <summary>
    /// Связанный менеджер
    /// </summary>
    public ClickerManager Owner { get { return owner; } }

    /// <summary>
    /// Порядковый номер области в списке менеджера
    /// </summary>
    public int Index
    {
        get
        {
            // The id is asked for lazily, and only when a manager is linked; without one the
            // getter keeps returning -1.
            if (index == -1 && owner != null)
            {
                index = owner.GetNextId();
            }
            return index;
        }
    }

    /// <summary>
    /// Число активных кликеров
    /// </summary>
    public int Count
    {
        get { return objects != null ? objects.Count : 0; }
    }

    /// <summary>
    /// Создает кликеры в зоне
    /// </summary>
    /// <param name="_onlyOne">создать только 1</param>
    public void Activate(bool _onlyOne = false)
    {
        if (Groups.Count == 0)
        {
            return;
        }
        // Capacity Groups.Count * 4 is only an initial size guess; the list grows as entries are
        // added.
        if (info == null)
        {
            objects = new List<ClickerObject>(MaxCount);
            info = new List<ParsedInfo>(Groups.Count * 4);
            foreach (var group in Groups)
            {
                foreach (var _info in group.Group.Clickers)
                {
                    info.Add(new ParsedInfo(group, _info));
                }
            }
        }
        int count = objects.Count;
        // At the cap nothing is spawned; slots reopen only when Deactivate or Clear removes
        // clickers.
        if (count >= MaxCount)
        {
            return;
        }
        // With one slot left the coroutine is skipped; e.g. MaxCount 5 and 4 alive gives 5 - 4 =
        // 1, so one random entry spawns immediately.
        if (_onlyOne || MaxCount - count == 1)
        {
            Activate(info.GetRandom());
        }
        else
        {
            // Shuffling sets the order in which the coroutine walks the entries, so repeated
            // activations do not fill groups in the same order.
            info.Shuffle();
            if (activationRoutine != null)
            {
                StopCoroutine(activationRoutine);
            }
            activationRoutine = StartCoroutine(activeRoutine());
        }
    }

    /// <summary>
    /// Waits 0.5 to 2 seconds, then cycles through the shuffled entries, spawning one and waiting
    /// again each time, until the live count reaches MaxCount; entries whose group has nothing
    /// available are passed over but still cost a wait.
    /// </summary>
    private IEnumerator activeRoutine()
    {
        yield return new WaitForSeconds(Random.Range(0.5f, 2f));
        while (info.Count > 0)
        {
            foreach (var _info in info)
            {
                if (objects.Count >= MaxCount)
                {
                    // Clearing the handle lets the next Activate start fresh without stopping a
                    // finished coroutine.
                    activationRoutine = null;
                    yield break;
                }
                Activate(_info);
                yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            }
        }
    }

    /// <summary>
    /// Активирует кликеры
    /// </summary>
    /// <param name="_info"></param>
    private void Activate(ParsedInfo _info)
    {
        // A group with no available clickers spawns nothing, and its Usages is not incremented.
        var avilcount = _info.Group.Group.AvailableCount;
        if (avilcount <= 0)
        {
            return;
        }
        // Spawns the entry's own ClickerObject prefab by name when it has one, otherwise the
        // manager's default object.
        ClickerObject clicker = PoolManager.Pools["clickers"].Spawn(_info.Info.Object is ClickerObject ? _info.Info.Object.name : Owner.DefaultObject.name).GetComponent<ClickerObject>();
        Transform clicktr = clicker.transform;
        Bounds bounds = _info.Group.GetCollider();
        clicktr.SetParent(transform);
        // Retry budget for placement: each clash with an existing clicker costs one, and once it
        // reaches 0 the next random point is kept regardless, so at most 5 points are tried.
        sbyte spaces = 4;
        bool good;
        do
        {
            good = false;
            clicktr.position = bounds.GetRandomPoint();
            if (spaces <= 0)
            {
                break;
            }
            foreach (var act in objects)
            {
                // Squared distance avoids a square root; a clicker more than 1 unit away does not
                // clash, one at 1 unit or closer triggers a retry.
                if ((act.transform.position - clicktr.position).sqrMagnitude > 1)
                {
                    continue;
                }
                good = true;
                spaces--;
                break;
            }
        } while (good);
        clicker.Init(_info.Group.Group, _info.Info, this, bounds);
        // Counts this spawn against the group before the clicker is tracked.
        _info.Group.Group.Usages++;
        objects.Add(clicker);
    }

    /// <summary>
    /// Деактивирует кликер
    /// </summary>
    /// <param name="_obj"></param>
    public void Deactivate(ClickerObject _obj)
    {
        // Only stops tracking the clicker so its slot can be refilled; the object itself is not
        // despawned here.
        objects.Remove(_obj);
    }

    public void Clear()
    {
        // Nothing has been spawned until Activate builds the list.
        if (objects == null)
        {
            return;
        }
        foreach (var clicker in objects)
        {
            // Destroys the objects outright instead of returning them to the pool.
            Destroy(clicker.gameObject);
        }
        objects.Clear();
    }

    public void OnBeforeSerialize()
    {
        // Reading Index here assigns an id if none exists, so the saved field is resolved.
        index = Index;
        groupIndexes = new Savedata[Groups.Count];
        for (int i = 0; i < Groups.Count; i++)
        {
            groupIndexes[i] = new Savedata(Groups[i]);
        }
    }

    public void OnAfterDeserialize()
    {
        // Without a manager, group indexes cannot be resolved, so the existing Groups list is
        // kept.
        if (owner == null)
        {
            return;
        }
        Groups = new List<ClickerGroup>(groupIndexes.Length);
        foreach (var data in groupIndexes)
        {
            // Only the index and bounds are restored; each group's PrefabGroup is looked up lazily
            // through its Group getter.
            Groups.Add(new ClickerGroup(this, data.GroupIndex, data.GotCollider ? data.Collider : (Bounds?)null));
        }
    }

    /// <summary>
    /// Stores a group's optional bounds as a plain Bounds plus a presence flag, so the value can
    /// sit in a serialized array.
    /// </summary>
    [System.Serializable]
    private struct Savedata
    {
        public int GroupIndex;

        public Bounds Collider;

        public bool GotCollider;

        public Savedata(int _groupIndex, Bounds? _collider)
        {
            GroupIndex = _groupIndex;
            GotCollider = _collider.HasValue;
            Collider = _collider.HasValue ? _collider.Value : new Bounds();
        }

        public Savedata(ClickerGroup _group)
        {
            // A null group is saved as index -1 with no bounds.
            if (_group == null)
            {
                GroupIndex = -1;
                Collider = new Bounds();
                GotCollider = false;
            }
            else
            {
                GroupIndex = _group.GroupIndex;
                if (_group.Collider != null)
                {
                    Collider = _group.Collider.Value;
                    GotCollider = true;
                }
                else
                {
                    Collider = new Bounds();
                    GotCollider = false;
                }
            }
        }
    }

    /// <summary>
    /// Ties an area to one manager PrefabGroup by index, with optional bounds that override where
    /// its clickers appear.
    /// </summary>
    public class ClickerGroup
    {
        [SerializeField]
        private ClickerArea owner;

        [SerializeField]
        private int groupIndex = -1;

        /// <summary>
        /// Resolved PrefabGroup for groupIndex; reset whenever the index changes.
        /// </summary>
        private ClickerManager.PrefabGroup cached;

        public Bounds? Collider;

        public ClickerGroup(ClickerArea _owner)
        {
            owner = _owner;
            Group = null;
            Collider = null;
        }

        public ClickerGroup(ClickerArea _owner, int _index, Bounds? _cldr)
        {
            owner = _owner;
            groupIndex = _index;
            Collider = _cldr;
        }

        public ClickerGroup(ClickerArea _owner, ClickerManager.PrefabGroup _group, Bounds? _cldr)
        {
            owner = _owner;
            Group = _group;
            Collider = _cldr;
        }

        /// <summary>
        /// Группа, из которой генерируются кликеры
        /// </summary>
        public ClickerManager.PrefabGroup Group
        {
            get
            {
                if (cached == null)
                {
                    // While the owner is null or the lookup finds nothing, cached stays null and
                    // the lookup is repeated on every access.
                    cached = owner != null ? owner.Owner.FindGroup<ClickerManager.PrefabGroup>(groupIndex) : null;
                }
                return cached;
            }
            set
            {
                // Only the index is stored; assigning a group with the same index, or null while
                // unset, returns early and keeps the cache.
                int index = value != null ? value.Index : -1;
                if (index == groupIndex)
                {
                    return;
                }
                groupIndex = index;
                cached = null;
            }
        }

        /// <summary>
        /// Индекс группы в списке менеджера
        /// </summary>
        public int GroupIndex { get { return groupIndex; } }

        public Bounds GetCollider()
        {
            // Without its own bounds, a group uses the border of a randomly chosen unlocked area,
            // which can differ on every call.
            return Collider ?? AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder;
        }
    }

    /// <summary>
    /// One clicker entry paired with the group it came from, so spawning knows both the prefab and
    /// the bounds.
    /// </summary>
    private class ParsedInfo
    {
        public ClickerGroup Group;

        public ClickerManager.ClickerObjectInfo Info;

        public ParsedInfo(ClickerGroup _group, ClickerManager.ClickerObjectInfo _info)
        {
            Group = _group;
            Info = _info;
        }
    }
}
