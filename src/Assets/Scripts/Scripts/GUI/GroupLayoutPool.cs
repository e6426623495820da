/*
 * Pools layout children cloned from a template, so lists can be refilled without destroying
 * objects. getElement returns the element at an index and grows the pool as needed. Clear hides
 * all elements so they can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    public class GroupLayoutPool : MonoBehaviour
    {
        [SerializeField]
        private Transform prefab;

        private readonly List<Transform> elements = new List<Transform>();

        void Awake()
        {
            // Without an assigned template, the first child is used. A template that sits inside
            // the group is hidden so it never shows as an entry.
            if (prefab == null && transform.childCount > 0)
                prefab = transform.GetChild(0);
            if (prefab != null && prefab.parent == transform)
                prefab.gameObject.SetActive(false);
        }

        public Transform getElement(int index, bool create = true, bool active = true)
        {
            // Handles calls that arrive before this object's Awake has run.
            if (prefab == null)
                Awake();
            // When create is false, an existing but hidden element counts as absent, so the caller
            // gets null.
            if (index >= elements.Count || !elements[index].gameObject.activeSelf)
            {
                if (!create)
                    return null;
                while (index >= elements.Count)
                {
                    Transform element = Instantiate(prefab, transform, false);
                    element.localScale = Vector3.one;
                    elements.Add(element);
                }
            }
            elements[index].gameObject.SetActive(active);
            return elements[index];
        }

        public void Clear()
        {
            foreach (Transform element in elements)
                element.gameObject.SetActive(false);
        }
    }
}
