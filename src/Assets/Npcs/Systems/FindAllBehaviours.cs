/*
 * On editor Reset, gathers this object's MonoBehaviours and clears their hideFlags, unhiding them.
 */
using UnityEngine;

public class FindAllBehaviours : MonoBehaviour
{
    public MonoBehaviour[] Existings;

    void Reset()
    {
        Existings = GetComponents<MonoBehaviour>();

        foreach (var m in Existings)
        {
            m.hideFlags = HideFlags.None;
        }
    }

}
