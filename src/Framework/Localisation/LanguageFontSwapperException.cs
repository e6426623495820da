/*
 * Component carrying one ThisObjectOnly flag and no logic of its own.
 */
using UnityEngine;

public class LanguageFontSwapperException : MonoBehaviour
{
    public bool ThisObjectOnly;
}
