/*
 * Holds serialized references to one tourist row's UI: name and status texts, an avatar, and two
 * task images each paired with a status image.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine.UI;

public class TouristLine : MonoBehaviour
{

    [SerializeField] private Text touristName;
    [SerializeField] private Text touristStatus;
    [SerializeField] private Image touristAvatar;
    [SerializeField] private Image touristTaskFirst;
    [SerializeField] private Image touristTaskFirstStatus;
    [SerializeField] private Image touristTaskSecond;
    [SerializeField] private Image touristTaskSecondStatus;



    public void Init()
    {
       
    }
}
