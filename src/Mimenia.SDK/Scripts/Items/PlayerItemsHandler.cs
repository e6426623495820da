/*
 * Callback shapes for item changes: an item id and count, with either a statistic tag or a
 * GameObject, a display type and a first-item flag, optionally with the Player.
 */
using UnityEngine;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Items
{
	public delegate void PlayerItemsHandler(int _id, int _count, StatisticTag _tag);
	public delegate void PlayerItemsHandlerVisual(int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem);
	public delegate void PlayerItemsHandlerVisualGlobal(Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem);
}
