/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class EntityRoulette : MonoBehaviour
{
	void Start () {
	
	}
	
	void Update () {
	
	}
}
