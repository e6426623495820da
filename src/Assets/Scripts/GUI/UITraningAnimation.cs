/*
 * A modal training window that plays one configured Animator clip for the chosen step and unlocks
 * its OK button once the clip ends. PlayAnim selects the step and opens the window; OnOpen starts
 * the clip, then unlocks the button either from an animation event or after a timed wait. The
 * window cannot close until the button is enabled, and closing hides the animator and stops
 * pending timers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Mimenia.SDK.GUI;
using Candlelight;

public class UITraningAnimation : WindowBase
{
    public Button OkButton;
    [SerializeField]
    private Animator okAnimator;
    [Serializable]
    public class TraningAnimation
    {
        public TraningAnimationEnum State;
        public Animator Animator;
        public string AnimationName = "Anim";
    }
    [SerializeField]
    private TraningAnimation[] animatorList;

    [SerializeField] private Text titleText;

    TraningAnimation currentState;

    Animator currentAnimator
    {
        get
        {
            if (currentState == null)
                return null;
            return currentState.Animator;
        }
    }

    protected override bool TryClose()
    {
        // Closing is refused until the OK button has been re-enabled.
        return OkButton.enabled;
    }

    /// <summary>
    /// Each configured animator starts hidden; only the current step's animator is shown in OnOpen.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        OkButton.onClick.AddListener(() =>
        {
            
            Close(false);
           
        });

        foreach (var anim in animatorList)
        if (anim.Animator != null) 
                anim.Animator.gameObject.SetActive(false);
    }

    public override void OnClose()
    {
        GameCamera.Disallow(this);

        if (currentState != null)
        {
            if(currentAnimator != null)
                currentAnimator.gameObject.SetActive(false);
            currentState = null;
        }

        StopAllCoroutines();
        
        base.OnClose();
    }

    public override void OnOpen()
    {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, OkButton.gameObject);

        // currentState must already be set, which PlayAnim does before Open.
        titleText.text = Language.Get(currentState.State.ToString());        

        // A step without an animator unlocks the button straight away.
        if (currentAnimator == null)
        {
            ResetOkButton();
            base.OnOpen();
            return;
        }
        OkButton.enabled = false;
        okAnimator.Play("off");
        currentAnimator.gameObject.SetActive(true);
        currentAnimator.CrossFade(currentState.AnimationName, 0f);
        // An animation event from the clip unlocks the button when one is available; otherwise a
        // timer does.
        var passer = currentAnimator.GetComponent<AnimationEventPasser>();
        if (passer != null)
        {
            passer.OnAnimationEvent = ResetOkButton;
        }
        else
        {
            StartCoroutine(ResetOkButtonTimed(currentAnimator));
        }
        base.OnOpen();
    }

    /// <summary>
    /// Waits one frame so the state info reflects the crossfaded clip; a 3-second clip unlocks
    /// after 1.8 seconds.
    /// </summary>
    IEnumerator ResetOkButtonTimed(Animator _anim)
    {
        yield return null;

        yield return new WaitForSeconds(_anim.GetCurrentAnimatorStateInfo(0).length - 1.2f);
        ResetOkButton();
    }

    void ResetOkButton()
    {
        // The guard keeps the "on" animation from replaying when the event and the skip timer both
        // fire.
        if (OkButton.enabled) return;
        OkButton.enabled = true;
        okAnimator.Play("on");
    }

    /// <summary>
    /// The enum value indexes animatorList, so the array order must match the enum order.
    /// </summary>
    public void PlayAnim(TraningAnimationEnum anim, bool _canSkip = false)
    {
        currentState = animatorList[(int)anim];
        Open();
        if (_canSkip) this.CallTimeout(ResetOkButton, 0.05f);
    }



}
