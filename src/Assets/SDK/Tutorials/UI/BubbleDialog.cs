/*
 * Shows a tutorial dialog bubble on an entity, reusing an existing "dlg" bubble when there is one,
 * and each frame slides it toward its own screen x and rescales it to the screen width. Init binds
 * the dialog to one stage controller, whose stop event closes it, and stores onNext, which is
 * executed and cleared on close, on re-Init or on disable. Close plays Hide, and AnimatorFinish
 * then hides the Owner. A static list of enabled dialogs lets Hide close all of one owner's
 * dialogs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;


public class BubbleDialog : Bubble, IPointerClickHandler
{
    public Text Text;
    public Animator Anims;
    public Button NextButton;
    public GraphicRaycaster Raycaster;

    public Transform CameraTarget;
    public RectTransform MoveableBubble;
    public RectTransform ScaleTransform;

    /// <summary>
    /// Screen.width / RefWidth is clamped to [Left, Right] before scaling; for example 540 / 1080
    /// gives 0.5, which lies inside the default range.
    /// </summary>
    public FloatPair ScaleBorders = new FloatPair(.0f, 1);
    public float RefWidth;

    private Vector3 scaleDefault;    
    private System.Action onNext;
    private bool isClosing;
    private float currentPos;
    
    
    public ITutorialStageController OwnerTutorial
    {
        get;
        private set;
    }


    /// <summary>
    /// Replaces a null target, or one built from another prefab, with an entity of
    /// Player.Active.Entities built from the speaker prefab, if such an entity exists.
    /// </summary>
    public static EntityBase GetTarget(EntityBase _target, GameObject _speakerPrefab)
    {
        if(_speakerPrefab != null)
        {
            if(_target == null || _target.EntityData.prefab != _speakerPrefab)
            {
                EntityBase _entityBase = Player.Active.Entities.GetEntity(_e => _e.EntityData.prefab == _speakerPrefab);
                if(_entityBase != null)
                    _target = _entityBase;
            }
        }

        return _target;
    }

    public static BubbleDialog Show(EntityBase _target, ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, System.Action _onNext)
    {
        if(_target == null)
            return null;

        if(_target.ViewObject == null)
            _target.ViewObjectCreate();

        BubbleDialog _bubbleDialog = null;
        var _bubbleGroup = Bubbles.Get(_target.BubbleNode, "dlg");
        if(_bubbleGroup != null)
            _bubbleDialog = _bubbleGroup.bubbles.First() as BubbleDialog;

        if(_bubbleDialog == null)
        {
            _bubbleDialog = Bubbles.BPrefab(UITutorialInterface.DialogBubblePrefab.gameObject).GetComponent<BubbleDialog>();
            Bubbles.HideAll(_target.BubbleNode);

            Bubbles.ShowCustom(_target.BubbleNode, "dlg", 0, _bubbleDialog);
        }
        else
            _bubbleGroup.gameObject.SetActive(true);

        _bubbleDialog.Init(_owner, _text, _closeOnAnyClick, _showButton, _onNext);

        if(_bubbleDialog.CameraTarget != null)
        {
            GameCamera.instance.Follow(_bubbleDialog.CameraTarget);
        }

        return _bubbleDialog;
    }
    
    public static void Hide(ITutorialStageController _owner)
    {
        // Walks backwards so that removals from Opened during the loop, which OnDisable makes,
        // cannot skip an entry.
        for(int i=Opened.Count - 1; i>=0; --i)
        {
            var _bubbleDialog = Opened[i];
            if(_bubbleDialog.OwnerTutorial == _owner)
                _bubbleDialog.Close();
        }
    }

    public void Init(ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, System.Action _onNext)
    {
        // Dropping the old owner's subscription first means that only the current owner's stop
        // event closes a reused dialog; _owner must be non-null.
        if(OwnerTutorial != null)
            OwnerTutorial.OnStopEvent -= Close;
        OwnerTutorial = _owner;
        OwnerTutorial.OnStopEvent += Close;

        // A dialog reused while hiding is brought back: the Show animation replays and
        // AnimatorFinish will no longer hide it.
        if(isClosing)
        {
            isClosing = false;
            Anims.Play("Show", 0);
        }

        NextButton.gameObject.SetActive(_showButton);
        Raycaster.enabled = _showButton;        

        GameCamera.OnClickUI -= CloseOnAnyClick;
        GameCamera.OnClick -= CloseOnAnyClick;

        if(_closeOnAnyClick)
        {
            GameCamera.OnClick += CloseOnAnyClick;
            GameCamera.OnClickUI += CloseOnAnyClick;
        }

        isClosing = false;
        Text.text = _text;
        SetPosition(GetDesiredPos());

        // The previous step's callback is executed before it is replaced, so reusing the dialog
        // still finishes that step.
        onNext.Execute();
        onNext = _onNext;
    }

    public void SetPosition(float _percentage)
    {
        _percentage = Mathf.Clamp(_percentage, -0.5f, 0.5f);
        currentPos = _percentage;

        var _anchor = MoveableBubble.anchoredPosition;
        // For example, a parent width of 800 gives x = -400 at 0, -800 at 0.5 and 0 at -0.5.
        _anchor.x = ((RectTransform)MoveableBubble.parent).rect.width * (-_percentage - 0.5f);
        MoveableBubble.anchoredPosition = _anchor;
    }

    private float GetDesiredPos()
    {
        // Maps screen x to the range -1..1: on a 1000-wide screen, x 750 gives (0.75 - 0.5) * 2 =
        // 0.5.
        return (GameCamera.instance.camera.WorldToScreenPoint(transform.position).x / Screen.width - 0.5f) * 2f;
    }

    private void Update()
    {
        var _desiredPos = GetDesiredPos();
        // Differences up to 0.3 give a speed of 0, so small drift is ignored; a difference of 0.55
        // gives sqrt(0.25) = 0.5, and 1.3 or more caps at 1.
        float _speed = Mathf.Min(Mathf.Pow(Mathf.Max(0, Mathf.Abs(_desiredPos-currentPos)-0.3f), 0.5f), 1);
        if(_speed > 0)
            SetPosition(Mathf.Lerp(currentPos, _desiredPos, _speed * 10 * Time.deltaTime));

        ScaleTransform.localScale = scaleDefault * Mathf.Clamp(Screen.width / RefWidth, ScaleBorders.Left, ScaleBorders.Right);
    }

    void Awake()
    {
        scaleDefault = ScaleTransform.localScale;
    }

    void Close(ITutorialStageController _tutorialStageController)
    {
        if(OwnerTutorial == _tutorialStageController)
            Close();
    }

    public void Close()
    {
        if(isClosing)
            return;

        onNext.Execute();
        onNext = null;

        isClosing = true;
        Anims.Play("Hide");
    }
    
    public void AnimatorFinish()
    {
        // Does nothing unless Close has started and no later Init has cleared isClosing.
        if(isClosing)
            Bubbles.Hide(Owner, 0.01f);
    }

    void OnEnable()
    {
        Opened.Add(this);
        Anims.Play("Show");
    }

    void OnDisable()
    {
        if(OwnerTutorial != null)
            OwnerTutorial.OnStopEvent -= Close;
        OwnerTutorial = null;

        onNext.Execute();
        onNext = null;

        Opened.Remove(this);

        GameCamera.OnClick -= CloseOnAnyClick;
        GameCamera.OnClickUI -= CloseOnAnyClick;
    }

    void CloseOnAnyClick(Transform _transform)
    {
        Close();
    }

    void CloseOnAnyClick(System.Collections.Generic.List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
    {
        if(_pointerEventData.eligibleForClick)
            Close();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.eligibleForClick)
            Close();
    }

    static System.Collections.Generic.List<BubbleDialog> Opened = new System.Collections.Generic.List<BubbleDialog>();
}
