/*
 * Empty marker component; it adds no data or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class BubbleNode : MonoBehaviour
{    
}
