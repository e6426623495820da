using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The <see cref="LanguageFontSwapper"/> component is responsible for changing the font & size of a <see cref="Text"/> component if supported.
/// </summary>
public sealed class LanguageFontSwapper : LanguageReciever
{
    #region Private Fields

    private bool isSwapped = false;

    /// <summary>
    /// Holders for orignal states. Each target <see cref="Text"/> font and size is stored in order to restore it when
    /// changing languages. This allows the components to be removed without changes.
    /// </summary>
    [SerializeField, HideInInspector]
    private OrignalState[] RevertInfo;

    #endregion

    #region Editor Fields

    /// <summary>
    /// The <see cref="Text"/> components to operate on are selected here.
    /// </summary>
    [SerializeField]
    private Text[] possibleTargets = new Text[0];    

    #endregion

    #region Public Interface

    /// <summary>
    /// At startup any stored revert state for targets is restored.
    /// </summary>
    private void Awake()
    {
        // Undoes any fonts left swapped in saved state, so the next swap starts from the
        // originals.
        if (RevertInfo != null)
        {
            for (int i = RevertInfo.Length - 1; i >= 0; i--)
            {
                RevertInfo[i].DoRevert();
            }
            RevertInfo = null;
        }
        isSwapped = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ChangedLanguage(Language.CurrentLanguage);
    }

    public override void ChangedLanguage(LanguageCode _code)
    {
        // Reverting first keeps sizes from compounding. Otherwise a 1.5 resize would take 20 to 30
        // and then to 45.
        if (isSwapped && RevertInfo != null)
        {
            for (int i = RevertInfo.Length - 1; i >= 0; i--)
            {
                if (RevertInfo[i] != null)
                    RevertInfo[i].DoRevert();
            }
        }


        isSwapped = false;
        var swapInfo = LanguageFontSwapperSettings.GetInfo(_code);

        if (swapInfo == null)
        {
            return;
        }

        isSwapped = true;

        // Snapshots are taken only after the revert and only when none exist or too few exist.
        // Existing ones are kept so originals are never overwritten by swapped values.
        if (RevertInfo == null || RevertInfo.Length < possibleTargets.Length)
        {
            RevertInfo = new OrignalState[possibleTargets.Length];

            for (int i = possibleTargets.Length - 1; i >= 0; i--)
            {
                RevertInfo[i] = new OrignalState(possibleTargets[i]);
            }
        }
 

        for (int i = possibleTargets.Length - 1; i >= 0; i--)
        {
            Text target = possibleTargets[i];

            if (target == null)
            {
                continue;
            }

            // Walks from the end and stops at the first match, so later entries in Swaps take
            // precedence.
            for (int j = swapInfo.Swaps.Length - 1; j >= 0; j--)
            {
                var swap = swapInfo.Swaps[j];
                if(swap.Source == target.font)
                {
                    target.font = swap.Target;

                    // A non-positive resize keeps the size. The cast truncates, so 15 * 1.5
                    // becomes 22.
                    if(swap.fontResize > 0)
                        target.fontSize = (int)(swap.fontResize * target.fontSize);

                    break;//Apply Only One Swap for Segment
                }
            }
        }
    }

    #endregion

    #region Utility Structs

    /// <summary>
    /// A null target records nothing, and reverting it does nothing.
    /// </summary>
    [System.Serializable]
    private class OrignalState
    {
        public Text Target;
        public Font Font;
        public int size;

        public OrignalState(Text _target)
        {
            Target = _target;
            if (_target != null)
            {
                Font = _target.font;
                size = _target.fontSize;
            }
        }

        public void DoRevert()
        {
            if (Target == null)
            {
                return;
            }
            Target.font = Font;
            Target.fontSize = size;
        }
    }
    #endregion
}
