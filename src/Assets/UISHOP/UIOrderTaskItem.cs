/*
 * Shows one required order item as available/required, colored good or bad, and pops in a check
 * mark when the requirement is met.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;

public class UIOrderTaskItem : ClickableItemPrefab
{
    [SerializeField] private TweenScale checkMarkScaleTweener;
    protected override void Awake()
    {
        base.Awake();

        checkMarkScaleTweener.duration = 0.4f;
        checkMarkScaleTweener.method = UITweener.Method.Linear;
    }

    public void Set(int index, int id, int availableAmount, int requiredAmount, Sprite icon)
    {
        bool valid = availableAmount >= requiredAmount;

        this.myId = id;
        image.sprite = icon;
        countText.text = string.Format("{0}/{1}", availableAmount, requiredAmount);
        countText.color = valid ? GoodColor : BadColor;
        checkMarkScaleTweener.gameObject.SetActive(valid);

        if (valid)
        {
            // Delay grows 0.1 s per index so met entries pop in one after another: index 0 starts
            // at 0.15 s, index 2 at 0.35 s.
            checkMarkScaleTweener.delay = 0.15f + 0.1f*index;
            checkMarkScaleTweener.ResetToBeginning();
            checkMarkScaleTweener.PlayForward();
        }

        showHint = true;
    }

}
