/*
 * Activates only the object group matching Mode: ModeObjects holds one array of objects per mode,
 * and setting Mode to a new value runs Refresh, which enables the selected group's objects and
 * disables those of every other group.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityModeSwitcher : MonoBehaviour {
    [SerializeField]
    [Candlelight.PropertyBackingField("Mode")]
    private int mode;

    public int Mode {
        get { return mode; } set {
            int prev = mode;
            mode = value;
            
            if (prev != value) {
                Refresh();
            }
        }
    }
    
    [Serializable]
    public class ObjectArray {
        public GameObject[] Objects = new GameObject[] { };

        public GameObject this[int _i] {
            get => Objects[_i];
            set => Objects[_i] = value;
        }
    }
    
    [SerializeField]
    public ObjectArray[] ModeObjects = new ObjectArray[] { };

    public void Refresh() {
        // An out-of-range mode logs a warning and leaves every object as it is.
        if (Mode >= ModeObjects.Length || Mode < 0) {
            Debug.LogWarning($"Mode {Mode} is not specified.");
            return;
        }

        for (int j = ModeObjects.Length - 1; j >= 0; j--) {
            for (int i = ModeObjects[j].Objects.Length - 1; i >= 0; i--) {
                GameObject o = ModeObjects[j][i];
                if (o != null) {
                    o.SetActive(j == Mode);
                }
            }
        }
    }
}
