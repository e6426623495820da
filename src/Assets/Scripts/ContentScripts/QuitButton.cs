/*
 * Unity UI button whose pointer click calls QuitWindow.Show with the quit option enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuitButton : UnityEngine.UI.Button
{
	public GameObject window;
	public override void OnPointerClick(PointerEventData eventData)
	{
		QuitWindow.Show(true);
	}

}
