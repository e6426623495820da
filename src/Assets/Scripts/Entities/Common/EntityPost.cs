/*
 * Shows a letter bubble over the post while the player holds letters and at least one friend can
 * still be sent one. After the post is built, letters are raised to a bonus count once per day.
 * The bubble refreshes on view enable, when the letters item changes, and whenever any building
 * finishes. The daily flag is saved and is cleared when the date changes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityPost : EntityBase {
	private bool isAdded;
	/// <summary>
	/// If letters are below this, they are set to it, e.g. 1 becomes 3.
	/// </summary>
	private int bonusLetterCount = 3;

	protected override void OnViewEnable() {
		base.OnViewEnable();

		RefershBubble();
		Player.Items.ItemUpdatedEventEnd += Items_ItemUpdatedEventEnd;
		EntityBuilder.OnGlobalBuilt += EntityBuilder_OnGlobalBuilt;
	}

	protected override void OnViewDisable() {
		base.OnViewDisable();
		Player.Items.ItemUpdatedEventEnd -= Items_ItemUpdatedEventEnd;
		EntityBuilder.OnGlobalBuilt -= EntityBuilder_OnGlobalBuilt;
	}

	private void EntityBuilder_OnGlobalBuilt(EntityBase entityBase, bool isSuccess) {
		if (FireBaseSettings.Instance.PostIsBuilt) {
			RefreshBonusLetters();
			RefershBubble();
		}
	}

	private void Items_ItemUpdatedEventEnd(int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime) {
		if (Player.Items.Letters.id == pId) {
			RefershBubble();
		}
	}

	/// <summary>
	/// A bot friend counts as sendable when the bot has no gift. Other friends are checked only
	/// when logged into Facebook, and count when no gift with the player's post tag is found. The
	/// loop stops at the first sendable friend.
	/// </summary>
	public void RefershBubble() {
		Item item = Player.Items.Letters;
		bool hasGift = (int) item.Count > 0;
        
		if (hasGift) {
			bool hasSendLetter = false;
			foreach(SocialManager.SocialData friend in SocialManager.friends) {
				if(friend == null) { continue; }
				if (friend.isBot) {
					hasSendLetter = !FireBaseSettings.Instance.BotHasGift;
				}
				else if(SocialManager.facebookLoggedIn) {
					hasSendLetter = friend.FindGift(Mimenia.SDK.Networking.UsersMediator.GetPostTag(SocialManager.player.FaceBookID)) == null;
				}
				if (hasSendLetter) { break; }
			}

			hasGift = hasSendLetter;
		} 

		if ( ! hasGift ) {
			Bubbles.Hide(BubbleNode, "ind");
		} else {
			// A bubble that already exists is left as is rather than shown again.
			if (BubbleNode != null && BubbleNode.childCount > 0) {return;}
			// The bubble sits at 1.3 times the object's map height.
			Bubbles.ShowCustom(BubbleNode, "ind", new Vector3(0, GetData<ComponentMapObjectData>().MapSize.y, 0) * 1.3f, 2, Bubbles.BIcon(item.Data.icon));
		}
	}

	public void RefreshBonusLetters() {
		if (FireBaseSettings.Instance.PostIsBuilt && !isAdded && Player.Current.Items.Letters.Count < bonusLetterCount) {
			Player.Current.Items.Letters.Count = bonusLetterCount;
			isAdded = true;
		}
	}

	public override JsonObject Serialize() {
		JsonObject data = base.Serialize();
		// Clearing the flag on a date change lets the bonus be granted again.
		if (Player.Current.IsDateChangedNow) {
			isAdded = false;
		}
		data["cl"] = isAdded;
		return data;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);

		// A saved flag from an earlier date is ignored, so the top-up can run again right after
		// loading.
		isAdded = !Player.Current.IsDateChanged && JSONHelper.Get(_data, "cl", false);
		RefreshBonusLetters();
	}
}
