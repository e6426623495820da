/*
 * Singleton that flies pooled resource icons from a source object to a target position on screen.
 * Awake prefills a pool of inactive icons under this transform. DelayedDrop launches icons spread
 * over time, taking each from the pool, and DropAnimation moves one icon along a scattered,
 * spinning path, then deactivates it so the pool can reuse it and fires the target's drop trigger.
 * ShowDropText spawns a separate "+N" text. Icons are UI objects, so world-space sources are
 * converted to screen points first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.GUI
{
    public class ResourceDropController : MonoBehaviour
    {
        public DropResource dropResourcePrefab;
        public DropText dropTextPrefab;
        public AnimationCurve trajectoryCurve;

        /// <summary>
        /// Set only by the first instance to wake; later instances leave it and build no pool.
        /// </summary>
        public static ResourceDropController Instance { get; private set; }

        private List<DropResource> dropPool;

        /// <summary>
        /// Number of icons created up front; the pool still grows past this when every icon is in
        /// flight.
        /// </summary>
        private const byte MAX_DROP_COUNT = 50;
        /// <summary>
        /// Icons launched per second by DelayedDrop, so 50 icons are spread over 2 seconds.
        /// </summary>
        private const byte DROP_SPEED = 25;
        private const float POSITION_DISPERSION = 50f;
        private const float ROTATION_DISPERSION = 720f;
        private const float DROP_ANIMATION_DURATION = 1.5f;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                dropPool = new List<DropResource>();
                for (int i = 0; i < MAX_DROP_COUNT; i++)
                {
                    AddNewToPool(false);
                }
            }
        }

        public void Drop(int itemId, int count, GameObject gameObject, IDropTarget dropTarget)
        {
        }

        private void AddNewToPool(bool setActive)
        {
            DropResource resource = Instantiate(dropResourcePrefab);
            resource.gameObject.SetActive(setActive);
            resource.gameObject.transform.SetParent(transform, false);
            dropPool.Add(resource);
        }

        /// <summary>
        /// Returns the first inactive icon after activating it; an icon becomes free again only
        /// when DropAnimation deactivates it. If all are active, one more is created active and
        /// appended, so the returned element is the last one.
        /// </summary>
        private DropResource GetDropFromPool()
        {
            for (int i = 0; i < dropPool.Count; i++)
            {
                if (!dropPool[i].gameObject.activeSelf)
                {
                    dropPool[i].gameObject.SetActive(true);
                    return dropPool[i];
                }
            }
            AddNewToPool(true);
            return dropPool[dropPool.Count - 1];
        }

        /// <summary>
        /// Вспышка текста при любом начислении (т.е. также при добавлении опыта)
        /// </summary>
        private void ShowDropText(int dropCount, GameObject go)
        {
            DropText dropText1 = DropText.Instantiate(dropTextPrefab);
            // Layer 5 is Unity's built-in UI layer: text for UI sources goes under the source's
            // parent, text for other sources goes under this controller.
            dropText1.transform.SetParent(go.layer == 5 ? go.transform.parent : transform);
            dropText1.Initialize(string.Format("+{0}", dropCount.ToString()), go);
        }

        IEnumerator DelayedDrop(int dropCount, GameObject go, Vector3 endPosition, Sprite sprite, IDropTarget targetSlider)
        {
            // The world position is captured once, but for non-UI sources it is converted to a
            // screen point for each launched icon, so camera movement during the drop shifts later
            // launch points.
            Vector3 wordPosition = go.transform.position;
            bool isUIObject = go.layer == 5;
            float dropProgress = 0;
            // Duration scales with count. A dropCount of 0 gives duration 0 and an infinite
            // progress step, so the loop ends after one frame with nothing launched.
            float duration = dropCount / (float)DROP_SPEED;
            int lastDropCount = 0;


            while (dropProgress <= 1)
            {
                dropProgress += Time.deltaTime / duration;
                // Running total that should have been launched by now; Lerp clamps progress to 1,
                // so the total tops out at dropCount. Example: 50 icons at progress 0.3 gives 15,
                // and the loop below launches only 15 minus those already sent.
                int needToDropTotalAtCurrent = (int)Mathf.Lerp(0, dropCount, dropProgress);

                for (int i = 0; i < needToDropTotalAtCurrent - lastDropCount; i++)
                {
                    Vector3 startPosition = isUIObject ? wordPosition : Camera.main.WorldToScreenPoint(wordPosition);
                    DropResource dr = GetDropFromPool();
                    dr.image.sprite = sprite;
                    dr.image.SetNativeSize();
                    StartCoroutine(DropAnimation(dr, startPosition, endPosition, targetSlider));
                }
                yield return new WaitForEndOfFrame();
                lastDropCount = needToDropTotalAtCurrent;
            }
        }

        IEnumerator DropAnimation(DropResource drop, Vector3 startPos, Vector3 targetPos, IDropTarget dropTarget)
        {
            float progress = 0;
            // Random amplitude in -50..50 is applied equally to x and y, so each icon bows off the
            // straight line along a diagonal, and trajectoryCurve shapes how that offset changes
            // over the flight.
            float dispersMult = Random.Range(-POSITION_DISPERSION, POSITION_DISPERSION);
            // Random spin speed in degrees per second, up to 720 in either direction.
            float rotationDirection = Random.Range(-ROTATION_DISPERSION, ROTATION_DISPERSION);
            while (progress <= 1)
            {
                progress += Time.deltaTime / DROP_ANIMATION_DURATION;
                float dispersion = trajectoryCurve.Evaluate(progress) * dispersMult;

                drop.transform.position = Vector3.Lerp(startPos, targetPos, progress) + new Vector3(dispersion, dispersion, 0);
                drop.transform.Rotate(Vector3.forward, Time.deltaTime * rotationDirection);
                yield return new WaitForEndOfFrame();
            }
            // Deactivating hands the icon back to the pool; the target's trigger fires only if it
            // returns an animator.
            drop.gameObject.SetActive(false);
            Animator targetAnimator = dropTarget.GetAnimator();
            if (targetAnimator != null)
            {
                targetAnimator.SetTrigger(dropTarget.GetAnimatorDropTriggerName());
            }

        }
    }
}
