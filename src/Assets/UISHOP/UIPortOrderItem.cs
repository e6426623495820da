/*
 * Port order slot that is hidden when inactive. Otherwise it shows an amount label, an icon and a
 * list image, with a top overlay and a check mark animated by tweens. Set chooses one of three
 * looks: opened shows the check mark, a slot already marked done keeps the done look, and any
 * other slot returns to the plain look.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;

public class UIPortOrderItem : GUIItem
{

    [SerializeField] private Button button;

    [SerializeField] private Text label;

    [SerializeField] private Image icon;

    [SerializeField] private Image box;

    [SerializeField] private Image top;

    [SerializeField] private Image list;

    [SerializeField] private TweenAlpha topAlphaTweener;

    [SerializeField] private TweenScale checkMarkScaleTweener;

    private System.Action<int, UIPortOrderItem> onClick;

    /// <summary>
    /// Set by Done and kept across later Set calls.
    /// </summary>
    public bool done;

    void Awake()
    {
        // Passes both the list index and this slot to the callback Set stored.
        button.onClick.AddListener(()=> { if (onClick != null) onClick.Invoke(index, this); });

        checkMarkScaleTweener.duration = 0.2f;
        checkMarkScaleTweener.method = UITweener.Method.BounceIn;

        topAlphaTweener.duration = 0.2f;
    }

    public void Set(bool active, bool opened = false, bool highlighted = false, Sprite icon = null, int amount = 1, System.Action<int, UIPortOrderItem> onClick = null)
    {
        if(!active)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        label.text = amount.ToString();

        if(opened)
        {
            Complete();
        }
        else
        {
            // After Done has run, Set returns here, so the icon and click callback are not
            // replaced.
            if(done)
            {
                Done();
                return;
            }
            else
            {
                done = false;
                label.enabled = true;
                list.enabled = true;
                this.icon.enabled = true;

                topAlphaTweener.PlayReverse();
                checkMarkScaleTweener.PlayReverse();
            }
        }

        this.icon.sprite = icon;
        this.onClick = onClick;
    }

    /// <summary>
    /// Shows the contents with the check mark in and the overlay out; the done flag is left
    /// unchanged.
    /// </summary>
    public void Complete()
    {
        label.enabled = true;
        list.enabled = true;
        icon.enabled = true;

        topAlphaTweener.PlayReverse();
        checkMarkScaleTweener.PlayForward();
    }

    /// <summary>
    /// Hides the contents and fades in the top overlay.
    /// </summary>
    public void Done()
    {
        done = true;

        topAlphaTweener.PlayForward();
        checkMarkScaleTweener.PlayReverse();

        label.enabled = false;
        list.enabled = false;
        icon.enabled = false;
    }

    public void Highlight()
    {
    }
}
