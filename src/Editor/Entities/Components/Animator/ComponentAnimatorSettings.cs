/*
 * Holds the animation states for the animator component; the byte indexer returns the first state
 * whose Index matches, or null when none does.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.Entities
{
    public class ComponentAnimatorSettings : ComponentSettingsBase
    {		
        public AnimState? this[byte _index]
        {
            get
            {
                var anim = States.FindIndex(t => t.Index == _index);
                if (anim < 0)
                    return null;

                return States[anim];
            }
        }

        [SettingCategoryGlobal]
        public List<AnimState> States = new List<AnimState>();
    }
}
