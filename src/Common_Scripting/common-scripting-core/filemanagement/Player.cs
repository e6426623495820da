/*
 * Holds one player profile as a MonoBehaviour whose saved state lives in PlayerStored components,
 * each on its own child GameObject ("folder"). The static constructor sorts every PlayerStored
 * subtype into lists for the current player and for other players, and Awake builds those
 * components and makes the first Player the current and active one. Loading reads a local
 * PlayerPrefs slot or server data, restores level, session and date fields, deserializes each
 * component, then raises OnBeforeLoad, OnBeforeVersionChanged, OnLoaded, OnAfterLoaded and
 * OnVersionChanged in that order. Save merges each component's JSON into the shared static param
 * dictionary and writes slot data_0; older slots are rotated on the first load and by TryFix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Application = UnityEngine.Application;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

// ReSharper disable once CheckNamespace

namespace Mimenia.SDK {

    [ExecuteInEditMode]
    public class Player : MonoBehaviour
    {
        /// <summary>
        /// Интервал автосохранения (в секундах)
        /// </summary>
        private const float AutosaveInterval = 180;

        /// <summary>
        /// Local hour at which a new game day starts, so 03:00 on Tuesday still belongs to Monday's
        /// game day.
        /// </summary>
        private const int DateChangeHour = 5;

        /// <summary>
        /// Save starts with true and passes it by reference to every handler; a handler that sets
        /// it to false blocks the save, and later handlers see the false value.
        /// </summary>
        public delegate void CanSaveDelegate(ref bool _canSave);

        /// <summary>
        /// Обработчики перед сохранением.
        /// Решает, нужно ли обрабатывать сохранение.
        /// Если нет - возвращается false.
        /// </summary>
        public static event CanSaveDelegate CanSave;

        /// <summary>
        /// Вызывается перед началом загрузки.
        /// </summary>
        public static event Action<Player, bool> OnBeforeLoad;
        /// <summary>
        /// Вызывается в процессе загрузки
        /// </summary>
        public static event Action<Player, bool> OnLoaded;
        /// <summary>
        /// Вызывается после загрузки
        /// </summary>
        public static event Action<Player, bool> OnAfterLoaded;
        /// <summary>
        /// Вызывается перед OnVersionChanged
        /// </summary>
        public static event Action<Player, GameVersion> OnBeforeVersionChanged;
        /// <summary>
        /// Вызывается после OnAfterLoaded
        /// </summary>
        public static event Action<Player, GameVersion> OnVersionChanged;
        /// <summary>
        /// Вызывается после сохранения
        /// </summary>
        public static event Action<Player> OnSaved;
        /// <summary>
        /// Игрок повысил уровень
        /// </summary>
        public static event Action<Player> OnLevelUp;
        /// <summary>
        /// Игрок повысил уровень, идут анимации
        /// </summary>
        public static event Action<Player> OnLevelUpAnimation;

        /// <summary>
        /// Set in Awake by the first Player that wakes; later instances stay non-current and only
        /// get the sub serializer set.
        /// </summary>
        public static Player Current { get; private set; }
        /// <summary>
        /// С какого уровня доступны ФБ и друзья
        /// </summary>
        public static int FBLevel => Current.fbLevel;
        /// <summary>
        /// Открыта функциональность для взаимодействия с Фейсбуком
        /// </summary>
        public static bool FBAvailible => Current != null && !(Current.fbLevel > Current.level);
        /// <summary>
        /// Backing field for Active; Awake writes it directly, so that first assignment raises no
        /// OnActiveChanged.
        /// </summary>
        private static Player _active;
        public static Player Active
        {
            get { return _active; }
            set
            {
                // Assigning the same player again is ignored, so listeners only hear real changes.
                if (_active == value) return;
                _active = value;
                OnActiveChanged.Execute(_active);
            }
        }
        /// <summary>
        /// Вызывается при изменении игрока, которому разрешено обрабатывать сохранения
        /// </summary>
        public static event Action<Player> OnActiveChanged;
        public const bool ThrowExceptions = false;

        // current player is always the same instance of player
        // other (non-current) players are created and permanently deleted when they are not used
        // non-current player are only used to read stats from cloud and show friends in shop
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        public bool Loaded { get; private set; }
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        public static GameVersion VersionCurrent { get { return GameVersion.Current; } }
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        public GameVersion VersionLoaded { get; private set; }
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        public bool IsVersionChanged { get { return VersionCurrent > VersionLoaded; } }
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        [NonSerialized]
        public bool IsDateChanged;
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        [NonSerialized]
        public bool IsDaily;
        /// <summary>
        /// Использование, только если this == Current.
        /// </summary>
        [NonSerialized]
        public int OfflineDaysCount;

        /// <summary>
        /// Time of the last stored save: read from the "last" entry on load and refreshed by Save.
        /// It includes time spent offline before this session.
        /// </summary>
        public DateTime LastSave;
        /// <summary>
        /// Time of the latest load or save in this session; IsTimeReachedNow measures from it.
        /// </summary>
        public DateTime LastSaveUpdated;

        /// <summary>
        /// Next local day-change moment. At 03:10 it returns today 05:00; at 05:00 or 14:00 it
        /// returns tomorrow 05:00.
        /// </summary>
        public DateTime NextUpdateDateTime
        {
            get
            {
                DateTime _res;
                if (DateTime.Now.Hour < DateChangeHour)
                    _res = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateChangeHour, 0, 0);
                else
                {
                    DateTime _tomorrow = DateTime.Now.AddDays(1d);
                    _res = new DateTime(_tomorrow.Year, _tomorrow.Month, _tomorrow.Day, DateChangeHour, 0, 0);
                }
                return _res;
            }
        }

        public bool IsDateChangedNow
        {
            get { return IsTimeReachedNow(DateChangeHour); }
        }

        public bool IsTimeReachedNow(int hour)
        {
            try
            {
                // The anchor is hour:00 on the day of LastSaveUpdated, and a day is added when
                // LastSaveUpdated came before that hour. The result is true once the first
                // boundary after LastSaveUpdated has passed. Example with hour 5: from Mon 23:00,
                // Tue 04:59 gives false and Tue 05:00 gives exactly 1 day, so true. From Tue
                // 02:00, Tue 05:00 gives 0 + 1 = 1, so true.
                TimeSpan _offset = DateTime.Now - new DateTime(LastSaveUpdated.Year, LastSaveUpdated.Month, LastSaveUpdated.Day, hour, 0, 0) + new TimeSpan(LastSaveUpdated.Hour >= hour ? 0 : 1, 0, 0, 0);
                float _offsetDays = (float)_offset.TotalDays;
                return _offsetDays >= 1;
            }
            catch (Exception e)
            {
                // An hour outside 0–23 makes the DateTime constructor throw; the error is logged
                // and the boundary counts as reached.
                Debug.LogError("IsTimeReachedNow Error! " + e);
                return true;
            }
        }

        public bool IsTimeReachedOffline(int hour)
        {
            try
            {
                // Same boundary test as IsTimeReachedNow, but measured from LastSave, so days
                // spent offline before this session also count.
                TimeSpan _offset = DateTime.Now - new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, hour, 0, 0) + new TimeSpan(LastSave.Hour >= hour ? 0 : 1, 0, 0, 0);
                float _offsetDays = (float)_offset.TotalDays;
                return _offsetDays >= 1;
            }
            catch (Exception e)
            {
                Debug.LogError("IsTimeReachedOffline Error! " + e);
                return true;
            }
        }

        /// <summary>
        /// True when the inner doLoad received no data dictionary.
        /// </summary>
        public bool IsNewProfile { get; private set; }

        [HideInInspector]
        [NotNull] public EntitiesController Entities;
        [HideInInspector]
        public PlayerItems Items;

        #region Quests

        [HideInInspector]
        public QuestManagerCitizen CitizenQuests;
        [HideInInspector]
        public QuestManagerTrain TrainQuests;
        [HideInInspector]
        public QuestManagerBoat ShipQuests;
        [HideInInspector]
        public QuestManagerDelivery DeliveryQuests;

        #endregion

        [HideInInspector]
        public AchievementSaveData AchievementSaveData;

        [HideInInspector]
        public Population Population;

        [TooltipAttribute("Уровень, с которого доступны ФБ и друзья")] [SerializeField]
        private int fbLevel = 6;
        /// <summary>
        /// not null
        /// </summary>
        [HideInInspector]
        [NotNull] public ClickerSavedata Clickers;
        /// <summary>
        /// Stored through Unity serialization and overwritten by doLoad from the "lvl" entry;
        /// LevelDefault is used when that entry is empty.
        /// </summary>
        [SerializeField, HideInEditor] private int _level = 1;
        [HideInPlay, Tooltip("Для дебага. Начальный уровень игрока")]
        public int LevelDefault = 1;

        /// <summary>
        /// Entity ids flagged as new. UpdateNewsList adds to it on level-up, RemoveFromNews takes
        /// ids out, and both raise NewBuildingListUpdate afterwards.
        /// </summary>
        [SerializeField]
        [Id(typeof(EntityDatabase))]
        private List<int> NewBuildingList = new List<int>();
        public static event Action NewBuildingListUpdate;

        private void UpdateNewsList()
        {
            // Asks the entity database what the current level unlocks. Awake subscribes this
            // method to PlayerExperience.LevelUpEvent for the current player only.
            EntityDatabase.NewsReport _report = EntityDatabase.GetNews(level);

            foreach (EntityDatabase.NewsReport.EntityCapacity _entityCapacity in _report.IncreasedCapacity)
            {
                // The Contains checks keep ids unique even when an entity appears in both the
                // capacity list and the new-entity list.
                if (!NewBuildingList.Contains(_entityCapacity.Entity.id))
                    NewBuildingList.Add(_entityCapacity.Entity.id);
            }

            foreach (EntityData _entity in _report.NewEntities)
            {
                if (!NewBuildingList.Contains(_entity.id))
                    NewBuildingList.Add(_entity.id);
            }

            if (NewBuildingListUpdate != null)
                NewBuildingListUpdate();
        }

        public void RemoveFromNews(List<int> shown)
        {
            // Removes every listed id. The update event is raised even when nothing matched.
            NewBuildingList.RemoveAll(i => shown.Contains(i));

            if (NewBuildingListUpdate != null)
                NewBuildingListUpdate();
        }

        public int NewsInList(List<int> tabContent)
        {
            int count = 0;
            // Entries repeated in tabContent are counted each time: [3,3,7] against a list holding
            // 3 gives 2.
            foreach (int i in tabContent)
            {
                if (NewBuildingList.Contains(i))
                    count++;
            }
            return count;
        }

        public bool IsNewBuilding(int id)
        {
            return NewBuildingList.Contains(id);
        }

        [HideInInspector]
        public CBQuestManager Quests;

        private string userID;

        public string UserId
        {
            // Order of precedence: an explicit id set by loading another player's profile, then
            // the social platform id, then the device IMEI.
            get
            {
                if (userID != null) return userID;
                // ReSharper disable once InvertIf
                if (!string.IsNullOrEmpty(SocialManager.id)) return SocialManager.id;
                return IMEI;
            }
        }

        private string _IMEI;

        public string IMEI
        {
            get {
                // Cached after the first native read. doLoad resets it from the stored "imei"
                // entry, or to null so the next read queries the device again.
                if (_IMEI == null)
                    _IMEI = NativeTools.IMEI;
                return _IMEI;
            }
        }

        public int level
        {
            get { return _level; }
            set
            {
                // Only a rise fires OnLevelUp and arms WaitForLvlUp. Removing the handler before
                // adding it keeps one subscription even if several level-ups happen before the
                // animation ends. doLoad writes _level directly, so loading never fires these
                // events.
                if (value > _level)
                {
                    _level = value;
                    UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
                    UIItemCountSlider.OnAnimationEnd += WaitForLvlUp;

                    OnLevelUp.Execute(this);
                }
                else
                {
                    _level = value;
                }
            }
        }

        /// <summary>
        /// Raised by one on the first load and after a pause longer than AutosaveInterval. Stored
        /// as "sno".
        /// </summary>
        public int sessionNumber { get; private set; }

        public bool IsCurrent()
        {
            return ReferenceEquals(this, Current);
        }

        /// <summary>
        /// Shared handle of a pending timer; while it is non-null, OnCanSave vetoes non-forced
        /// saves.
        /// </summary>
        private static Coroutine saveTimeout;

        private static void OnLoad(Player _player, bool _b)
        {
            // Subscribed to OnLoaded in the static constructor. It stops a pending timer on
            // Current so saving is not blocked after a load.
            if (saveTimeout != null)
            {
                Current.StopCoroutine(saveTimeout);
                saveTimeout = null;
            }
        }

        private static void OnSave(Player _player)
        {
            // Starts a 0.1 s timer on Current whose callback clears the handle.
            saveTimeout = Current.CallTimeout(() => saveTimeout = null, 0.1f);
        }

        private static void OnCanSave(ref bool _canSave)
        {
            // The &= can only clear the flag, never set it back to true once another handler has
            // refused.
            _canSave &= saveTimeout == null;
        }

        private void WaitForLvlUp(Item _item)
        {
            // Slider animations for other items are ignored. After the experience slider finishes,
            // OnLevelUpAnimation fires once and the handler unsubscribes itself.
            if (_item.id == Current.Items.Experience.id)
            {
                OnLevelUpAnimation.Execute(this);
                UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
            }
        }

        #region Components

        /// <summary>
        /// Добавлять только наследников этого класса
        /// Сюда добавляется тот лист, переменную которого ты добавил
        /// </summary>
        private static readonly List<Type> SerializersMain;
        /// <summary>
        /// Добавлять только наследников этого класса
        /// Сюда добавляются все листы, которые ты добавил
        /// </summary>
        private static readonly List<Type> SerializersSub;
        /// <summary>
        /// Добавлять только наследников этого класса
        /// Сюда добавляется тот лист, переменную которого ты добавил
        /// </summary>
        private static readonly List<Type> SerializersAll;

        static Player()
        {
            // Starts from every subtype of PlayerStored; types marked optional stay in this list,
            // so CheckComponents keeps existing optional components but never adds them.
            SerializersAll = ScriptInfo.Get(typeof(PlayerStored)).Subtypes;
            SerializersAll.Remove(null);
            SerializersMain = new List<Type>(SerializersAll);
            SerializersSub = new List<Type>(SerializersAll);
            // The loop runs backwards so that RemoveAt on the two copies leaves lower indices, not
            // yet visited, aligned with SerializersAll.
            for (var _i = SerializersAll.Count - 1; _i >= 0; _i--)
            {
                Type _type = SerializersAll[_i];
                bool _isOptional = _type.GetCustomAttributes<PlayerStoredOptionalAttribute>(true).Length > 0;
                if (_isOptional)
                {
                    SerializersMain.RemoveAt(_i);
                }
                bool _isMainOnly = _type.GetCustomAttributes<PlayerStoredMainOnlyAttribute>(true).Length > 0;
                // The sub list, used by non-current players, drops both main-only and optional
                // types.
                if (_isMainOnly || _isOptional)
                {
                    SerializersSub.RemoveAt(_i);
                }
            }
            // Static hooks that link the save-timeout logic to the events; they are registered
            // once per type initialization.
            CanSave += OnCanSave;
            OnLoaded += OnLoad;
        }

        /// <summary>
        /// Live PlayerStored components of this player; folders caches child transforms by name for
        /// GetFolder.
        /// </summary>
        private readonly List<PlayerStored> Components = new List<PlayerStored>();
        private readonly Dictionary<string, Transform> folders = new Dictionary<string, Transform>();

        private void CheckComponents()
        {
            for (var _i = 0; _i < Components.Count; _i++)
            {
                Type _type = Components[_i].GetType();
                // Drops components whose type is no longer a PlayerStored subtype. _i is stepped
                // back because the removal shifts later items down by one.
                if (!SerializersAll.Contains(_type))
                {
                    RemoveComponent(_type);
                    _i--;
                }
            }
            // Ensures every required type exists: the main list for the current player, the sub
            // list for the others.
            foreach (Type _type in IsCurrent() ? SerializersMain : SerializersSub)
            {
                AddComponent(_type);
            }
        }

        [HideInInspector]
        public Transform Transform;

        public T GetComponent<T>()
        {
            // Hides MonoBehaviour.GetComponent and searches only the Components list, returning
            // the first entry that is a T, converted by Cast with default(T) as fallback.
            var _item = Components.Find(_t => _t is T);
            return _item.Cast<T>(default(T));
        }

        public PlayerStored GetComponent(Type _type)
        {
            // Exact type match only, so a subtype is not returned; List.Find gives null when
            // nothing matches.
            return Components.Find(_t => _t.GetType() == _type);
        }

        public T[] GetComponents<T>()
        {
            // Collects every component assignable to T, in list order.
            var _list = new List<T>(Components.Count);

            foreach (PlayerStored _item in Components)
            {
                if (_item is T)
                {
                    _list.Add(_item.Cast<T>(default(T)));
                }
            }
            return _list.ToArray();
        }

        private TComponent AddComponent<TComponent>() where TComponent : PlayerStored
        {
            return (TComponent)AddComponent(typeof(TComponent));
        }

        private PlayerStored AddComponent(Type _type)
        {
            if (_type == null || _type.IsAbstract) return null;
            // Non-current players only get types from the sub list; other requests return null,
            // which leaves the matching typed field in OnValidate null.
            if (!IsCurrent() && !SerializersSub.Contains(_type)) return null;
            // The folder name is read from the type's static NameFull field, so each stored type
            // gets its own child object.
            string _folderName = _type.GetStaticFieldValue<string>("NameFull");
            Transform _folder = GetFolder(_folderName);
            var _item = _folder.gameObject.GetComponent(_type);
            // An existing component on the folder is reused, so repeated calls from OnValidate do
            // not duplicate it.
            if (_item == null) _item = _folder.gameObject.AddComponent(_type);
            var _component = _item as PlayerStored;
            if (_component == null) return null;
            // Back-reference that components use to reach their owning player; it is set on every
            // call, including when the component is reused.
            _component.Player = this;
            if (!Components.Contains(_component)) Components.Add(_component);
            return _component;
        }

        private void RemoveComponent(Type _type)
        {
            // Removes the entry from the list and destroys the folder named after the type's Name.
            PlayerStored _component = GetComponent(_type);
            Components.Remove(_component);
            RemoveFolder(_type.Name);
        }

        #endregion

        public static Player Create()
        {
            Player _player;
            // With a prefab on the current player, new players are cloned from it; otherwise a
            // bare GameObject gets a Player added.
            if (Current == null || Current.PlayerPrefab == null)
            {
                _player = new GameObject().AddComponent<Player>();
            }
            else
            {
                _player = Instantiate(Current.PlayerPrefab).GetComponent<Player>();
            }
            // Group is the shared parent taken from the first player in Awake, so every player
            // sits under the same parent.
            _player.Transform.SetParent(Group);
            return _player;
        }
        private static Transform Group;

        public GameObject PlayerPrefab;
        public static bool IsQuitting = false;

        // ReSharper disable once UnusedMember.Local
        private void Awake()
        {
            // The first Player to wake becomes both Current and Active, and its parent becomes
            // Group for all later players.
            if (Current == null)
                Current = this;
            if (_active == null)
                _active = this;
            Transform = transform;
            if (Group == null)
                Group = Transform.parent;
            // OnValidate builds the folders and components before anything is loaded.
            OnValidate();

            gameObject.transform.SetParent(Group, false);

            // Only the current player autosaves and loads the local profile; loadDefaultOnError is
            // true, so a missing profile still ends in a loaded state.
            if (IsCurrent())
            {
                AutosaveBegin();
                Load(null,true);
                PlayerExperience.LevelUpEvent += UpdateNewsList;
            }
        }

        // Removed in Release versions but executed in Play Mode.
        // Sent with ExecuteInEditMode.
        private void OnValidate()
        {
            // Runs from Awake and, through ExecuteInEditMode, in the editor on inspector changes,
            // so it must work outside play mode.
            Transform = transform;
            CheckComponents();
            Entities = AddComponent<EntitiesController>();
            Items = AddComponent<PlayerItems>();
            AchievementSaveData = AddComponent<AchievementSaveData>();
            Clickers = AddComponent<ClickerSavedata>();
            Quests = AddComponent<CBQuestManager>();
            Population = AddComponent<Population>();
            CitizenQuests = AddComponent<QuestManagerCitizen>();
            TrainQuests = AddComponent<QuestManagerTrain>();
            ShipQuests = AddComponent<QuestManagerBoat>();
            DeliveryQuests = AddComponent<QuestManagerDelivery>();
            // After the typed fields are assigned, the list is rebuilt from the direct child
            // folders so that it matches the hierarchy. Only the first PlayerStored on each folder
            // is taken.
            Components.Clear();
            foreach (Transform _folder in Transform)
            {
                var _component = _folder.GetComponent<PlayerStored>();
                if (_component != null)
                {
                    _component.Player = this;
                    Components.Add(_component);
                }
            }
        }

        public void SetEnabled(bool _isEnabled)
        {
            // Enabling marks the player unloaded, raises OnBeforeLoad with firstLoad false, and
            // makes this player Active before its components are activated.
            if (_isEnabled)
            {
                Loaded = false;
                OnBeforeLoad.TryExecute(this, false);
                Active = this;
            }
            string _errorMessages = string.Empty;
            foreach (PlayerStored _component in Components)
            {
                try
                {
                    if (_isEnabled) _component.OnActivated();
                    else _component.OnDeactivated();
                }
                catch (Exception _exception)
                {
                    Debug.LogError(string.Format("Error when {0} in {1}: {2}"
                        , _isEnabled ? "activating" : "deactivating"
                        , _component.GetNameFull()
                        , _exception));
                    _errorMessages += _exception + "\n" + _exception.StackTrace + "\n";
                }
                // The enabled flag is set even when the activation callback threw.
                _component.enabled = _isEnabled;
            }
            if (_isEnabled)
            {
                // Set to true even when some callbacks failed; the errors only lead to the report
                // dialog.
                Loaded = true;

                OnLoaded.TryExecute(this, false);
                OnAfterLoaded.TryExecute(this, false);
            }
            if (_errorMessages != string.Empty)
            {
                // useBackup false makes the dialog's fix button reload without rotating save
                // slots.
                ShowReportDialog(_errorMessages, false);
            }
        }

        public Transform GetFolder(string _name)
        {
            // Looks in the cache first, then for a direct child with that name, and creates the
            // child only when neither exists.
            if (!folders.TryGetValue(_name, out Transform _folder))
            {
                _folder = Transform.Find(_name);
                if (_folder == null)
                {
                    _folder = new GameObject(_name).transform;
                }
                // worldPositionStays false keeps the folder's local transform relative to the
                // player.
                _folder.SetParent(Transform, false);
                folders.Add(_name, _folder);
            }
            return _folder;
        }

        private void RemoveFolder(string _name)
        {
            // GetFolder creates the folder if it is missing, so this always has an object to
            // destroy.
            Transform _folder = GetFolder(_name);
            DestroyImmediate(_folder.gameObject);
            folders.Remove(_name);
        }

        // ReSharper disable once UnusedMember.Local
        private void OnApplicationQuit()
        {
            // IsQuitting is set before the save so code running during the save can tell the app
            // is closing.
            IsQuitting = true;
            Save(false);
        }
        /// <summary>
        /// Unix time recorded when the app was paused; 0 means no pause has been recorded yet.
        /// </summary>
        private long pauseTime;
        // ReSharper disable once UnusedMember.Local
        private void OnApplicationPause(bool _isPaused)
        {
            // Saves on both pause and resume. Save returns early for non-current or not-yet-loaded
            // players.
            Save(false);

            if (!IsCurrent()) return;

            if (_isPaused)
            {
                pauseTime = Clocks.UnixTime;
                AutosaveStop();
            }
            else
            {
                AutosaveBegin();
                // Example: paused at 1000 and resumed at 1200; 200 > 180, so sessionNumber goes up
                // and the pause time moves forward.
                if (pauseTime > 0 && Loaded && Clocks.UnixTime - pauseTime > (long) AutosaveInterval)
                {
                    pauseTime = Clocks.UnixTime;
                    sessionNumber++;
                }
            }
        }

        private void AutosaveBegin()
        {
            // Awake also runs in the editor because of ExecuteInEditMode, so autosave only starts
            // in play mode.
            if (!Application.isPlaying) return;
            if (!IsCurrent()) return;
            // Stopping before starting keeps at most one loop. The string form is used because
            // StopCoroutine(string) only stops coroutines started by name.
            StopCoroutine("Autosave");
            StartCoroutine("Autosave");
        }

        private void AutosaveStop()
        {
            if (!IsCurrent()) return;
            StopCoroutine("Autosave");
        }

        private IEnumerator Autosave()
        {
            while (true)
            {
                // Every 180 s it calls Save(false), which still obeys the CanSave vetoes.
                yield return new WaitForSeconds(AutosaveInterval);
                Save(false);
            }
        }

        public Coroutine CheckUploadedProfile(Action<CloudInfo> _onComplete)
        {
            // Queries the server about this player's uploaded profile; the callback gets a
            // CloudInfo, or null on failure.
            return StartCoroutine(checkUploadedProfile(_onComplete));
        }
        public class CloudInfo
        {
            public int Level;
            public DateTime SaveTime;
        }

        private IEnumerator checkUploadedProfile(Action<CloudInfo> _onComplete)
        {
            var _url = ServerConfig.uServer + ServerConfig.uProfile;
            var _mode = (int)ServerModeName.GetInfo;
            MessageArgs _messageArgs = new MessageArgs();
            _messageArgs.Add(StoreParamName.playerID, UserId);
            var _www = new WWW(_url, ServerDataTransfer.makeRequest((ServerModeName)_mode, _messageArgs));
            yield return _www;
            // The response must be at least three colon-separated integers: server time, save time
            // and level, the times in seconds since 1970.
            var _elems = _www.text.Split(':');
            if (_elems.Length > 2 && int.TryParse(_elems[0], out int _time) && int.TryParse(_elems[1], out int _savetime) && int.TryParse(_elems[2], out int _level))
            {
                var _1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                _1970 = _1970.AddSeconds(_time);

                var _saveTimeCloud = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                _saveTimeCloud = _saveTimeCloud.AddSeconds(_savetime);

                var _session = new CloudInfo();
                _session.Level = _level;
                // Shifts the cloud save time onto the local clock by the difference between local
                // now and server now. Example: with the server at 1,000,000 s, the save at 999,400
                // s and the local clock 30 s ahead, SaveTime becomes local now minus 600 s.
                _session.SaveTime = _saveTimeCloud + (DateTime.Now - _1970);
                _onComplete.Execute(_session);
                yield break;
            }
            _onComplete.Execute(null);
        }

        public Coroutine Load(string _userID = null, bool _loadDefaultOnError = false, string pFileName = "")
        {
            // Public entry point that runs the loader below; a null _userID loads the local
            // profile.
            return StartCoroutine(doLoad(_userID, _loadDefaultOnError, pFileName));
        }

        public byte[]  ToByte(string pID)
        {
            zipLoader _loader = new zipLoader();
            // Packs the shared param dictionary with zipLoader for the given id.
            return _loader.getZip(pID, param);
        }

        /// <summary>
        /// Key under which ServerDataTransfer caches and stores the local profile; doLoad reads the
        /// cached dictionary back with it.
        /// </summary>
        public const string Sole = "CityBuilderFile";

        /// <summary>
        /// Static and shared by all players. It holds the current player's full key-value profile,
        /// and Save merges into it, so keys that are not rewritten keep their last loaded or saved
        /// values.
        /// </summary>
        private static Dictionary<string, string> param = new Dictionary<string, string>();
        /// <summary>
        /// Slots data_0 (newest) to data_2 (oldest).
        /// </summary>
        public const int SavesCount = 3;

        public static bool HaveSaves
        {
            get
            {
                for (var _i = 0; _i < SavesCount; _i++)
                {
                    // Only checks that a key exists, whatever its value.
                    if (PlayerPrefs.HasKey("data_" + _i))
                        return true;
                }
                return false;
            }
        }

        private IEnumerator doLoad(Dictionary<string, string> _data, string _userID = null, string pFileName = "")
        {
            userID = _userID;
            // A first load is the initial load of the player's own profile; loading another user's
            // id never counts.
            var _firstLoad = !Loaded && _userID == null;
            Loaded = false;
            // Defaults to the current version so IsVersionChanged is false unless a stored "ver"
            // says otherwise.
            VersionLoaded = VersionCurrent;
            var _gotProfile = _data != null;
            Active = this;
            OnBeforeLoad.TryExecute(this, _firstLoad);
            // One frame passes between OnBeforeLoad and applying the data.
            yield return null;
            IsNewProfile = !_gotProfile;
            var _str = _data.GetOrDefault("lvl");
            // The field is written directly, so restoring a higher level raises no level-up
            // events.
            _level = !string.IsNullOrEmpty(_str) ? int.Parse(_str) : LevelDefault;
            _str = _data.GetOrDefault("sno");
            sessionNumber = !string.IsNullOrEmpty(_str) ? int.Parse(_str) : 0;
            if (_firstLoad) sessionNumber++;
            _str = _data.GetOrDefault("time");
            if (!string.IsNullOrEmpty(_str))
            {
                Clocks.totalTimeInGame = long.Parse(_str);
            }
            _str = _data.GetOrDefault("ver");
            if (!string.IsNullOrEmpty(_str))
                VersionLoaded = new GameVersion(_str);
            else
                VersionLoaded = VersionCurrent;
            _str = _data.GetOrDefault("imei");
            _IMEI = !string.IsNullOrEmpty(_str) ? _str : null;
            _str = _data.GetOrDefault("last");
            // The load moment becomes the reference for IsTimeReachedNow.
            LastSaveUpdated = DateTime.Now;
            if (!string.IsNullOrEmpty(_str))
            {
                // "last" holds DateTime.ToBinary output; Cast falls back to the binary of now.
                LastSave = DateTime.FromBinary(_str.Cast(DateTime.Now.ToBinary()));
                float _offsetDays;
                try
                {
                    // Same day-boundary offset as IsTimeReachedOffline. Example: last save Mon
                    // 22:00, now Wed 06:00 gives 2.04 days, so the date changed, not daily, 2
                    // offline days. Now Tue 10:00 gives 1.21, so the date changed, daily, 1 day.
                    TimeSpan _offset = LastSaveUpdated - new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, DateChangeHour, 0, 0) + new TimeSpan(LastSave.Hour >= DateChangeHour ? 0 : 1, 0, 0, 0);
                    _offsetDays = (float)_offset.TotalDays;
                }
                catch (Exception e)
                {
                    Debug.LogError("Date Parse Error! " + e);
                    // When the offset cannot be computed it counts as one day passed with the
                    // daily streak kept.
                    _offsetDays = 1.1f;
                }
                IsDateChanged = _offsetDays >= 1;
                IsDaily = _offsetDays < 2;
                OfflineDaysCount = Mathf.FloorToInt(_offsetDays);
                // A negative offset means the device clock is earlier than the last save's day
                // boundary; this is only logged for the player's own profile.
                if (_offsetDays < 0 && _userID == null)
                {
                    Debug.LogError("Clock is going backward. Probably a cheater.");
                }
            }
            else
            {
                // Without a stored time the profile counts as a new day without a daily streak;
                // OfflineDaysCount is left unchanged.
                LastSave = DateTime.Now;
                IsDateChanged = true;
                IsDaily = false;
            }
            string _errorMessages = string.Empty;
            // Every component's BeforeDeserialize runs before any component reads its data, so
            // cross-component setup is done first.
            foreach (PlayerStored _component in Components)
            {
                try
                {
                    _component.BeforeDeserialize();
                }
                catch (Exception _exception)
                {
                    string _message = "BeforeDeserialization error for component " + _component.GetNameFull() + ": ";
                    try
                    {
                        _errorMessages += _message + _exception + "\n";
                    }
                    catch
                    {
                        Debug.LogError(_message + "Failed to read error message");
                    }
                }
            }
            foreach (PlayerStored _component in Components)
            {
                JsonObject _jsonObject = null;
                string _nameShort = _component.GetNameShort();
                // Each component reads the entry under its short name; a missing or empty entry
                // passes null to Deserialize.
                _str = _data.GetOrDefault(_nameShort);
                if (!string.IsNullOrEmpty(_str))
                {
                    _jsonObject = JsonObject.FromJson(_str);
                }
                try
                {
                    _component.Deserialize(_jsonObject);
                }
                catch (Exception _exception)
                {
                    string _message = "Deserialization error for component " + _component.GetNameFull() + ": ";
                    try
                    {
                        _errorMessages += _message + _exception + "\n";
                    }
                    catch
                    {
                        Debug.LogError(_message + "Failed to read error message");
                    }
                }
            }
            // Only the current player merges into the shared param dictionary, so loading a
            // friend's profile into another Player does not change what Save writes.
            if (IsCurrent() && _data != null)
            {
                foreach (var _item in _data)
                {
                    param[_item.Key] = _item.Value;
                }
            }
            yield return null;
            // Only component errors decide Loaded; event handler errors found later are reported
            // but leave it unchanged.
            Loaded = string.IsNullOrEmpty(_errorMessages);
            if (IsVersionChanged)
            {
                OnBeforeVersionChanged.Execute(this, VersionLoaded);
            }
            var _tmp = OnLoaded.TryExecute(this, _firstLoad);
            if (_tmp != null) _errorMessages += "OnLoaded: \n" + _tmp + "\n";
            yield return null;
            _tmp = OnAfterLoaded.TryExecute(this, _firstLoad);
            if (_tmp != null) _errorMessages += "OnAfterLoaded: \n" + _tmp + "\n";
            if (IsVersionChanged)
            {
                OnVersionChanged.Execute(this, VersionLoaded);
            }
            if (!string.IsNullOrEmpty(_errorMessages))
            {
                Debug.LogError(_errorMessages);
            }
            // A failed load of the player's own profile shows the dialog and stops before the
            // backup slots are rotated.
            if (!Loaded && _userID == null)
            {
                ShowReportDialog(_errorMessages);
                yield break;
            }
            yield return null;
            if (_firstLoad)
            {
                // Copies data_1 to data_2, then data_0 to data_1. Going downward means each slot
                // is copied before it is overwritten; data_0 stays until the next Save replaces
                // it.
                for (var _i = SavesCount - 2; _i >= 0; _i--)
                {
                    if (PlayerPrefs.HasKey("data_" + _i))
                    {
                        PlayerPrefs.SetString("data_" + (_i + 1), PlayerPrefs.GetString("data_" + _i));
                    }
                }
                PlayerPrefs.Save();
                if (SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.FaceBookID))
                {
                    // Uploads a copy of param when the social player has a Facebook id.
                    StartCoroutine(ServerDataTransfer.SaveDataOnServer(ServerDataTransfer.UIDatServer
                        , new Dictionary<string, string>(param)
                        , new MessageArgs
                        {
                            {StoreParamName.playerID, ServerDataTransfer.UIDatServer}
                        }));
                }
            }
        }

        private IEnumerator doLoad(string _userID = null, bool _loadDefaultOnError = false, string pFileName = "")
        {
            var _gotProfile = false;
            yield return null;
            // A remote profile is fetched first; without a result the load is dropped unless
            // loadDefaultOnError allows a default profile.
            if (_userID != null)
            {
                yield return StartCoroutine(ServerDataTransfer.getDataFromServer(_userID));
                _gotProfile = !string.IsNullOrEmpty(ServerDataTransfer.lastUID);
                if (!_gotProfile && !_loadDefaultOnError)
                {
                    yield break;
                }
            }
            if (_userID == null)
            {
                for (var _i = 0; _i < SavesCount; _i++)
                {
                    if (PlayerPrefs.HasKey("data_" + _i))
                    {
                        _gotProfile = true;
                        break;
                    }
                }
                if (_gotProfile)
                {
                    // Tries data_0, then the older slots, stopping at the first one
                    // getDataFromPref accepts.
                    for (var _i = 0; _i < SavesCount; _i++)
                    {
                        bool _success;
                        try
                        {
                            _success = ServerDataTransfer.getDataFromPref(Sole, "data_" + _i);
                        }
                        catch (Exception _e)
                        {
                            _success = false;
                            Debug.LogError("Err " + _e.Message);
                        }
                        if (_success)
                        {
                            break;
                        }
                        Debug.LogError("Failed to load Profile #" + _i);
                    }
                }
            }
            // The inner coroutine is stepped by hand because C# forbids yield return inside a try
            // block that has a catch. Any exception ends the load, clears Loaded and shows the
            // report dialog.
            var loadRoutine = doLoad(ServerDataTransfer.GetCachedString(_userID ?? Sole), _userID, string.Empty);
            while (true)
            {
                object ret = null;
                try
                {
                    if (!loadRoutine.MoveNext()) break;
                    ret = loadRoutine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogError("Error loading: " + e + "\n" + e.StackTrace);
                    Loaded = false;
                    ShowReportDialog(e + "\n" + e.StackTrace);
                    break;
                }
                yield return ret;
            }
        }

        public static void ShowReportDialog(string _message = null, bool _useBackup = true)
        {
            // Queued dialog with a report button that sends the message and a fix button that
            // calls TryFix with the same backup choice.
            UIDialog.ShowQueued(
                "Error".Localize()
                , "LoadError".Localize(), new UIDialog.ButtonInfo("make_report".Localize(), delegate { UISettingsInterface.MakeReport(_message); }, UIDialog.ButtonType.Blue, false)
                , new UIDialog.ButtonInfo("fix".Localize(), delegate { TryFix(_useBackup); }, UIDialog.ButtonType.Default, false));
        }

        private static void TryFix(bool _useBackup = true)
        {
            if (_useBackup)
            {
                // Rotates the slots back by one: [A,B,C] becomes [B,C,A]. The next load then tries
                // the older backup first and keeps the failing data last; a missing slot leaves
                // its target unchanged.
                var _firstVal = PlayerPrefs.GetString("data_0");
                for (var _i = 1; _i < SavesCount; _i++)
                {
                    if (PlayerPrefs.HasKey("data_" + _i))
                    {
                        PlayerPrefs.SetString("data_" + (_i - 1), PlayerPrefs.GetString("data_" + _i));
                    }
                }
                PlayerPrefs.SetString("data_" + (SavesCount - 1), _firstVal);
                PlayerPrefs.Save();
            }
            // Reloads the player's own profile with no fallback to a default profile.
            Player.Current.Load(null, false);
        }

        public void Save(bool _forced = false, bool _toServer = false)
        {
            if (!IsCurrent()) return;
            if (!Loaded)
            {
                Debug.LogError("Can't save - not loaded yet.");
                return;
            }
            // Forced saves skip the CanSave handlers; the others can be vetoed, for example by
            // OnCanSave while a save timer is pending.
            if (!_forced && Player.CanSave != null)
            {
                var _canBeSaved = true;
                Player.CanSave(ref _canBeSaved);
                if (!_canBeSaved)
                {
                    Debug.LogWarning("Saving was blocked. Not really an error.");
                    return;
                }
            }
            foreach (PlayerStored _component in Components)
            {
                // A component that declines to save keeps its previous entry in param.
                if (!_component.CanSave()) continue;
                try
                {
                    // JSON serialization
                    var _json = _component.Serialize();
                    // A null JSON object is stored as an empty string.
                    var _str = _json != null ? _json.ToJson() : string.Empty;
                    if (_str == null)
                    {
                        Debug.LogError("Json Serialization error for component " + _component.GetNameFull());
                        continue;
                    }
                    param[_component.GetNameShort()] = _str;
                }
                catch (Exception _exception)
                {
                    Debug.LogError("Attention! Serialization error in " + _component.GetNameFull() + " " + _exception.Message + "\n" + _exception.StackTrace);
                }
            }
            // No sense in saving the build without Entities or Items
            if (!param.ContainsKey("en") || param["en"].Length < 2)
            {
                Debug.LogError("Warning! Empty Entities!");
            }
            else if (!param.ContainsKey("it") || param["it"].Length < 2)
            {
                Debug.LogError("Warning! Empty Items!");
            }
            else
            {
                // pinning some extra data (not a component)
                param["lvl"] = level.ToString();
                param["time"] = Clocks.totalTimeInGame.ToString();
                param["last"] = DateTime.Now.ToBinary().ToString();
                // LastSave and IsDateChanged are only reset while the active player is the current
                // one.
                if (Active.IsCurrent())
                {
                    LastSave = DateTime.Now;
                    IsDateChanged = false;
                }
                param["imei"] = IMEI;
                param["sno"] = sessionNumber.ToString();
                param["ver"] = Config.CurrentBundle.version;

                param["zip"] = "fix";
                // Always writes the newest slot; older slots only change on the first load or
                // through TryFix.
                ServerDataTransfer.SaveDataOnPref(Sole, param, "data_0");
                PlayerPrefs.Save();

                // IsTimeReachedNow now measures from this save.
                LastSaveUpdated = DateTime.Now;

                OnSaved.Execute(this);
            }
        }

        public void Delete()
        {
            for (var _i = SavesCount - 1; _i >= 0; _i--)
            {
               // Each slot is written with an empty string.
               PlayerPrefs.SetString("data_" + _i, string.Empty);
            }
            PlayerPrefs.Save();
        }

        public void Print()
        {
            // Reads "lvl" and each component's short name as direct PlayerPrefs keys, with
            // LevelDefault when "lvl" is absent.
            Debug.Log("Level:" + (PlayerPrefs.HasKey("lvl") ? PlayerPrefs.GetInt("lvl") : LevelDefault));
            foreach (PlayerStored _component in Components)
            {
                if (PlayerPrefs.HasKey(_component.GetNameShort()))
                {
                    Debug.Log(_component.GetNameShort() + " : " + PlayerPrefs.GetString(_component.GetNameShort(), "null"));
                }
            }
        }
    }
}
