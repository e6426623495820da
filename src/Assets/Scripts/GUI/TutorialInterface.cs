/*
 * A single-instance popup window that shows tutorial text with an optional next button, a speech
 * tail and a small preview mob. Callers go through the static Show, which sets the text, runs any
 * callback left from the previous step, stores the new one, wires click handlers, opens the
 * window, then points the tail at a live entity or shows a preview prefab, and lays the panel out
 * for the requested corner. When the window closes, the stored OnNext callback runs and is
 * cleared. Awake must run before the static DialogBubblePrefab and NextButton accessors are used,
 * because they read the instance it stores.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Player = Mimenia.SDK.Player;
using Candlelight;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;

public class UITutorialInterface : WindowBase, IPointerClickHandler
    {
    [SerializeField] private Button nextButton;
    [SerializeField] private Text text;

    [SerializeField] private GameObject defaultMob;

    [SerializeField] private GameObject place;
    [SerializeField] private GameObject dialogBubble;
    [SerializeField] private BubbleDialog dialogBubblePrefab;

    [SerializeField] private RectTransform tail;
    [SerializeField] private GameObject mobPanel;

    /// <summary>
    /// Set in Awake and read by the static accessors; Show and Hide look the window up through
    /// GUIManager instead.
    /// </summary>
    private static UITutorialInterface instance;

    /// <summary>
    /// True only for the frame after Show, which lets a weak Hide in that frame be ignored.
    /// </summary>
    bool justShown;
    /// <summary>
    /// Handle of the pending delayed close; null when no close is scheduled.
    /// </summary>
    Coroutine CloseRoutine;

    /// <summary>
    /// Continuation of the current step, run when the step ends and then cleared.
    /// </summary>
    private event System.Action OnNext;

    public static BubbleDialog DialogBubblePrefab
    {
        get{ return instance.dialogBubblePrefab; }
    }

    public static Button NextButton
    {
        get { return instance.nextButton; }
    }

    /// <summary>
    /// Waits two frames, then closes and runs and clears the step callback, so a Show arriving
    /// within those frames can cancel the close through CloseCancel.
    /// </summary>
    IEnumerator TimeoutClose()
    {
        yield return null;
        yield return null;
        Close(true);
        OnNext.Execute();
        OnNext = null;
        CloseRoutine = null;
    }

    IEnumerator JustShownRoutine()
    {
        justShown = true;
        yield return null;
        justShown = false;
    }

    /// <summary>
    /// Always refuses the direct close; when the window is open and active and no close is pending,
    /// it schedules TimeoutClose instead.
    /// </summary>
    protected override bool TryClose()
    {
        if (IsOpened && gameObject.activeSelf && CloseRoutine == null)
        {
            CloseRoutine = StartCoroutine(TimeoutClose());
        }
        return false; 
    }

    /// <summary>
    /// Called by OnOpen and Show, so a new step shown during the two-frame wait keeps the window
    /// open.
    /// </summary>
    void CloseCancel()
    {
        if (CloseRoutine != null)
        {
            StopCoroutine(CloseRoutine);
            CloseRoutine = null;
        }
    }

    /// <summary>
    /// The callback is copied and cleared before it runs, so if it calls Show and stores a new
    /// OnNext, that new value is not wiped afterwards.
    /// </summary>
    void NextStep()
    {
        Close();
        var next = OnNext;
        OnNext = null;
        next.Execute();
    }

    /// <summary>
    /// Caches the bubble's start position, its rect and parent rect, and the tail's size;
    /// LateUpdate, OnOpen and AttachTail rely on these values.
    /// </summary>
    protected override void Awake()
    {
        instance = this;
        Settings = WindowSettings.Popup;
        dialogPosition = dialogBubble.transform.localPosition;
        dialogRect = (RectTransform)dialogBubble.transform;
        parentRect = (RectTransform)dialogRect.parent;
        startTailSize = tail.sizeDelta;
        nextButton.onClick.AddListener(NextStep);
    }

    public override void OnOpen()
    {
        CloseCancel();
        onTutorialOpen.Execute(this);

        speakerMob = null;

        // With no speaking entity, the built-in mob panel and placeholder are shown and the bubble
        // goes back to its cached position; otherwise the entity greets and the camera follows it.
        if (speakerMob == null || speakerMob.ViewGameObject == null)
        {
            mobParent.SetActive(true);
            place.SetActive(true);
            dialogBubble.transform.localPosition = dialogPosition;
        }
        else
        {
            mobParent.SetActive(false);
            place.SetActive(false);
            prevState = speakerMob.CurrentEntityState;
            speakerMob.StateChange(EntityState.IDLE);
            var anim = speakerMob.ViewGameObject.GetComponentInChildren<Animator>();
            if (anim != null) { anim.Play("Hello"); }

            GameCamera.instance.Follow(speakerMob.ViewObjectTransform);
            GameCamera.instance.Zoom(0f);

        }
    }

    /// <summary>
    /// Runs after the frame's movement so the bubble tracks the entity's final position.
    /// </summary>
    void LateUpdate()
    {
        if (speakerMob == null) return;
        // World position plus offset becomes a screen point through the main camera, then a local
        // point in the bubble's parent rect through the HUD camera.
        var screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, speakerMob.ViewObjectWorldPosition + offset);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPos, HUD.Camera, out screenPos);
        dialogRect.localPosition = screenPos;
    }

    /// <summary>
    /// offset is set by SetMob and lifts the bubble anchor relative to the entity.
    /// </summary>
    EntityBase speakerMob;
    EntityState prevState;
    Vector3 dialogPosition;
    RectTransform dialogRect;
    RectTransform parentRect;
    Vector3 offset;

    /// <summary>
    /// Raised with this window when it opens and closes.
    /// </summary>
    public static System.Action<WindowBase> onTutorialOpen;
    public static System.Action<WindowBase> onTutorialClose;

    [SerializeField]
    RectTransform mainPanel;
    /// <summary>
    /// Backing store for Position; SetPosition compares against it to skip redundant layouts.
    /// </summary>
    [SerializeField, PropertyBackingField("Position")] TutorialPosition position;

    Coroutine tailRoutine;
    Vector2 startTailSize;

    /// <summary>
    /// Restores the camera zoom and, from player level 3 upward, the entity's saved state, then
    /// ends the step by running and clearing OnNext before notifying listeners.
    /// </summary>
    public override void OnClose()
    {
        if(speakerMob != null)
        {
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Mid);
            if (Player.Current.level >= 3)
                speakerMob.StateChange(prevState);
        }
        GameCamera.OnClick -= OnClick;
        OnNext.Execute();
        OnNext = null;
        onTutorialClose.Execute(this);
    }

    void OnClick(Transform _transform)
    {
        Close();
    }

    /// <summary>
    /// Registered on GameCamera only when Show is asked to close on any click.
    /// </summary>
    void OnClick(List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
    {
        if (_pointerEventData.eligibleForClick)
            Close();
    }

    /// <summary>
    /// A click on the window itself closes it only while a step callback is waiting.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.eligibleForClick && OnNext != null)
            Close();
    }

    /// <param name="_forceButton">Force to show button where _onNext == null</param>
    public static void Show(string _text, [CanBeNull] System.Action _onNext, TutorialPosition _position = TutorialPosition.TopLeft, TriLogic _forceButton = TriLogic.Any, UnityEngine.Object mob = null, bool _closeOnAnyClick = false)
    {
        // All state lives on the single window instance that GUIManager returns, so each call
        // replaces the previous step.
        var def = GUIManager.Instance.GetWindow<UITutorialInterface>();
        def.text.text = _text;

        // A callback still pending from the previous step runs before it is replaced, so an
        // overwritten step still gets its continuation.
        def.OnNext.Execute();
        def.OnNext = _onNext;
        // Any shows the next button only when there is a callback; Yes and No force it on or off.
        switch (_forceButton)
        {
            case TriLogic.Any:
                def.nextButton.gameObject.SetActive(_onNext != null);
                break;
            case TriLogic.Yes:
            case TriLogic.No:
                def.nextButton.gameObject.SetActive(_forceButton == TriLogic.Yes);
                break;
        }

        // Both handlers are removed first so repeated calls never subscribe them twice; removing a
        // delegate that is not subscribed does nothing.
        GameCamera.OnClickUI -= def.OnClick;
        GameCamera.OnClick -= def.OnClick;
        if (_closeOnAnyClick)
        {
            GameCamera.OnClick += def.OnClick;
            GameCamera.OnClickUI += def.OnClick;
        }

        // Cancels a delayed close from the previous step so the window stays up for this one.
        def.CloseCancel();
        if (!def.IsOpened)
            def.Open();

        Transform target = null;
        var entity = mob as EntityBase;
        if (entity != null)
        {
            entity.ViewObjectCreate();
            // The tail targets the entity only if its view exists and the opened-windows check
            // finds no window carrying neither DoNotAttachToEntity nor Popup; otherwise the
            // entity's prefab is used as the preview.
            if (entity.ViewObject != null && !GUIElement<WindowBase>.Opened.Contains(t => (t.Settings & WindowSettings.DoNotAttachToEntity) <= 0 && (t.Settings & WindowSettings.Popup) <= 0))
            {
                target = entity.ViewObjectTransform;
            }
            else mob = entity.EntityData.prefab;
        }
        // A GameObject, null or an untargetable entity puts the tail at its default place and
        // shows the preview panel; ShowMob falls back to defaultMob for null.
        if (mob == null || mob is GameObject || target == null)
        {
            def.AttachTail(null);
            def.mobPanel.SetActive(true);
            def.ShowMob(mob as GameObject);
        }
        else
        {
            def.mobPanel.SetActive(false);
            def.HideMobsPrefabs();
            def.AttachTail(target);
        }

        def.SetPosition(_position); 

        // Unity cannot start a coroutine on an inactive object, so the one-frame flag is set only
        // while the window is active.
        if (def.gameObject.activeSelf)
            def.StartCoroutine(def.JustShownRoutine());

    }

    public TutorialPosition Position
    {
        get { return position;  }
        set { SetPosition(value); }
    }

    /// <summary>
    /// Skips work unless the position or the tail's targeting mode changed since the last layout.
    /// </summary>
    void SetPosition(TutorialPosition _position)
    {
        if (position == _position && layoutTargetingUI == IsTargetingUI) return;
        // OverHead counts as neither up nor left, so it lays out like BottomRight; Top and Bottom
        // use the left anchors.
        bool up = _position == TutorialPosition.TopLeft || _position == TutorialPosition.TopRight || _position == TutorialPosition.Top;
        bool left = _position == TutorialPosition.TopLeft || _position == TutorialPosition.BottomLeft || _position == TutorialPosition.Top || _position == TutorialPosition.Bottom;

        // Bottom placements whose tail points at a world entity are flipped vertically.
        bool negate = !up && !IsTargetingUI;

        mainPanel.anchorMin = new Vector2(left ? 0 : 1, up ? 1 : 0);
        mainPanel.anchorMax = mainPanel.anchorMin;
        // Right-hand placements mirror on x; the same scale is copied to the panel and the button
        // so all three flip together.
        text.rectTransform.localScale = left ? new Vector3(1, negate ? -1 : 1, 1) : new Vector3( - 1, negate ? -1 : 1, 1);
        mainPanel.localScale = text.rectTransform.localScale; 
        nextButton.transform.localScale = mainPanel.localScale;

        // With pivot y 0.5 and height 200, an upper placement gets y = (0.5 − 1) × 200 = −100, and
        // a lower one gets 0.5 × 200 = 100 whether or not it targets UI.
        mainPanel.anchoredPosition = new Vector2(0, (up ? mainPanel.pivot.y - 1 : IsTargetingUI ? mainPanel.pivot.y : 1 - mainPanel.pivot.y) * mainPanel.rect.height);

        position = _position;
        layoutTargetingUI = IsTargetingUI;
    }

    /// <summary>
    /// Targeting mode used by the last layout, compared in SetPosition.
    /// </summary>
    bool layoutTargetingUI;

    /// <summary>
    /// Set by AttachTail: true while the tail sits at its default place rather than tracking an
    /// entity.
    /// </summary>
    [SerializeField]
    bool IsTargetingUI = true;

    [SerializeField]
    float animDelay = 8f;

    /// <summary>
    /// Stops any earlier tracking before choosing a mode, so only one routine moves the tail.
    /// </summary>
    void AttachTail(Transform _target)
    {
        this.StopCoroutine(ref tailRoutine);
        IsTargetingUI = _target == null;
        // With no target, the tail is placed horizontally under the placeholder object and gets
        // its original size back.
        if (_target == null)
        {
            var parent = (RectTransform)tail.parent;
            var worldPos = parent.InverseTransformPoint(place.transform.position);
            tail.localPosition = new Vector3(worldPos.x, tail.localPosition.y, 0);
            tail.sizeDelta = startTailSize;
        }
        else
            tailRoutine = StartCoroutine(AttachTailRoutine(_target));
    }

    /// <summary>
    /// Each frame projects the target through the game camera to screen space, then into HUD world
    /// space, and eases the tail, and for Top or Bottom the panel, toward it.
    /// </summary>
    IEnumerator AttachTailRoutine(Transform _target)
    {
        RectTransform tailParent = (RectTransform)tail.parent;
        float tailW = tailParent.rect.width;
        float tailHW = tailW * 0.5f;
        float tailHH = Screen.height * 0.5f;

        RectTransform panelParent = (RectTransform)mainPanel.parent;

        // Starting at 1000 makes every lerp factor above 1 on the first frame, and Lerp clamps
        // that, so the tail snaps into place; later frames use the frame time.
        float delta = 1000f;
        while (_target != null)
        {
            Vector3 screenPos = GameCamera.instance.camera.WorldToScreenPoint(_target.position);
            Vector3 targetUIPos = HUD.Camera.ScreenToWorldPoint(screenPos);
            // Top and Bottom panels slide horizontally toward the target, clamped so they stay
            // inside their parent's width.
            if (position == TutorialPosition.Top || position == TutorialPosition.Bottom)
            {
                var tailPos = tailParent.InverseTransformPoint(targetUIPos);
                mainPanel.anchoredPosition = Vector3.Lerp(mainPanel.anchoredPosition, new Vector3(Mathf.Clamp(tailPos.x, 0, panelParent.rect.width - mainPanel.rect.width), mainPanel.anchoredPosition.y), 10 * delta);
            }
            {
                var tailPos = tailParent.InverseTransformPoint(targetUIPos);
                // Centred under the tail parent, visibility is 1.5, and at mid screen height
                // nearness is 2, so show clamps to 1; at the left edge and the screen bottom it is
                // 0.5 × 1 = 0.5.
                var visibility = 1.5f - Mathf.Abs(tailPos.x / tailHW - 1);
                var nearness = 2 - Mathf.Abs(screenPos.y / tailHH - 1);
                float show = Mathf.Clamp(visibility * nearness, 0f, 1f);
                // Values under one half collapse to zero, so the tail shrinks away instead of
                // showing as a stub.
                if (show < .5f)
                    show = 0f;

                tail.localPosition = Vector3.Lerp(tail.localPosition, new Vector3(Mathf.Clamp(tailPos.x, 0, tailW), tail.localPosition.y, 0), 25 * delta);
                tail.sizeDelta = Vector3.Lerp(tail.sizeDelta, startTailSize * show, 10 * delta);
            }
            yield return null;
            delta = Time.deltaTime;
        }
        // Once the target is destroyed, the routine waits a frame and then hides the tail object.
        yield return null;
        tail.gameObject.SetActive(false);
    }

    /// <summary>
    /// A weak hide is ignored in the frame right after Show, so a click that triggered the step
    /// does not close it at once.
    /// </summary>
    public static void Hide(bool _weak = false)
    {
        var def = GUIManager.Instance.GetWindow<UITutorialInterface>();
        if(def.IsOpened)
        if (!_weak || !def.justShown)
            def.Close();
    }

    /// <summary>
    /// Counts a window that is active and not closing as open.
    /// </summary>
    public static bool IsOpen()
    {
        var def = GUIManager.Instance.GetWindow<UITutorialInterface>();
        return def.gameObject.activeSelf && !def.isClosing;
    }

    [SerializeField]
    public GameObject mobParent;

    public enum TutorialPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        OverHead,
        Top,
        Bottom,
    }
    #region mob

    /// <summary>
    /// Null falls back to defaultMob.
    /// </summary>
    public void ShowMob( 
        GameObject entityCustomer)
    {
        if (entityCustomer == null)
            entityCustomer = defaultMob;

        ShowMobsPrefab(entityCustomer);
    }

    void HideMobsPrefabs()
    {
        foreach (var mob in allMobs)
        {
            mob.SetActive(false);
        }
    }

    /// <summary>
    /// Makes the mob the default preview and sets the bubble offset to the lowest corner of its
    /// first child collider's world bounds, or one unit up when it has no collider.
    /// </summary>
    private void SetMob(GameObject mob)
    {
        defaultMob = mob;
        offset = Vector3.up;
        var collider = mob.GetComponentInChildren<Collider>();
        if (collider == null)
        {
            return;
        }
        else
        {
            offset = collider.bounds.min;
        }
    }

    /// <summary>
    /// Reuses a cached preview matched by name before creating a new one.
    /// </summary>
    void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        if (prefab == null) return;
        for (int i = 0; i < allMobs.Count; i++)
        {
            var mobPrefab = allMobs[i];
            // Matching by name works because SetMobsPrefab renames each instance to its prefab's
            // name, dropping the suffix that Instantiate adds.
            if (prefab.name == mobPrefab.name)
            {
                mobPrefab.gameObject.SetActive(true);
                UnitAppearance.StartAnimationLoop(mobPrefab.GetComponent<UnitAppearance>(), this, ref animationRoutine);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    /// <summary>
    /// Builds an inert preview: gameplay, billboard and click components and the box collider are
    /// disabled, then the instance is moved into the mob panel.
    /// </summary>
    void SetMobsPrefab(GameObject prefab)
    {
           var ins = (GameObject)Instantiate(prefab);
            ins.name = prefab.name;
            allMobs.Add(ins);
            var appear = ins.GetComponent<UnitAppearance>();
            if (appear != null) appear.enabled = false;
            var billboard = ins.GetComponent<Billboard>();
            if (billboard != null) billboard.enabled = false;
            var unit = ins.GetComponent<YardUnit>();
            if (unit != null) unit.enabled = false;
            var box = ins.GetComponent<BoxCollider>();
            if (box != null) box.enabled = false;
            var clicker = ins.GetComponent<ClickerObject>();
            if (clicker != null) clicker.enabled = false;
            // Layer 5 is Unity's built-in UI layer; it is applied to every child, and sprites are
            // moved to the Overlay sorting layer so the preview draws over the scene.
            ins.gameObject.layer = 5;
            ins.transform.SetParent(mobParent.transform);
            var sortingLayer = SortingLayer.NameToID("Overlay");
            var transforms = ins.GetComponentsInChildren<Transform>(true);
            ins.layer = 5;
            foreach (var tr in transforms)
            {
                tr.gameObject.layer = 5;
                var spriteRenderer = tr.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sortingLayerID = sortingLayer;
                }
            }
            ins.SetActive(false);
            ins.transform.SetParent(mobParent.transform);
            ins.transform.localPosition = Vector3.zero;
            // Mirrored on x and placed at the panel origin.
            ins.transform.localScale = new Vector3(-1, 1, 1);
            ins.transform.rotation = new Quaternion(0, 0, 0, 0);
            ins.SetActive(true);


            allMobs.Add(ins);
            UnitAppearance.StartAnimationLoop(ins.GetComponent<UnitAppearance>(), this, ref animationRoutine);
        }
    
   

    /// <summary>
    /// Cache of preview instances, searched by name in ShowMobsPrefab.
    /// </summary>
    List<GameObject> allMobs = new List<GameObject>();
    Coroutine animationRoutine;
    #endregion
}
