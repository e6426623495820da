/*
 * Button that, after the base pointer-up handling, opens the Tapjoy offerwall through
 * TapjoyMimenia.ShowOffers.
 */
using UnityEngine;
using Mimenia.SDK.Plugins;

public class TapJoyButton : EnhancedButton {

	public override void OnPointerUp (UnityEngine.EventSystems.PointerEventData eventData)
	{
		base.OnPointerUp (eventData);
		TapjoyMimenia.ShowOffers ();
	}
}
