/*
 * Before an upgrade is applied, marks quests complete for the current player when the paired
 * tutorial has been played at least once.
 */
using Mimenia.SDK;

public class VCConvertTutorial : VCReactor<VCConvertTutorial.VersionUpdateInfo> {
    protected override void BeforeApplyPack(Player _player, VersionUpdateInfo _pack) {
        // Play counts come from static Tutorials, not from the player passed in.
        if (!_player.IsCurrent()) {
            return;
        }
        foreach (TutorialTarget tutorialTarget in _pack.Quests) {
            if (Tutorials.PlayCount(tutorialTarget.TutorialKey) > 0) {
                _player.Quests.MakeComplete(tutorialTarget.Quest);
            }
        }
    }

    [System.Serializable]
    public class TutorialTarget {
        public string TutorialKey;
        public  QuestData Quest;
    }

    [System.Serializable]
    public class VersionUpdateInfo : VCPackBase {
        public TutorialTarget[] Quests = new TutorialTarget[1];
    }
}
