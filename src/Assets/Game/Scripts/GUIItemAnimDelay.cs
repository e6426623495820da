/*
 * Freezes every child animator on enable, waits one frame plus a delay based on the owning item's
 * index, then resumes them, so list entries animate in staggered.
 */
using UnityEngine;

public sealed class GUIItemAnimDelay : MonoBehaviour
{
    public GUIItem Owner;
    public Animator[] Animators;
    private void Reset()
    {
        Owner = GetComponentInParent<GUIItem>();
        Animators = GetComponentsInChildren<Animator>(true);
    }
    void OnEnable()
    {
        StartCoroutine(AnimDelay());
    }
    System.Collections.IEnumerator AnimDelay()
    {
        for (int i = Animators.Length - 1; i >= 0; i--)
            Animators[i].speed = 0f;
        yield return null;
        // Index is read only after the one-frame wait, because GUIList.GetItem assigns it after
        // activating the item.
        yield return new WaitForSeconds(GetDelayForIndex(Owner.index));
        for (int i = Animators.Length - 1; i >= 0; i--)
            Animators[i].speed = 1f;
    }
    public static float GetDelayForIndex(int _index)
    {
        // Equals 0.12i − 0.01i²; index 3 gives 0.36 − 0.09 = 0.27 s, and the delay peaks at index
        // 6 (0.36 s).
        return 0.12f * _index - (0.02f * _index * _index) / 2;
    }
}
