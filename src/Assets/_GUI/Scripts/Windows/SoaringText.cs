/*
 * Shows a single floating text message, either a localized "level needed" notice or arbitrary
 * text, that scales and fades out. The animation starts after the delay or at the camera's next
 * pre-click, whichever comes first. The text hides when the tween finishes, when Hide is called,
 * or when any GUI window opens. Other classes reach it through the static instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class SoaringText : MonoBehaviour
{
	/// <summary>
	/// Raised from Hide, before the text object is deactivated.
	/// </summary>
	public delegate void HideMessage();
	public event HideMessage hideMessage;
    [SerializeField]
    private Text text;
    [SerializeField]
    private TweenColor colorTweener;
    [SerializeField]
    private TweenScale scaleTweener;
    public float delay;
    private int prevLvl;
    private const string needLevelKey = "Level_needed";

    public static SoaringText instance;

    /// <summary>
    /// Duration applied to both tweens. Only the level overload sets it; the string overload reuses
    /// the last value.
    /// </summary>
    private float duration = 1f;

    /// <summary>
    /// Does nothing while a message is already visible. The localized format string receives the
    /// level as its argument.
    /// </summary>
    public void Init(int level, float duration = 1f)
    {
        if (text.gameObject.activeSelf)
            return;
        // Removing before adding keeps a single pre-click subscription across calls.
        GameCamera.instance.preClick -= AnimStart;
        GameCamera.instance.preClick += AnimStart;
        text.gameObject.SetActive(true);
        text.gameObject.transform.localScale = Vector3.one;
        text.color = Color.white;
        text.text = string.Format(Language.Get(needLevelKey), level);
        this.duration = duration;
        StopCoroutine(WaitStart());
        StartCoroutine(WaitStart());
    }
    public void Init(string pText)
    {
        if (text.gameObject.activeSelf)
	        return;
        GameCamera.instance.preClick -= AnimStart;
        GameCamera.instance.preClick += AnimStart;
        text.gameObject.SetActive(true);
        text.gameObject.transform.localScale = Vector3.one;
        text.color = Color.white;
        text.text = pText;
        StopCoroutine(WaitStart());
        StartCoroutine(WaitStart());
    }
    
    public void UpdateText(string pText)
    {
        text.text = pText;
    }

    public bool IsActive()
    {
        return text.gameObject.activeSelf;
    }

    /// <summary>
    /// Also reached through the scale tween's finish callback and whenever a GUI window opens.
    /// </summary>
    public void Hide()
    {
        if (hideMessage != null) hideMessage();
        text.gameObject.SetActive(false);
        scaleTweener.enabled = false;
        colorTweener.enabled = false;
        StopCoroutine(WaitStart());
    }

    private void OnEnable()
    {
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GuiManagerOnOnWindowOpened;
    }

    private void OnDisable()
    {
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= GuiManagerOnOnWindowOpened;
    }

    private void GuiManagerOnOnWindowOpened(Mimenia.SDK.GUI.WindowBase windowBase)
    {
        Hide();
    }

    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Sets both tween durations, restarts them from the beginning, and makes the scale tween call
    /// Hide when it finishes. It then drops the pre-click subscription so a later click does not
    /// restart the animation.
    /// </summary>
    private void AnimStart()
    {
        scaleTweener.onFinished = new List<EventDelegate> {new EventDelegate(Hide)};
        colorTweener.duration = duration;
        scaleTweener.duration = duration;
        scaleTweener.ResetToBeginning();
        colorTweener.ResetToBeginning();
        colorTweener.PlayForward();
        scaleTweener.PlayForward();
        GameCamera.instance.preClick -= AnimStart;
    }
    private IEnumerator WaitStart()
    {
        yield return new WaitForSeconds(delay);
        AnimStart();
    }
}
