/*
 * Central hub for the windows under this object. It finds them among its children, opens them
 * directly or through a queue, relays open and close events and tracks screen orientation. Each
 * Update first raises OnDimentionChangeGlobal when landscape flips, then runs at most one queued
 * call, the first one that CanCall allows. A call waits while any window is open (unless that
 * window is ignored by type or as a popup), while a map object is being dragged, or while the
 * camera reports an open dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

namespace Mimenia.SDK.GUI
{
    public class GUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the latest Awake. OnDestroy clears it only while this object still holds it.
        /// </summary>
        public static GUIManager Instance { get; private set; }

        public static event Action<WindowBase> OnWindowOpened;
        public static event Action<WindowBase> OnWindowClosed;
        public static event Action OnDimentionChangeGlobal;

        public static bool isLandscape { get; private set; }
        public static bool DisableReopenParentWindow;

        public enum SpriteMode
        {
            Normal,
            Additive
        }

        class QueuedCall
        {
            public Action Call;
            public Type IgnoreType;
            public bool ExactType;
            public bool IgnoreDrag, IgnorePopup, IgnoreRestrictions;
        }

        readonly List<QueuedCall> queue = new List<QueuedCall>();

        void Awake()
        {
            Instance = this;
            // Only a strictly wider screen counts as landscape, so a square screen is portrait.
            // Setting the value here keeps the first Update from raising a false change.
            isLandscape = Screen.width > Screen.height;
        }

        void OnDestroy()
        {
            if (Instance != this)
                return;
            Instance = null;
            // The static open-window list outlives this object, so it is emptied here along with
            // the instance.
            WindowBase.Opened.Clear();
        }

        void Start()
        {
            // Hides every child window that is not already open, inactive ones included, so
            // windows start closed.
            foreach (WindowBase window in GetComponentsInChildren<WindowBase>(true))
            {
                if (!window.IsOpened)
                    window.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            bool landscape = Screen.width > Screen.height;
            if (landscape != isLandscape)
            {
                isLandscape = landscape;
                if (OnDimentionChangeGlobal != null)
                    OnDimentionChangeGlobal();
            }

            // Only the first runnable call is taken each frame. It is removed before it runs and
            // the loop stops right after, because the call may open windows or queue more calls.
            for (int i = 0; i < queue.Count; i++)
            {
                if (CanCall(queue[i]))
                {
                    Action call = queue[i].Call;
                    queue.RemoveAt(i);
                    call();
                    break;
                }
            }
        }

        public T GetWindow<T>() where T : WindowBase
        {
            T[] found = GetComponentsInChildren<T>(true);
            // Prefers a window whose exact type is T, otherwise the first subclass found, or null.
            // For example, asking for a base type when only a subclass exists returns that
            // subclass.
            return Array.Find(found, t => t.GetType() == typeof(T)) ?? (found.Length > 0 ? found[0] : null);
        }

        public WindowBase GetWindow(TypeSerialized _type)
        {
            List<WindowBase> found = GetWindows(_type);
            return found.Find(t => t.GetType() == _type.Type) ?? (found.Count > 0 ? found[0] : null);
        }

        public List<WindowBase> GetWindows(TypeSerialized _type)
        {
            return new List<WindowBase>(Array.FindAll(GetComponentsInChildren<WindowBase>(true), t => _type.Type.IsInstanceOfType(t)));
        }

        public T OpenWindow<T>(EntityBase _entity = null) where T : WindowBase
        {
            T window = GetWindow<T>();
            window.Open(_entity);
            return window;
        }

        public void OpenWindowQueued<T>(EntityBase _entity, bool _ignoreDrag = false, bool _ignorePopup = false, bool _ignoreRestrictions = false) where T : WindowBase
        {
            CallInQueue(() => OpenWindow<T>(_entity), _ignoreDrag, _ignorePopup, _ignoreRestrictions);
        }

        public void OpenWindowQueued<T>(bool _ignoreDrag = false, bool _ignorePopup = false, bool _ignoreRestrictions = false) where T : WindowBase
        {
            OpenWindowQueued<T>(null, _ignoreDrag, _ignorePopup, _ignoreRestrictions);
        }

        public void CallInQueue(Action _call, bool _ignoreDrag = false, bool _ignorePopup = false, bool _ignoreRestrictions = false)
        {
            CallInQueue(null, false, _call, _ignoreDrag, _ignorePopup, _ignoreRestrictions);
        }

        public void CallInQueue(Type _ignoreType, bool _exactType, Action _call, bool _ignoreDrag = false, bool _ignorePopup = false, bool _ignoreRestrictions = false)
        {
            var queued = new QueuedCall
            {
                Call = _call,
                IgnoreType = _ignoreType,
                ExactType = _exactType,
                IgnoreDrag = _ignoreDrag,
                IgnorePopup = _ignorePopup,
                IgnoreRestrictions = _ignoreRestrictions
            };
            // A call runs at once only when the queue is empty, so calls queued earlier stay ahead
            // of new ones.
            if (queue.Count == 0 && CanCall(queued))
                _call();
            else
                queue.Add(queued);
        }

        bool CanCall(QueuedCall _queued)
        {
            foreach (WindowBase window in WindowBase.Opened)
            {
                // Windows of the ignored type never block. ExactType decides whether subclasses of
                // that type are ignored too.
                if (_queued.IgnoreType != null && (_queued.ExactType ? window.GetType() == _queued.IgnoreType : _queued.IgnoreType.IsInstanceOfType(window)))
                    continue;
                // Any other open window blocks, unless popups are ignored and this window is a
                // popup. For example, with IgnorePopup set, one popup and one regular window still
                // block.
                if (!_queued.IgnorePopup || (window.Settings & WindowSettings.Popup) == 0)
                    return false;
            }
            if (!_queued.IgnoreDrag && Map.instance != null && Map.instance.CurrenltyDragged != null)
                return false;
            if (!_queued.IgnoreRestrictions && (GameCamera.GetRestrictions() & GameCamera.Restrictions.DialogOpened) != 0)
                return false;
            return true;
        }

        public bool AnyWindowsOpened(bool _ignorePopup = false, bool _ignoreSecondary = false)
        {
            // Each ignore flag excludes windows that have that setting bit. With both flags true,
            // a window counts only if it is neither a popup nor secondary.
            return WindowBase.Opened.Exists(t => (!_ignorePopup || (t.Settings & WindowSettings.Popup) == 0)
                && (!_ignoreSecondary || (t.Settings & WindowSettings.Secondary) == 0));
        }

        public void CloseAllWindows(bool _force)
        {
            // Works on a copy, so the loop is unaffected if closing a window changes the open
            // list.
            foreach (WindowBase window in WindowBase.Opened.ToArray())
                window.Close(_force);
        }

        public void OnAreaSelect(Area _area)
        {
            UIExtendBigAreaInterface.Show(_area);
        }

        internal static void WindowOpened(WindowBase _window)
        {
            if (OnWindowOpened != null)
                OnWindowOpened(_window);
        }

        internal static void WindowClosed(WindowBase _window)
        {
            if (OnWindowClosed != null)
                OnWindowClosed(_window);
        }

        public static void SetupRewardList(Text[] _labels, Image[] _icons, QuestReward[] _rewards)
        {
            // The labels drive the loop. Slots past the reward count are hidden, and icons are
            // touched only where an icon slot exists. For example, 3 labels, 2 icons and 2 rewards
            // show two label-and-icon pairs and hide the third label. Null rewards hide every
            // label.
            for (int i = 0; i < _labels.Length; i++)
            {
                bool active = _rewards != null && i < _rewards.Length;
                _labels[i].gameObject.SetActive(active);
                if (i < _icons.Length)
                    _icons[i].gameObject.SetActive(active);
                if (!active)
                    continue;
                _labels[i].text = _rewards[i].itemCount.ToString();
                if (i < _icons.Length)
                    _icons[i].sprite = _rewards[i].Data.icon;
            }
        }

        public static void ToggleSpriteMode(Image[] _images, SpriteMode _mode)
        {
            foreach (Image image in _images)
            {
                // Additive mode uses the shared cached UIPostDraw material. Normal sets the
                // material to null, which returns the images to Unity UI's default material. Null
                // entries are skipped.
                if (image != null)
                    image.material = _mode == SpriteMode.Additive ? Materials.Get(MaterialType.UIPostDraw) : null;
            }
        }
    }
}
