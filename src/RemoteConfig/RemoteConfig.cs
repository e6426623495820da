/*
 * Holds a static group ID string, which stays empty until something assigns it.
 */
using UnityEngine;

namespace Mimenia.SDK
{
    public class RemoteConfig : MonoBehaviour
    {
        public static string groupID = string.Empty;
    }
}
