/*
 * Shows an effect prefab when an EntityCollectable is collected, by handling the static
 * OnCollectAnimation event for as long as this component exists. OnCollect takes the first
 * Animations entry whose Data matches the collectable's ItemRequired and that has a prefab, and
 * returns that entry's Animation coroutine. If no entry matches, it returns null.
 */
using Mimenia.SDK.Entities;
using System.Collections;
using UnityEngine;

public class EntityCollectableAnimations : MonoBehaviour
{
    [System.Serializable]
    public class ItemAnimation
    {
        public ItemData Data;
        public GameObject Prefab;
    }

    public ItemAnimation[] Animations;

    void Awake()
    {
        EntityCollectable.OnCollectAnimation += OnCollect;
    }

    void OnDestroy()
    {
        EntityCollectable.OnCollectAnimation -= OnCollect;
    }

    IEnumerator OnCollect(EntityCollectable _entityCollectable)
    {
        // OnCollect has no yield, so it is not an iterator. Returning null means no animation.
        if(_entityCollectable == null) return null;

        foreach(var a in Animations)
        {
            if(a.Data == _entityCollectable.ItemRequired && a.Prefab != null)
            {
                return this.Animation(_entityCollectable, a.Prefab);
            }
        }

        return null;
    }

    IEnumerator Animation(EntityBase _owner, GameObject _prefab)
    {
        Transform trans = GameObject.Instantiate<GameObject>(_prefab).transform;
        // Moves the effect 0.25 units from the owner toward the camera.
        trans.position = _owner.ViewObjectWorldPosition - GameCamera.instance.transform.forward * 0.25f;
        trans.gameObject.SetActive(true);

        var map = _owner.GetData<ComponentMapObjectData>();
        // Passes this as the key, so IsClickableReset later releases the same hold.
        if(map != null) map.IsClickableSet(this, false);

        var scl = Vector3.one * 0.95f;
        // Nine scale keys alternate 1 and 0.95 over 2 seconds, which gives four dips.
        TweenScaleMulti.Begin(_owner.ViewGameObject, 2f, _owner.ViewObjectTransform.localScale, new Vector3[] { Vector3.one, scl, Vector3.one, scl, Vector3.one, scl, Vector3.one, scl, Vector3.one });
        yield return new WaitForSeconds(2f);

        if(map != null) map.IsClickableReset(this);
        TweenScaleMulti.Begin(trans.gameObject, 0.4f, trans.localScale, new Vector3[] { Vector3.one, Vector3.zero });
        // Destroying after 0.45 seconds lets the 0.4-second shrink finish first.
        GameObject.Destroy(trans.gameObject, 0.45f);
    }
}
