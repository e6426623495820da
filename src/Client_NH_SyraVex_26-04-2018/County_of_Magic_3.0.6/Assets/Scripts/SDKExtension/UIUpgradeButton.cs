/*
 * Shows or hides a building's upgrade button, depending on whether its job queue allows upgrades.
 * It also sets the button to open UIUpgradeInterface with an optional parent window to return to.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;

public class UIUpgradeButton : MonoBehaviour
{
    [SerializeField]
    private Button Button;

    [SerializeField]
    private Text Level;

    public void Init(ComponentJobQueueData _job, WindowBase _ownerWindow = null)
    {
        if (!_job.Settings.AllowUpgrades)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        // Clears old listeners first, so calling Init again changes the target job instead of
        // adding a second one.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(() => { GUIManager.Instance.GetWindow<UIUpgradeInterface>().Open(_job.Entity, _ownerWindow); });

        if (Level != null)
        {
            // Shows the next level, which is the number of upgrades done plus one. The label is
            // optional.
            Level.text = (_job.Settings.GetUpgradesDone() + 1).ToString();
        }
    }

    public void Init(EntityBase _entity, WindowBase _ownerWindow = null)
    {
        Init(_entity.GetData<ComponentJobQueueData>(), _ownerWindow);
    }
}
