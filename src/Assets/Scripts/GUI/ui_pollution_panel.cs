/*
 * A window that holds only a serialized slider reference and has no behaviour of its own.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class PopulationPanel : WindowBase
{
    
    [SerializeField]
    
    private UIValueSlider progressBar;

    
}
