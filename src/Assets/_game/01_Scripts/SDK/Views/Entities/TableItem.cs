/*
 * One icon slot of an item table: a sprite that shows a production, plus a trigger box sized to it
 * when clickable. The owning ItemTableController assigns Drop and calls Set or Reset. Set swaps
 * the sprite and shows or hides the object; with auto-scaling on, it also fits the sprite's
 * largest side to a fixed size. Taps raise the static OnClick event, and TryClaim asks the owner's
 * job-queue data to claim the shown drop for the current player. During play it hooks the camera's
 * entity-click lookup so that a long press on the icon resolves to the owner.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent (typeof (SpriteRenderer))]
[ExecuteInEditMode]
public class TableItem : MonoBehaviour, IClickable {
	public static event Action<TableItem> OnClick;

	public ItemTableController
		Owner;

	private const float targetScale = 0.4f;
	private const float targetSize = 128f;

	[SerializeField]
	[HideInInspector]
	private bool isClickable;

	public EntityProduction Drop;

	[SerializeField]
	[HideInInspector]
	private SpriteRenderer sprite;

	private BoxCollider collider;

	[SerializeField]
	[HideInInspector]
	private bool autoScale = true;

	public bool IsClickable {
		get { return isClickable; }
		set {
			isClickable = value;

			collider = GetComponent <BoxCollider> ();

			if ( isClickable ) {
				if ( collider == null ) {
					collider = gameObject.AddComponent <BoxCollider> ();
				}

				collider.isTrigger = true;

				if ( sprite != null ) {
					Set (sprite.sprite, true);
				}
			}
			else if ( collider != null ) {
				// DestroyImmediate removes the collider at once and also works in edit mode, where
				// this component runs.
				DestroyImmediate (collider);
				collider = null;
			}
		}
	}

	public bool AutoScale {
		get { return autoScale; }
		set {
			autoScale = value;

			if ( sprite != null ) {
				Set (sprite.sprite, false);
			}
		}
	}

	private void Awake () {
		collider = GetComponent <BoxCollider> ();
	}

	private void OnEnable () {
		if ( Application.isPlaying ) {
			GameCamera.OnClickEntity += Entity;
		}
	}

	private void OnDisable () {
		if ( Application.isPlaying && GameCamera.instance != null ) {
			GameCamera.OnClickEntity -= Entity;
		}
	}

	private Transform Entity (Transform _target, bool _isLongPress) {
		if ( ! _isLongPress ) {
			return _target;
		}

		// A long press on this icon is redirected to the owner's transform; short presses and
		// other targets pass through unchanged.
		return _target == transform ? Owner.transform : _target;
	}

	public void Reset () {
		Drop = null;

		// Refreshes the cached renderer that Set reads.
		sprite = GetComponent <SpriteRenderer> ();
		gameObject.SetActive (false);
	}

	public void Set (EntityDrop _drop)
	{
		Set (_drop, _drop.AsItem != null ? _drop.AsItem.icon : null);
	}

	public void Set (EntityDrop _drop, Sprite _sprite)
	{
		Set (_sprite, true);

		Drop = _drop;
	}

	public void Set (Sprite _sprite, bool _resetDrop = true)
	{
		if ( _resetDrop ) {
			Drop = null;
		}

		// A null sprite hides the icon and ends the call here.
		gameObject.SetActive (_sprite != null);

		if ( _sprite == null ) {
			return;
		}

		// An unchanged sprite skips rescaling and collider sizing.
		if ( sprite.sprite == _sprite ) {
			return;
		}

		sprite.sprite = _sprite;

		float scale;

		if ( autoScale ) {
			Vector2 spriteSize = SpriteTools.Size (sprite.sprite);
			float spriteBorder = Mathf.Max (spriteSize.x, spriteSize.y);

			// The largest side is fitted to targetSize at targetScale: a sprite whose largest size
			// is 256 gets 0.4*128/256 = 0.2.
			scale = targetScale * (targetSize / spriteBorder);

			transform.localScale = new Vector3 (scale, scale, scale);
		}
		else {
			scale = transform.localScale.x;
		}

		if ( isClickable && autoScale ) {
			// The collider is in local space, so dividing by the scale keeps its world size fixed:
			// at scale 0.2, halfSize is 2.5, giving a 0.5 by 0.5 world box.
			float halfSize = 0.5f / scale;

			collider.size = new Vector3 (halfSize, halfSize, 2 * halfSize);
			collider.center = new Vector3 (0, 0, -halfSize);
		}
	}

	public void OnTap () {
		OnClick.Execute (this);
	}

	public bool TryClaim () {
		EntityDrop drop = Drop as EntityDrop;

		if ( drop == null ) {
			return false;
		}
		
		Player player = Owner.View.Entity.Player;
		
		// Only the current player may claim.
		if ( !player.IsCurrent () ) {
			return false;
		}

		// Drop is cleared before claiming and restored if ClaimDrop refuses, so the icon keeps its
		// drop when the claim fails.
		Drop = null;

		if ( Owner.Data.ClaimDrop (drop, Owner.SplitDrop) ) {
			return true;
		}

		Drop = drop;
		return false;
	}
}
