/*
 * Shows a window that asks the player to vote for the game. It offers a vote button that runs the
 * caller's callback and opens the app link, a report button that writes a support email, and a
 * close button. Show is the entry point: it does nothing during a cutscene and otherwise calls
 * LoadData, which opens the window and attaches the vote and report handlers. The window closes
 * itself when a tutorial window opens. OnClose detaches everything that OnOpen and LoadData
 * attached.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Config = Mimenia.SDK.Config;

public class UIVoteInterface : WindowBase
{
    #region Fields

    [SerializeField] private Button closeButton;
    [SerializeField] private Button voteButton;
    [SerializeField] private Button reportButton;

    #endregion

    #region Methods

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(delegate
        {
            Close(false);
        });
        // Subscribes so the window closes when a tutorial opens; OnClose removes the subscription.
        UITutorialInterface.onTutorialOpen += this.OnTutorialOpen;
    }

    private void OnTutorialOpen(WindowBase obj)
    {
        Close(false);
    }

    public override void OnClose()
    {
        UITutorialInterface.onTutorialOpen -= this.OnTutorialOpen;
        // LoadData adds new listeners on every call, so removing them here keeps handlers from
        // stacking up across openings.
        closeButton.onClick.RemoveAllListeners();
        voteButton.onClick.RemoveAllListeners();
        reportButton.onClick.RemoveAllListeners();
    }

    public void LoadData(Action Vote)
    {
        Open();
        // Records that the vote prompt was shown, before the player chooses anything.
        Statistics.VoteRequest();

        reportButton.onClick.AddListener(MakeReport);
        voteButton.onClick.AddListener(delegate
        {
            // The callback runs before the store link opens and before the follow statistic is
            // sent.
            Vote();
            NativeTools.OpenURL(Config.BundleManager.AppLink());

            Statistics.VoteFollow();
            Close(false);
        });
    }

    private void MakeReport()
    {
        // The subject carries the user id, and the body holds two localized lines, the build
        // identity, the IMEI and the string stored under "data_0", all URL-escaped for the mailto
        // link.
        string subject = StringUtils.EscapeURL("help to " + Player.Current.UserId);
        string deviceMem = PlayerPrefs.GetString("data_0");
        string body = StringUtils.EscapeURL(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}",
            Language.Get("report_write"),
            Language.Get("report_not_erase"),
            Config.CurrentBundle.identifier + " v." + Config.CurrentBundle.version + " (" + Config.CurrentBundle.revision + ") - " + Config.CurrentBundle.platform +
            "\n" + Player.Current.IMEI, deviceMem));

        string mailto = "mailto:" + Config.BundleManager.eMail +
                        "?subject=" + subject +
                        "&body=" + body;

        Application.OpenURL(mailto);
    }

    /// <summary>
    /// Показывает окно голосований за игру
    /// </summary>
    public static void Show(Action Vote)
    {
        // The prompt is not shown at all while a cutscene is active.
        if (QuestActions.IsCutsceneActive())
        {
            return;
        }

        GUIManager.Instance.GetWindow<UIVoteInterface>().LoadData(Vote);
    }

    #endregion
}
