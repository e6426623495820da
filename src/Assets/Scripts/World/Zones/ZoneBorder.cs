/*
 * Switches the trans object on and off together with this component.
 */
using UnityEngine;

public class ZoneBorder : MonoBehaviour
{
	[SerializeField, HideInInspector]
	private Transform trans;

	private void OnEnable()
	{
		trans.gameObject.SetActive(true);
	}

	private void OnDisable()
	{
		trans.gameObject.SetActive(false);
	}
}
