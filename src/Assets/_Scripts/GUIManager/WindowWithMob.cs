/*
 * A window whose optional mob object is shown by ShowMob and hidden again when the window closes.
 */
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    public class WindowWithMob : WindowBase
    {
        [SerializeField]
        protected GameObject mob;

        public void ShowMob()
        {
            if (mob != null)
                mob.SetActive(true);
        }

        /// <summary>
        /// Overrides the base close handler without calling it.
        /// </summary>
        public override void OnClose()
        {
            if (mob != null)
                mob.SetActive(false);
        }
    }
}
