/*
 * The achievements window can open only once the player reaches the manager's appear level.
 * Opening it builds one sorted Info per achievement and fills the pooled list, and shows the total
 * count of claimed levels. Each Info carries ShowAll as its callback, so claiming a reward in any
 * row rebuilds the whole list and the count. A static instance is set in Awake, and OnOpen works
 * through it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK;


public class UIAchievementInterface : WindowBase
{
    private static UIAchievementInterface instance;
    private List<AchievementLine.Info> sortedList;

    private List<Achievement> achievmentsList
    {
        get
        {
            return AchievementManager.Instance.Achivements;
        }
    }

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Text doneCount;

    [SerializeField]
    private PooledScrollPanel achievementsPool;
    
    private void ShowAll()
    {
        // Stops any earlier rebuild so that two coroutines never fill the list together.
        isLoading = true;

        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine());
    }

    private IEnumerator LoadItemCoroutine()
    {
        doneCount.text = string.Empty;

        int done = 0;
        int total = 0;

        sortedList = new List<AchievementLine.Info>(achievmentsList.Count);

        foreach (Achievement achieve in achievmentsList)
        {
            sortedList.Add(new AchievementLine.Info(achieve, ShowAll));
            // Counts claimed levels: every level for a fully claimed achievement, otherwise its
            // current level. Example: one 3-level achievement fully claimed and one at level 1
            // give 4 done of 6 total.
            done += achieve.RewardDone ? achieve.levels.Count : achieve.level;
            total += achieve.levels.Count;
        }

        sortedList.Sort((_l, _r) => Achievement.compare(_l.Achievement, _r.Achievement));
        
        achievementsPool.Set(sortedList, true);

        doneCount.text = done + "/" + total;
        // Waits one frame after filling the list, and only then clears the loading flag.
        yield return null;
        StopAllCoroutines();

        LoadAll();
    }

    private void LoadAll()
    {
        isLoading = false;
    }

    private void CloseWindow()
    {
        Close();
    }

    protected override void Awake()
    {
        instance = this;

        base.Awake();
    }

    public override void OnOpen()
    {
        instance.gameObject.SetActive(true);

        instance.ShowAll();

        // OnClose removes this listener, so each opening adds exactly one.
        closeButton.onClick.AddListener(CloseWindow);
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
    }

    protected override bool TryOpen()
    {
        if (Player.Current.level >= AchievementManager.Instance.AppearLevel)
        {
            return true;
        }
        else
        {
            // Refuses to open below the appear level, and shows that level through SoaringText
            // instead.
            SoaringText.instance.Init(AchievementManager.Instance.AppearLevel, 1);
            return false;
        }
    }
}
