/*
 * Shows a friend's picture by passing the texture to a bubble image.
 */
using UnityEngine;

public class FriendIcon : MonoBehaviour
{
    [SerializeField]
    BubbleRawImage bubble;

    public void Init(Texture2D texture)
    {
        bubble.Init(texture);
    }
}
