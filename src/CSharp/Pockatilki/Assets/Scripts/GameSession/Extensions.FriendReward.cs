using System.Collections.Generic;

public static partial class Extensions
{
    // the packs whose rewards the current player can already get
    public static List<FriendReward.ItemPack> GetAvailablePacks(this List<FriendReward.ItemPack> _packs)
    {
        var _player = Mimenia.SDK.Player.Current;
        return _packs.FindAll(_pack => _pack.Rewards.TrueForAll(_item => _item.Data != null && _item.Data.CanBeProduced(_player)));
    }
}
