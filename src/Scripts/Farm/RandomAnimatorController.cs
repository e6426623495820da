/*
 * Every timeDelay seconds, crossfades the Animator instantly to a randomly chosen state whose name
 * is a number.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimatorController : MonoBehaviour
{
    [SerializeField]
    private Animator myAnimator;
    public float timeDelay = 8f;
    public int maxAnimCount = 5;

    private void StartRandomAnimation()
    {
        // The integer Random.Range excludes its upper bound, so with maxAnimCount 5 the states are
        // "1" to "4".
        int rand = Random.Range(1, maxAnimCount);
        myAnimator.CrossFade(rand.ToString(), 0f);
    }

    private IEnumerator UpdateAnimation()
    {
        while(true)
        {
            StartRandomAnimation();
            yield return new WaitForSeconds(timeDelay);
        }
    }

    private void Start()
    {
        StartCoroutine(UpdateAnimation());
    }
}
