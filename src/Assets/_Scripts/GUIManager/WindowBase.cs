/*
 * Base for UI windows that open and close through the shared Opened list. Open runs the global and
 * per-window veto handlers and TryOpen. When this window is not a popup, it closes every other
 * non-popup window. It then activates this window on top, updates the dark backdrop and the main
 * UI, plays the show animation and raises the open notifications. Close reverses this and
 * deactivates the object after AnimationTime when an animator can play the hide animation. Calling
 * Open on a window that is already open skips the checks and only repeats the open notifications.
 */
using System;
using System.Collections;
using UnityEngine;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.GUI
{
    public abstract class WindowBase : GUIElement<WindowBase>
    {
        protected const string SHOW_TRIGGER = "Show";
        protected const string HIDE_TRIGGER = "Hide";

        [SerializeField]
        protected Animator animator;
        [SerializeField]
        private WindowSettings settings;
        public float AnimationTime = 0.3f;

        /// <summary>
        /// Each subscribed handler is asked in turn with the window being opened, because Open
        /// walks the invocation list; the first false cancels the open.
        /// </summary>
        public static event Func<WindowBase, bool> CanOpenGlobal;
        public event Func<bool> CanOpen;
        public event Action OnThisOpened;
        public event Action OnThisClosed;

        public bool IsOpened { get; private set; }
        public bool isClosing { get; private set; }
        public bool isLoading { get; protected set; }

        public WindowSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private Coroutine hideRoutine;

        protected virtual void Awake()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
        }

        protected virtual void OnDisable()
        {
        }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        protected virtual bool TryOpen()
        {
            return true;
        }

        protected virtual bool TryClose()
        {
            return true;
        }

        public static T Open<T>(EntityBase _entity = null) where T : WindowBase
        {
            return GUIManager.Instance.OpenWindow<T>(_entity);
        }

        public static void Close<T>() where T : WindowBase
        {
            T window = GUIManager.Instance.GetWindow<T>();
            if (window != null)
                window.Close(false);
        }

        public virtual bool Open(EntityBase _entity)
        {
            return Open();
        }

        public bool Open()
        {
            // Reopening an open window skips the vetoes, animation and ordering, but OnOpen and
            // every open event fire again.
            if (IsOpened)
                return Opening();
            if (CanOpenGlobal != null)
            {
                foreach (Func<WindowBase, bool> canOpen in CanOpenGlobal.GetInvocationList())
                {
                    if (!canOpen(this))
                        return false;
                }
            }
            if (CanOpen != null)
            {
                foreach (Func<bool> canOpen in CanOpen.GetInvocationList())
                {
                    if (!canOpen())
                        return false;
                }
            }
            if (!TryOpen())
                return false;

            // A non-popup window replaces every open non-popup window, while popups stack over
            // them; the loop walks a ToArray copy, so closing windows can't disturb it.
            if ((Settings & WindowSettings.Popup) == 0)
            {
                foreach (WindowBase window in Opened.ToArray())
                {
                    if ((window.Settings & WindowSettings.Popup) == 0)
                        window.Close(false);
                }
            }

            // Stops a delayed hide left by an earlier Close, so it can't deactivate the window
            // after it reopens.
            if (hideRoutine != null)
            {
                GUIManager.Instance.StopCoroutine(hideRoutine);
                hideRoutine = null;
            }
            IsOpened = true;
            isClosing = false;
            gameObject.SetActive(true);
            // The window must be last sibling and in Opened before WindowBackground.Show, which
            // places the backdrop under it or re-picks from Opened.
            transform.SetAsLastSibling();
            AddOpened();
            WindowBackground.Show((Settings & WindowSettings.HideDarkBack) == 0, this);
            if ((Settings & WindowSettings.HideMainUI) != 0 && UIEventManager.needShowMainUI != null)
                UIEventManager.needShowMainUI(false);
            PlayShowAnimation();
            return Opening();
        }

        bool Opening()
        {
            OnOpen();
            CallOpened();
            if (OnThisOpened != null)
                OnThisOpened();
            GUIManager.WindowOpened(this);
            return true;
        }

        public void Close()
        {
            Close(false);
        }

        public void Close(bool killAll)
        {
            // killAll skips the TryClose veto and forces the close; closing a window that is
            // already closed does nothing.
            if (!IsOpened || (!killAll && !TryClose()))
                return;

            IsOpened = false;
            isClosing = true;
            AddClosed();
            OnClose();
            PlayHideAnimation();
            // The delayed hide runs on GUIManager's coroutine runner, and isClosing stays true
            // until Hidden runs; without an animator, with no AnimationTime or with an inactive
            // object, the window hides at once.
            if (animator != null && AnimationTime > 0 && gameObject.activeInHierarchy)
                hideRoutine = GUIManager.Instance.StartCoroutine(Hide());
            else
                Hidden();

            WindowBackground.Show(false, this);
            // The main UI comes back only when this window hid it and no other opened window still
            // asks to hide it.
            if ((Settings & WindowSettings.HideMainUI) != 0 && UIEventManager.needShowMainUI != null
                && !Opened.Exists(t => (t.Settings & WindowSettings.HideMainUI) != 0))
                UIEventManager.needShowMainUI(true);

            CallClosed();
            if (OnThisClosed != null)
                OnThisClosed();
            GUIManager.WindowClosed(this);
        }

        IEnumerator Hide()
        {
            yield return new WaitForSeconds(AnimationTime);
            // Cleared before Hidden, so a later Open won't try to stop a finished coroutine.
            hideRoutine = null;
            Hidden();
        }

        void Hidden()
        {
            isClosing = false;
            gameObject.SetActive(false);
        }

        protected virtual void PlayShowAnimation()
        {
            if (animator != null)
                animator.Play(SHOW_TRIGGER);
        }

        protected virtual void PlayHideAnimation()
        {
            if (animator != null)
                animator.Play(HIDE_TRIGGER);
        }
    }
}
