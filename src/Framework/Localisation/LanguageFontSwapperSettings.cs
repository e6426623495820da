/*
 * Keeps per-language font swap tables in a component that also runs in edit mode and survives
 * scene loads; the most recently enabled copy becomes the static instance. GetInfo returns the
 * first table whose language code matches, or null when there is no match or no instance.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LanguageFontSwapperSettings : MonoBehaviour
{
    private static LanguageFontSwapperSettings instance;

    [SerializeField]
    private SwapInfo[] swappers = new SwapInfo[0];

    private void OnEnable()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static SwapInfo[] Swappers
    {
        get { return instance != null ? instance.swappers : null; }
    }

    public static SwapInfo GetInfo(LanguageCode _code)
    {
        if (instance == null)
        {
            return null;
        }

        foreach (SwapInfo info in instance.swappers)
        {
            if (info.Code == _code)
            {
                return info;
            }
        }
        return null;
    }

    [System.Serializable]
    public class SwapInfo
    {
        public LanguageCode Code;
        public SwapTarget[] Swaps = new SwapTarget[1];
    }

    [System.Serializable]
    public class SwapTarget
    {
        public Font Source;
        public Font Target;
        /// <summary>
        /// Values of zero or below leave the text size unchanged when a font is swapped.
        /// </summary>
        public float fontResize = -1f;
    }
}
