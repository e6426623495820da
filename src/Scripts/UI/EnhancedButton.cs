/*
 * Press feedback for UI elements. On pointer down the object scales by pressed and tints its
 * images; on pointer up it returns to the hover or resting scale. Awake records the resting scale
 * and adds TweenScale, plus TweenColor when there is an Image. It collects this object's Image and
 * any child Images that carry a TweenColor. Tinting switches those images to additive sprite mode
 * starting from black, and when the release tween finishes they go back to normal mode and white.
 * OnDisable resets the scale and OnEnable resets the colours, so an interrupted press does not
 * stick.
 */
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnhancedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Factors multiplied component-wise with the resting scale, e.g. a resting scale of (2,2,1)
    /// pressed becomes (1.8,1.8,0.9).
    /// </summary>
    [SerializeField]
    Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    [SerializeField]
    Vector3 pressed = new Vector3(0.9f, 0.9f, 0.9f);
    [SerializeField]
    float duration = 0.1f;
    [SerializeField]
    Color hoverColor;
    [SerializeField]
    Color pressedColor;
    [SerializeField]
    string audioClip;

    /// <summary>
    /// Resting scale read in Awake. Every target scale is computed from it, so repeated presses
    /// never compound.
    /// </summary>
    Vector3 mScale;
    TweenScale scaleTweener;
    TweenColor colorTweener;
    Image[] images;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnPress(true, eventData);
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        OnPress(false, eventData);
    }

    void Awake()
    {
        scaleTweener = GetComponent<TweenScale>();
        var img = GetComponent<Image>();
        mScale = transform.localScale;

        if (!scaleTweener)
        {
            scaleTweener = gameObject.AddComponent<TweenScale>();
        }
        scaleTweener.duration = duration;

        // Without an Image on this object, no colour tweening is set up and images stays null.
        if (!img)
            return;

        var colorfullImgs = GetComponentsInChildren<Image>().ToList().FindAll(x => x.GetComponent<TweenColor>() != null);
        // This object's Image is removed from the child list and placed first, so images[0] is
        // always its own Image.
        colorfullImgs.Remove(img);

        colorTweener = GetComponent<TweenColor>();
        if (colorTweener == null)
        {
            colorTweener = gameObject.AddComponent<TweenColor>();
        }
        colorTweener.duration = duration;
        images = new Image[1 + colorfullImgs.Count];
        images[0] = img;
        for (int i = 0; i < colorfullImgs.Count; i++)
        {
            images[i + 1] = colorfullImgs[i];
        }

        GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Normal);
        foreach (var i in images)
        {
            i.color = Color.white;
        }
    }

    void OnDisable()
    {
        if (scaleTweener)
        {
            scaleTweener.value = mScale;
            scaleTweener.enabled = false;
        }
        if (colorTweener)
        {
            colorTweener.enabled = false;
        }
    }

    void OnEnable()
    {
        if (images != null)
        {
            GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Normal);
            foreach (var i in images)
            {
                i.color = Color.white;
            }
        }
    }

    void OnPress(bool isPressed, PointerEventData eventData)
    {
        // True when this object is among the event's hovered objects. On release it chooses the
        // hover values if the pointer is still over the button, otherwise the resting ones.
        var isHovered = eventData.hovered.Find(g => g.Equals(gameObject)) != null;

        TweenScale.Begin(gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : (!isHovered) ? mScale : Vector3.Scale(mScale, hover)).method =
            UITweener.Method.EaseInOut;

        if (isPressed && !string.IsNullOrEmpty(audioClip))
        {
            AudioController.Play(audioClip);
        }

        if (images != null)
        {
            for (int i = images.Length - 1; i >= 0; --i)
            {
                var img = images[i];
                if (img == null)
                {
                    continue;
                }
                // An image that is still white is switched to additive mode and set to black
                // first, so its colour tween starts from black.
                if (img && img.color == Color.white)
                {
                    GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Additive);
                    img.color = Color.black;
                }

                TweenColor.Begin(img.gameObject, duration, isPressed ?
                    pressedColor :
                    !isHovered ? Color.black : hoverColor);
            }
        }
        
        if (!colorTweener)
            return;
        // Finish callbacks are cleared on every press, so only the latest release restores the
        // images to normal mode and white.
        colorTweener.onFinished.Clear();
        if (!isPressed)
        {
            colorTweener.onFinished.Add(new EventDelegate(() =>
            {
                if (images == null)
                    return;

                GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Normal);
                for (int i = images.Length - 1; i >= 0; --i)
                {
                    var img = images[i];
                    if (img == null)
                    {
                        continue;
                    }
                    img.color = Color.white;
                }
            }));
        }
    }

    public void OnHover(bool isOver, PointerEventData eventData)
    {
        // Ignored while a press is in progress, so hover never overrides the pressed scale.
        if (eventData.pointerPress != null)
            return;

        TweenScale.Begin(gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale).method =
            UITweener.Method.EaseInOut;
    }
}
