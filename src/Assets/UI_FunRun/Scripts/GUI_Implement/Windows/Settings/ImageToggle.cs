/*
 * Setting Active stores the flag and shows the active or passive sprite. The initial true value
 * does not touch the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.GUI;

public class ImageToggle : MonoBehaviour {

	[SerializeField]
	private Sprite activeSprite;
	[SerializeField]
	private Sprite passiveSprite;
	[SerializeField]
	private Image image;

	private bool _isCheced = true;
	public bool Active
	{
		get { return _isCheced; }
		set {
			_isCheced = value;
			image.sprite = value ? activeSprite : passiveSprite;
		}
	}
}
