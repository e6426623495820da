/*
 * Plays a named animation on every child Animator, either on all of them in the same frame or one
 * after another through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class ChangeAnimation : MonoBehaviour
{

    private void ChangeAnimalAnimationsWithDelay(string animationName)
    {
        StopCoroutine(Change(animationName));
        
        StartCoroutine(Change(animationName));
        
    }
    private void ChangeAnimalAnimations(string animationName)
    {
        StopCoroutine(Change(animationName));
        var animList = GetComponentsInChildren<Animator>();

        foreach (Animator anim in animList)
        {
            anim.Play(animationName);
        }
    }

    IEnumerator Change(string animationName)
    {
        foreach (Animator animator in this.GetComponentsInChildren<Animator>())
        {
            animator.Play(animationName);
            
            // Staggers the children, so with three animators the last one starts about 0.6 seconds
            // after the first.
            yield return new WaitForSeconds(0.3f);

        }
    }

}
