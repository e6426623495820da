/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

public class DebugHotkeys : MonoBehaviour {
}
