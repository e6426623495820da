/*
 * Keeps one scene-wide highlight marker: ShowHighlight moves it onto an area's position and turns
 * it on, and HideHighlight turns it off.
 */
using UnityEngine;

public class AreaHighlight : MonoBehaviour
{
    public static AreaHighlight instance;

    [SerializeField] private Transform highlight;

    void Awake()
    {
        instance = this;
    }

    public void ShowHighlight(Area _area)
    {
        highlight.position = _area.transform.position;
        highlight.gameObject.SetActive(true);
    }

    public void HideHighlight()
    {
        highlight.gameObject.SetActive(false);
    }
}
