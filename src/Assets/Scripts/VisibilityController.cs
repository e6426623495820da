using UnityEngine;

/// <summary>
/// Keeps all specific objects hidden till camera sees this object (this component on the same object as mesh renderer).
/// </summary>
public class VisibilityController : MonoBehaviour
{
    /// <summary>
    /// Turns on/off when becomes Visible/Invisible.
    /// </summary>
    public GameObject[] Objects = new GameObject[0];

    /// <summary>
    /// Unity calls this only for a renderer on this same object, and any camera counts, including
    /// the editor scene view.
    /// </summary>
    private void OnBecameVisible()
    {
        Debug.Log("Visible");
        for (int i = Objects.Length - 1; i >= 0; i--)
        {
            Objects[i].SetActive(true);
        }
    }

    private void OnBecameInvisible()
    {
        Debug.Log("Invisible");
        // Hides every listed object as soon as no camera sees the renderer.
        for (int i = Objects.Length - 1; i >= 0; i--)
        {
            Objects[i].SetActive(false);
        }
    }
}
