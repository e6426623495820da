using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Player;
using UnityEngine;
using UnityEngine.UI;

public class PopulationPanel : WindowBase
{
    
    [SerializeField]
    
    private UIValueSlider progressBar;

    
}
