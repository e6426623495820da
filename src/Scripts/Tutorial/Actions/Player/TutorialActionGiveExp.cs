/*
 * Grants experience computed from GiveType. If WaitForAnim is on, completion waits until the
 * counter animation for the experience item ends. A computed amount of zero or less grants nothing
 * and completes at once.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveExp : TutorialAction
{
    public new const string Name = "Player/GiveEXP";

    public enum Type
    {
        ExactValue,
        ToLevel,
        ToNextLevel,
        ToPercentage,
        ToExactValue
    }

    public Type GiveType = Type.ToNextLevel;
    public int GiveExp;
    public int Level = -1;
    public bool WaitForAnim = true;

    protected override void Begin()
    {
        int value = 0;

        switch (GiveType)
        {
            case Type.ToLevel:
                // ToLevel asks for the experience needed to reach Level. ToNextLevel asks the same
                // for the next level.
                value = _PlayerExperience.ExpNeedToLevel(Player.Current, Level);
                break;
            case Type.ToNextLevel:
                value = _PlayerExperience.ExpNeedToLevel(Player.Current);
                break;
            case Type.ToPercentage:
                // ToPercentage treats GiveExp as a percentage of current plus needed experience.
                // For example, with 40 held, 60 still needed and GiveExp 50, the grant is
                // round(100 × 0.5) − 40 = 10.
                value = Mathf.RoundToInt((_PlayerExperience.ExpNeedToLevel(Player.Current) + (int) Player.Current.Items.Experience.Count) * (GiveExp / 100f)) - (int) Player.Current.Items.Experience.Count;
                break;
            case Type.ToExactValue:
                // ToExactValue gives only the shortfall to reach GiveExp. With 70 held and GiveExp
                // 100, the grant is 30.
                value = GiveExp - (int) Player.Current.Items.Experience.Count;
                break;
            default:
                value += GiveExp;
                break;
        }

        if (value > 0)
        {
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, value, null, StatisticTag.QUEST, ProcessMethod.Force, DisplayType.Normal);
        }
        else
        {
            Complete();
            return;
        }
        if (WaitForAnim)
        {
            // End removes this handler, so it lives only as long as the action.
            UIItemCountSlider.OnAnimationEnd += WaitForEnd;
        }
        else
            Complete();
    }

    private void WaitForEnd(Item _i)
    {
        // Animations for other item ids are ignored.
        if (_i.id == ItemDatabase.instance.expId)
            Complete();
    }
    protected override void End()
    {
        if (WaitForAnim)
            UIItemCountSlider.OnAnimationEnd -= WaitForEnd;
    }
}
