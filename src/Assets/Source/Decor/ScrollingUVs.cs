/*
 * Scrolls a texture on one of the renderer's materials while the object is on screen. Becoming
 * visible restarts a coroutine that moves the UV offset by uvAnimationRate per second after each
 * frame. Becoming invisible stops it.
 */
using System.Collections;
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    public int materialIndex = 0;
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;
    Renderer renderer;

    private void Awake()
    {
        renderer = GetComponent<Renderer>();
    }

    private void OnBecameVisible()
    {
        // Stopping by name first means a repeated visibility event never leaves two loops running.
        base.StopCoroutine("UpdateRoutine");
        base.StartCoroutine("UpdateRoutine");
    }

    private void OnBecameInvisible()
    {
        base.StopCoroutine("UpdateRoutine");
    }

    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            uvOffset += (uvAnimationRate * Time.deltaTime);
            // Once an axis passes 1 it is pulled back by 2, e.g. 1.05 becomes -0.95, which keeps
            // the offset bounded.
            if (uvOffset.x > 1.0f)
                uvOffset.x -= 2;
            if (uvOffset.y > 1.0f)
                uvOffset.y -= 2;

            renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }
}
