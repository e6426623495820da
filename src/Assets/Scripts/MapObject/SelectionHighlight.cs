/*
 * Draws one selection rectangle on the ground. ShowHighlight puts it at the centre's x and z at a
 * fixed small height and scales it, with size.x along x and size.y along z. Hide turns it off.
 */
using UnityEngine;

public class SelectionHighlight : MonoBehaviour
{
    public static SelectionHighlight instance;

    [SerializeField] private Transform highlight;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void ShowHighlight(Vector3 _centre, Vector2 _size)
    {
        highlight.position = new Vector3(_centre.x, 0.05f, _centre.z);
        highlight.localScale = new Vector3(_size.x, 1f, _size.y);
        highlight.gameObject.SetActive(true);
    }

    public void Hide()
    {
        highlight.gameObject.SetActive(false);
    }
}
