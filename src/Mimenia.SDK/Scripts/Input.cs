/*
 * Passes mouse position and button state straight through from UnityEngine.Input, so game code
 * reads the pointer in one place.
 */
using UnityEngine;

namespace Mimenia.SDK
{
    // the pointer, as the game reads it
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return UnityEngine.Input.mousePosition; }
        }

        public static bool GetMouseButton(int _button)
        {
            return UnityEngine.Input.GetMouseButton(_button);
        }
    }
}
