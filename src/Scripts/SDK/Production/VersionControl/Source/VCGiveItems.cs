/*
 * On a version upgrade, grants each pack's items with counts from formulas of player level L,
 * rounded to whole numbers. The current player receives them through a confirm dialog; other
 * players receive them directly and hidden.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.Events;

public class VCGiveItems : VCReactor<VCGiveItems.ItemPack> {
    public StringLocale MessageTitle;

    public StringLocale MessageDescription;
    public StringLocale MessageConfirm;

    protected override void ApplyPack(Player _player, ItemPack _pack) {
        Item[] gotItems = new Item[_pack.Items.Length];
        for (int i = gotItems.Length - 1; i >= 0; i--) {
            ItemFormula formula = _pack.Items[i];
            gotItems[i] = new Item(formula.Item,
                Mathf.RoundToInt((float) formula.Count.Evaluate(new Expression.Arg("L", _player.level))));
        }
        if (_player.IsCurrent()) {
            UIDialog.ShowQueued(MessageTitle, MessageDescription,
                gotItems, new UIDialog.ButtonInfo(MessageConfirm,
                    () => {
                        // Nothing is added until the confirm button runs this callback.
                        _player.Items.AddItems(gotItems, null, StatisticTag.NONE);
                    }, UIDialog.ButtonType.Default, true));
        } else {
            _player.Items.AddItems(gotItems, null, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.Hidden);
        }
    }

    [System.Serializable]
    public class ItemFormula {
        [ItemDataSelector]
        public ItemData Item;

        /// <summary>
        /// Without an edited formula, one item is given.
        /// </summary>
        public Expression Count = new Expression("1");
    }

    [System.Serializable]
    public class ItemPack : VCPackBase {
        [ExpressionArgument("L", 1,"Уровень игрока")]
        public ItemFormula[] Items = new ItemFormula[0];
    }
}
