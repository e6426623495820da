/*
 * Experience bar with a level label, built on UIValueSlider. Setting Value reads the player's
 * current experience and picks a target: a plain animated climb, a fill to the old maximum when
 * the level changed, or a reset through Overval when the bar has overflowed. AnimationFinish
 * chains the level-up case: once the bar is full it sets Value again, which runs Overval to load
 * the new maximum, jump to the new count and raise LevelUpEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using System;

using Mimenia.SDK.Items;

namespace Mimenia.SDK.GUI
{
    public class UIItemCountSlider : UIValueSlider
    {
        public static event Action<Item> OnAnimationEnd;

        [SerializeField]
        private Text levelText;

        private int level;

        /// <summary>
        /// Experience count read at the last Value assignment, kept for the second pass in
        /// AnimationFinish.
        /// </summary>
        private int overval = -1;

        /// <summary>
        /// A negative maxExp makes the current experience the maximum; otherwise the bar restarts
        /// from zero. Requires a ResourceIndicator on this object.
        /// </summary>
        private void Overval()
        {
            maxValue = PlayerExperience.maxExp;
            if (maxValue < 0)
            {
                maxValue = (int)Player.Current.Items.Experience.Count;
            }
            else
                cCount = 0;
            newval = overval;
            if (level != Player.Current.level)
            {
                level = Player.Current.level;
                levelText.text = level.ToString();
                SetWithoutAnimation(newval, maxValue);
                if (PlayerExperience.LevelUpEvent != null)
                    PlayerExperience.LevelUpEvent();
            }
            GetComponent<ResourceIndicator>().FinalPulseAnimation(1);
        }

        public override int Value
        {
            get
            {
                return cCount;
            }
            set
            {
                overval = (int)Player.Current.Items.Experience.Count;
                // Example: max 100, bar at 80, player levels up with 30 experience. Since 30 is at
                // or below both, the bar is below max and the level differs, it animates to 100;
                // AnimationFinish then pins the bar at 100 and sets Value to 30, which now takes
                // the Overval path.
                if (overval <= cCount && overval <= maxValue)
                {
                    // If experience fell without a level change and the bar is below max, newval
                    // keeps its previous target.
                    if (cCount >= maxValue)
                        Overval();
                    else if (level != Player.Current.level)
                        newval = maxValue;
                }
                else if (overval > maxValue)
                    Overval();
                else
                    newval = overval;
                base.Value = newval;
            }
        }

        public void Init()
        {
            newval = (int)Player.Current.Items.Experience.Count;
            int maxVal;
            // Only a positive maxExp is used as the maximum; zero or negative falls back to the
            // current experience, so the bar starts full.
            if (PlayerExperience.maxExp > 0)
            {
                maxVal = PlayerExperience.maxExp;
            }
            else
                maxVal = maxValue = (int)Player.Current.Items.Experience.Count;
            level = Player.Current.level;
            levelText.text = level.ToString();

            SetWithoutAnimation(newval, maxVal);
        }

        protected override void AnimationFinish()
        {
            if (level != Player.Current.level)
            {
                // The bar has just filled to the old maximum; pinning cCount there makes the
                // repeated Value assignment take the Overval branch for the new level.
                cCount = maxValue;                
                Value = overval;
            }
            OnAnimationEnd.Execute(Player.Current.Items.Experience);
            base.AnimationFinish();
        }
    }
}
