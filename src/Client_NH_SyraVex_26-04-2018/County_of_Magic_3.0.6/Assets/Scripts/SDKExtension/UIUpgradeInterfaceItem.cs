/*
 * Shows one upgrade type's icon and its bonus as a signed percent. By default it previews the
 * bonus at the level the button logic would offer next. With _showCurrentLevel it shows the bonus
 * at the type's current level. Example: a factor of 1.25 gives "+25%", 0.9 gives "-10%", and 1.0
 * gives "0%".
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

using Mimenia.SDK.GUI;

public class UIUpgradeInterfaceItem : GUIItem
{
    [Header("Update Info")]

    public Image Image;
    public Text Text;

    public virtual void Init(ComponentJobQueueData _job, ComponentJobQueue.UpgradeType _type, bool _showCurrentLevel = false)
    {
        var typeLevel = _job.Settings.GetUpgradeLevel(_type);
        int koef;

        if (!_showCurrentLevel)
        {
            var currentLevel = _job.Settings.GetUpgradeLevel();

            // Уровень следующего апгрейда указанного типа
            var typeNextLevel = _job.Settings.GetNextUpgradeLevel(currentLevel, _type);

            if (typeNextLevel < 0)
            {
                typeNextLevel = typeLevel;
            }

            var equalLevels = typeLevel == currentLevel;
            var equalNextLevel = typeLevel == typeNextLevel;

            // Uses the same rule as UIUpgradeInterfaceButton to choose between the next level and
            // the current level.
            koef = Mathf.RoundToInt((_job.Settings.GetUpgradeKoef(equalLevels || !equalNextLevel ? typeNextLevel : typeLevel, _type) - 1f) * 100f);
        }
        else
        {
            koef = Mathf.RoundToInt((_job.Settings.GetUpgradeKoef(typeLevel, _type) - 1f) * 100f);
        }

        Text.text = (koef > 0 ? "+" + koef : koef.ToString()) + "%";
        // The icon list is indexed by the upgrade type's integer value.
        Image.sprite = _job.Owner.UpgradeIcons[(int)_type];
    }
}
