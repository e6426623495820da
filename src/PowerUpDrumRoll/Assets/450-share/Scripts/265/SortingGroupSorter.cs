/*
 * On every LateUpdate, sets each child SortingGroup's order from its z, so larger z draws behind:
 * z 1.5 gives order -150.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SortingGroupSorter : MonoBehaviour
{
    void LateUpdate()
    {
        foreach (SortingGroup group in GetComponentsInChildren<SortingGroup>())
            group.sortingOrder = -(int)(group.transform.position.z * 100f);
    }
}
