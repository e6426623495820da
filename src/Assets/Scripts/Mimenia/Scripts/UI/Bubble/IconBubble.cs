/*
 * Bubble button that puts one sprite on a world sprite renderer, a UI image or both, with an
 * optional looping click animation. SetRotation counter-rotates the icon so it stays upright while
 * the bubble turns.
 */
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class IconBubble : BubbleButton
{
    [SerializeField]
    private SpriteRenderer icon;

    [SerializeField]
    private Image iconGui;

    [SerializeField]
    [FormerlySerializedAs("animation")]
    protected Animation anim;

    public void Set(Sprite _icon, System.Action _onConfirm, bool useAnimation = false)
    {
        if (icon != null)
        {
            icon.sprite = _icon;
        }
        if (iconGui != null)
        {
            iconGui.sprite = _icon;
        }
        // A null callback keeps the existing click action, so icon refreshes such as
        // IconCountBubble's do not clear it.
        if (_onConfirm != null)
        {
            onClick = _onConfirm;
        }

        if (anim != null)
        {
            if (useAnimation)
            {
                // A zero-length fade switches to the clip immediately.
                anim.CrossFade("ClickIcoAnim", 0f);
            }
            else
            {
                anim.Stop();
            }
        }
    }

    public void Confirm()
    {
        OnTap();
    }

    public override void SetRotation(float _angleDegrees)
    {
        Transform root = transform;
        // If both icon fields are unset this throws on iconGui.
        Transform rotate = icon != null ? icon.transform : iconGui.transform;
        // When the icon sits on the root itself the two rotations would cancel, so nothing is
        // rotated; otherwise, e.g. 30 degrees turns the root by -30 and the icon by +30, leaving
        // the icon level.
        if (root != rotate)
        {
            root.localRotation = Quaternion.Euler(0f, 0f, -_angleDegrees);
            rotate.localRotation = Quaternion.Euler(0f, 0f, _angleDegrees);
        }
    }
}
