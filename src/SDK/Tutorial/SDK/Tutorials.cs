/*
 * Tracks running Tutorial objects in a static list and counts, per SavegameKey, how often each has
 * begun. Counts are saved and loaded through Serialize and Deserialize. The static constructor
 * hooks Player.CanSave, so saving is vetoed while any non-weak tutorial runs. Before a player
 * load, running tutorials are broken with executeEvents off, which suppresses OnEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class Tutorials : PlayerStored {
	public static event Action<Tutorial, int> OnBegin;
	public static event Action<Tutorial, int> OnEnd;
	public static event Action OnUpdate;

	private static readonly List<Tutorial> Active = new List<Tutorial>();
	private readonly Dictionary<string, int> playCount = new Dictionary<string, int>();

	public const string NameShort = "tut";
	public const string NameFull = "Tutorials";

	public static Tutorials Current {
		get { return (Tutorials) (current ?? (current = (Mimenia.SDK.WeakReference<Tutorials>) Player.Current.GetComponent<Tutorials>())); }
	}

	private static Mimenia.SDK.WeakReference<Tutorials> current = null;
	private static bool executeEvents = true;

	static Tutorials() {
		Player.CanSave += PlayerOnCanSave;
	}

	/// <summary>
	/// The result is combined with AND, so other vetoes still hold. For example, one weak and one
	/// non-weak tutorial give false.
	/// </summary>
	private static void PlayerOnCanSave(ref bool _canSave) {
		bool canSave = true;
		for (int i = Active.Count - 1; i >= 0; --i) {
			if (Active[i].IsWeak) {
				continue;
			}

			canSave = false;
			break;
		}

		_canSave = _canSave && canSave;
	}

	private void Awake() {
		// Only the current player's component becomes Current; any other instance deactivates its
		// GameObject.
		if (Player.Active.IsCurrent()) {
			current = this;
			Player.OnBeforeLoad += CancelingPlaying;
		} else {
			gameObject.SetActive(false);
		}
	}

	private void CancelingPlaying(Player _player, bool _isFirstLoad) {
		// The first load of the current player keeps running tutorials.
		if (_isFirstLoad && _player.IsCurrent()) {
			return;
		}

		executeEvents = false;
		
		// Iterating backwards keeps the loop valid if Break removes entries through Stop.
		for (int i = Active.Count - 1; i >= 0; --i) {
			Active[i].Break();
		}

		executeEvents = true;
	}

	public static void Begin(Tutorial _tutorial) {
		Active.Add(_tutorial);
		// The count is raised before OnBegin, so the first play passes 1.
		int count = Current.playCount.Request(_tutorial.SavegameKey, 0) + 1;
		Current.playCount[_tutorial.SavegameKey] = count;
		OnBegin.Execute(_tutorial, count);
	}

	public static void Stop(Tutorial _tutorial) {
		Active.Remove(_tutorial);
		if (executeEvents) {
			// OnEnd gets the stored count unchanged; 0 is passed as the default.
			OnEnd.Execute(_tutorial, Current.playCount.Request(_tutorial.SavegameKey, 0));
		}
	}

	public static bool IsPlaying(Tutorial _tutorial) {
		return Active.Contains(_tutorial);
	}
	
	public static bool IsPlaying(string _savegameTag) {
		return Active.Contains(_tutorial => _tutorial.SavegameKey == _savegameTag);
	}

	public static int PlayCount(Tutorial _tutorial) {
		if (_tutorial == null) {
			return 0;
		}

		return Current.playCount.Request(_tutorial.SavegameKey, 0);
	}

	public static int PlayCount(string _key) {
		if (_key == null) {
			return 0;
		}

		return Current.playCount.Request(_key, 0);
	}

	public static void PlayeCountSet(Tutorial _tutorial, int _count) {
		Current.playCount.Replace(_tutorial.SavegameKey, _count);
	}

	private void Update() {
		OnUpdate.Execute();
	}

	public override JsonObject Serialize() {
		JsonObject json = new JsonObject();

		foreach (KeyValuePair<string, int> parameter in playCount) {
			// Empty keys and counts of 0 or less are not written, so such entries are absent after
			// reloading.
			if (string.IsNullOrEmpty(parameter.Key) || parameter.Value <= 0) {
				continue;
			}

			json.Add(parameter.Key, parameter.Value);
		}

		return json;
	}

	public override void Deserialize(JsonObject _data) {
		playCount.Clear();
		if (_data != null) {
			foreach (KeyValuePair<string, object> parameter in _data) {
				// Each value is cast to int, with 0 passed as the fallback.
				playCount.Add(parameter.Key, parameter.Value.Cast<int>(0));
			}
		}
	}
}
