/*
 * Text bubble with an icon and two modes. Set shows a bonus percentage and hides when the camera
 * drag ends. SetReciept shows a "-count" cost and hides when a recipe drag ends. Each mode moves
 * the panel and drops the other mode's event handler.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ItemBubble : TextBubble
{
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Transform panesTransform;

    [SerializeField]
    [FormerlySerializedAs("animation")]
    private Animation anim;

    internal void Set(float bonus, Sprite sprite)
    {
        icon.sprite = sprite;
        Set(bonus);
        panesTransform.localPosition = new Vector3(-1.5f, 0f, 0f);
        // Leaves recipe mode so a later recipe drag does not hide this bonus bubble.
        UIEventManager.onReciepeDragEnd -= OnReciepeDragEnd;
    }

    private void OnEnable()
    {
        // Subscribed on every enable, whatever the mode; SetReciept removes it again.
        GameCamera.instance.onDragEnd += OnDragEnd;
    }

    private void OnDisable()
    {
        GameCamera.instance.onDragEnd -= OnDragEnd;
    }

    private void OnDragEnd()
    {
        // One-shot: the handler detaches itself before hiding.
        GameCamera.instance.onDragEnd -= OnDragEnd;
        var obj = transform.parent != null ? transform.parent.parent : null;
        if (obj != null)
        {
            // Hides by the parent's name under the grandparent.
            Bubbles.Hide(obj, transform.parent.name, 0f);
        }
    }

    public void SetReciept(int count, Sprite sprite)
    {
        panesTransform.localPosition = new Vector3(0f, 0.5f, 0f);
        GameCamera.instance.onDragEnd -= OnDragEnd;
        icon.sprite = sprite;
        Set("-" + count);
        UIEventManager.onReciepeDragEnd += OnReciepeDragEnd;
    }

    private void OnReciepeDragEnd()
    {
        UIEventManager.onReciepeDragEnd -= OnReciepeDragEnd;
        // The static event can outlive the component, so Unity's overloaded null check skips
        // bubbles already destroyed.
        if (this != null && transform.parent != null)
        {
            Bubbles.Hide(transform.parent.GetComponent<BubbleGroup>(), 0f);
        }
    }
}
