/*
 * Holds an integer index kept out of the inspector.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour {
    [HideInInspector] public int index;
    

}
