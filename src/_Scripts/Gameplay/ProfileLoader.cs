/*
 * After a successful social login, asks for the uploaded profile and offers a preview when it is
 * newer, has a higher level, or the local profile is new. Previewing saves the local profile, then
 * blocks further saves through the CanSave hook while the cloud profile loads. If loading fails,
 * the hooks are removed, Load is called with null and an error dialog follows after 3 s. Five
 * seconds after a successful load, the player can replace the profile (hooks removed, then saved),
 * cancel (the same null Load), or be asked again in 15 s.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.Events;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;

public class ProfileLoader : MonoBehaviour
{
	public StringLocale DialogTitle = "Cloud Save";

	[Header("Server check")]
	[Tooltip("Сообщение, показываемое когда на сервере найден более новый профиль. {0} - уровень игрока в профиле, {1} - Дата загрузки профиля")]
	public StringLocale LoadMessage = "There is a newer savegame in the Cloud.\n<color=#FFC923FF>Level {0}, {1}</color>\nDo you wish to preview it? Loading may take some time.";
	public StringLocale LoadConfirm = "Preview", LoadRefuse = "Cancel";
	public StringLocale LoadFailedMessage = "Failed to load profile. Try again later by reconnecting to Facebook.";
	public StringLocale LoadFailedOK = "OK.";

	[Header("Pereview Mode")]
	public StringLocale PreviewModeMessage = "Profile loaded in <color=#FFC923FF>Preview Mode</color>. Do you want to replace your current savegame with this profile?";
	public StringLocale PreviewModeReplace = "Replace", PreviewModeAskLater = "Wait", PreviewModeCancel = "Cancel";
	int levelOnServer;

	void Awake()
	{
		SocialManager.OnLogin += ReturnProfileInfo;
	}

	void ReturnProfileInfo(bool _b)
	{
		if (_b)
			Player.Current.CheckUploadedProfile(CheckProfileTime);
	}

	void CheckProfileTime(Player.CloudInfo _info)
	{
        if (_info == null)
            return;

		// Any one condition is enough. The server level is kept for the level fix applied in
		// OnLoaded.
		if (Player.Current.IsNewProfile || _info.SaveTime > Player.Current.LastSave || _info.Level > Player.Current.level)
		{
			levelOnServer = _info.Level;
			// {0} receives the server profile's level and {1} its save time in general date
			// format.
			UIDialog.ShowQueued((string)DialogTitle, string.Format((string)LoadMessage, _info.Level, _info.SaveTime.ToString("g")),
				new UIDialog.ButtonInfo((string)LoadConfirm, DoLoad, UIDialog.ButtonType.Blue)
				, new UIDialog.ButtonInfo((string)LoadRefuse, null, UIDialog.ButtonType.Red)
				);
		}
	}

	void DoLoad()
	{
		Player.Current.StartCoroutine(loadingRoutine());
	}

	IEnumerator loadingRoutine()
	{
		// Saving must happen before Subscribe, since afterwards DisabeSaves refuses every save.
		Player.Current.Save(false);
		Subscribe();
		yield return Player.Current.Load(Player.Current.UserId);
		// A failed load goes through the same null Load that the Cancel choice uses.
		if (!Player.Current.Loaded)
		{
			Unsubscribe();
			Player.Current.Load(null);
			Player.Current.CallTimeout(() =>
			{
				UIDialog.ShowQueued((string)DialogTitle, (string)LoadFailedMessage, new UIDialog.ButtonInfo((string)LoadFailedOK, null));
			}, 3f);
			yield break;
		}
		yield return new WaitForSeconds(5f);
		ShowReplaceDialog();
	}

	void ShowReplaceDialog()
	{
		UIDialog.Show((string)DialogTitle, (string)PreviewModeMessage
			, new UIDialog.ButtonInfo((string)PreviewModeReplace, DoReplace, UIDialog.ButtonType.Blue)
			, new UIDialog.ButtonInfo((string)PreviewModeAskLater, RemindLater, UIDialog.ButtonType.Default, true)
			, new UIDialog.ButtonInfo((string)PreviewModeCancel, DoRevert, UIDialog.ButtonType.Red)
			);
	}

	void DoRevert()
	{
		Unsubscribe();
		Player.Current.Load(null);
	}

	void RemindLater()
	{
		// Each "Wait" press schedules exactly one more appearance of the dialog after 15 s.
		Player.Current.CallTimeout(ShowReplaceDialog, 15f);
	}

	void DoReplace()
	{
		// Handlers are removed before saving, so the veto no longer blocks this save.
		Unsubscribe();
		Player.Current.Save(false);
	}

	void Subscribe()
	{
		Player.CanSave += DisabeSaves;
		Player.OnLoaded += OnLoaded;
	}

	void Unsubscribe()
	{
		Player.CanSave -= DisabeSaves;
		Player.OnLoaded -= OnLoaded;
	}

	void OnLoaded(Player _player, bool _b)
	{
		// A load event for any player other than the current one removes both handlers.
		if (!_player.IsCurrent())
		{
			Unsubscribe();
			return;
		}
		// A loaded profile still at level 1 takes the level reported by the server.
		if (_player.level < levelOnServer && _player.level == 1)
			_player.level = levelOnServer;
	}

	/// <summary>
	/// While subscribed, this vetoes every save, so the previewed profile cannot overwrite the
	/// stored one.
	/// </summary>
	static void DisabeSaves(ref bool _canSave)
	{
		_canSave = false;
	}
}
