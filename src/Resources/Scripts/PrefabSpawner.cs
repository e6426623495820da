/*
 * Instantiates Prefab once in Awake as a child of this object, at Position in local space with
 * unit scale, and activates it. The prefab's rotation is kept unless KeepPrefabRotation is false,
 * which resets it to identity.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public GameObject Prefab;
    public Vector3 Position = Vector3.zero;
    public bool KeepPrefabRotation = true;

    private GameObject instance;

    void Awake()
    {
        if (instance != null)
            return;

        var _instance = Instantiate(Prefab);
        var _tr = _instance.transform;
        _tr.SetParent(transform, true);
        _tr.localPosition = Position;
        _tr.localScale = Vector3.one;
        if (!KeepPrefabRotation)
        {
            _tr.localRotation = Quaternion.identity;
        }
        _instance.gameObject.SetActive(true);
        instance = _instance;
    }
}
