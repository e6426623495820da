/*
 * Switches the displayed player between the local player and a friend loaded by id, tracking the
 * shown one in static state. LoadFriend saves the local player, queues the shown player for
 * unloading, creates a new player and runs its Load coroutine. A one-shot OnBeforeLoad handler
 * unloads the queued players once loading begins. WaitForLoad clears the loading flag and, if the
 * friend failed to load, shows a dialog and calls ReturnHome, which unloads the queue and
 * re-enables Player.Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using RSG;
using UnityEngine;
using UnityEngine.Events;

public class Players : MonoBehaviour {
    static Players Instance;

    static List<Player> playersToUnload = new List<Player>();

    static Player player;
    static bool isLoading = false;

    public static Player ActiveOrLoading {
        get {
            return player;
        }
    }

    void Awake() {
        // A negative sleep timeout is Unity's never-sleep value, keeping the screen on.
        Screen.sleepTimeout = -1;
        Instance = this;
        player = Player.Current;
    }

    public static void LoadFriend(string _id, string name = null) {
        if (isLoading) { return; }

        Player.Current.Save(false, false);

        playersToUnload.Add(player);

        // Removing before adding leaves exactly one subscription even if an earlier one is still
        // attached.
        Player.OnBeforeLoad -= OnBeforeLoad;
        Player.OnBeforeLoad += OnBeforeLoad;
        player = Player.Create();
        player.name = name ?? _id;

        isLoading = true;
        Instance.StartCoroutine(WaitForLoad(player.Load(_id)));
    }

    public static void LoadFriend(SocialManager.SocialData pFriend) {
        LoadFriend(pFriend.FaceBookID, pFriend.name);
    }

    private static void OnBeforeLoad(Player _player, bool _b) {
        Player.OnBeforeLoad -= OnBeforeLoad;
        Unload();
    }

    public static void ReturnHome() {
        if (isLoading || (player != null && player.IsCurrent())) {
            return;
        }
        playersToUnload.Add(player);

        Player.OnBeforeLoad -= OnBeforeLoad;
        Player.OnBeforeLoad += OnBeforeLoad;

        Unload();

        player = Player.Current;
        player.SetEnabled(true);

        isLoading = false;
    }

    private static IEnumerator WaitForLoad(Coroutine _loadingRoutine) {
        yield return _loadingRoutine;
        isLoading = false;

        if (!player.Loaded) {
            string id = player.UserId;
            UIDialog.ShowQueued("Error".Localize(), "friend_missing".Localize(), new[] {
                new UIDialog.ButtonInfo("friend_remind".Localize(),
                    () => {
                        SocialManager.FacebookPostFriendReminder(id);
                    }, UIDialog.ButtonType.Default, false)
            });

            // The local player is taken off the unload list and the failed friend player put on
            // it; clearing player lets ReturnHome pass its IsCurrent check.
            playersToUnload.Remove(Player.Current);
            playersToUnload.Add(player);
            player = null;

            ReturnHome();
        }
    }

    private static void Unload() {
        if (playersToUnload.Count == 0) {
            return;
        }

        foreach (Player pl in playersToUnload) {
            if (pl == null) {
                continue;
            }
            pl.SetEnabled(false);
            // Every queued player is disabled, but the current player's GameObject is kept.
            if (!pl.IsCurrent()) {
                Destroy(pl.gameObject);
            }
        }
        playersToUnload.Clear();
        Player.Current.CallTimeout((Action)GC.Collect, 1f);
    }

    public static void SaveAsJames() {

    }
}
