/*
 * Window type for the tourist boat with no behavior beyond its base.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Networking;

public class UITouristBoatInterface : WindowBase
{
}
