/*
 * A pooled scroll-list entry that holds bound data and is told when it is shown or hidden.
 */
using UnityEngine;

public interface IPooledScrollPanelItem
{
    object Data { get; set; }
    void OnShow();
    void OnHide();
    GameObject gameObject { get; }
    Transform transform { get; }
}
