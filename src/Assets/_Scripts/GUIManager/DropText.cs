/*
 * Shows a floating text label pinned to a target object and reuses labels through a static pool.
 * Instantiate pops a pooled label and re-enables its text, or creates one from the prefab when the
 * pool is empty or holds a destroyed object. Destroy hides the text and pushes the label back.
 * Initialize sets the text, the anchor and a random offset of up to 20 units per axis, and
 * LateUpdate keeps labels over non-UI anchors in screen space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class DropText : MonoBehaviour
    {
        [SerializeField]private Text dropText;

        private GameObject anchorGameObject;

        private Vector3 randomOffset;

        private const float RANDOM_OFFSET = 20f;

        private static Stack<DropText> dropTextPool;

        public static DropText Instantiate(DropText dropTextPrefab)
        {
            if (dropTextPool == null || dropTextPool.Count == 0) {
                return Instantiate<DropText>(dropTextPrefab);
            }

            var pooled = dropTextPool.Pop();
            // A pooled label may have been destroyed by Unity, and Unity's null comparison catches
            // that case.
            if (pooled == null) {
                return Instantiate<DropText>(dropTextPrefab);
            }

            pooled.dropText.gameObject.SetActive(true);
            return pooled;
        }

        public void Initialize(string text, GameObject go) {

            if (go != null) {

                dropText.text = text;
                anchorGameObject = go;
                randomOffset = new Vector3(UnityEngine.Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), UnityEngine.Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), 0);

                // Layer 5 is Unity's UI layer: such anchors get a fixed local offset, while others
                // are followed each frame in LateUpdate.
                if (anchorGameObject.layer == 5)
                {
                    transform.localPosition = randomOffset;
                }

            } else {
                // A null anchor sends the label straight back to the pool.
                Destroy();
            }
        }

        public void Destroy() {
            if (dropTextPool == null) {
                dropTextPool = new Stack<DropText>();
            }

            // Only the child text is hidden; the label's own object stays active.
            dropText.gameObject.SetActive(false);
            dropTextPool.Push(this);
        }
        
        private void LateUpdate() {
            if (anchorGameObject != null && anchorGameObject.layer != 5)
            {
                transform.position = randomOffset + Camera.main.WorldToScreenPoint(anchorGameObject.transform.position);
            }
        }
    }
}
