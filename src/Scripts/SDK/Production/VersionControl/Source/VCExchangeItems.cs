/*
 * On a version upgrade, converts everything a player holds of each listed source item into
 * destination items, with counts from formulas of player level L and converted amount C. The
 * current player receives them when the confirm button of a queued dialog is pressed; other
 * players get them at once, hidden.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.Events;

public class VCExchangeItems : VCReactor<VCExchangeItems.ExchangePack> {
    public StringLocale MessageTitle;

    public StringLocale MessageDescription;
    public StringLocale MessageConfirm;

    protected override void ApplyPack(Player _player, ExchangePack _pack) {
        foreach (ItemExchange item in _pack.Items) {
            int amount = _player.Items.ItemCount(item.SourceType.id);
            // Sources the player lacks are skipped, so no dialog appears for them.
            if (amount <= 0) {
                continue;
            }
            // The whole held amount is removed before rewards are computed, and that amount is
            // passed as C.
            _player.Items.RemoveItem(item.SourceType, amount, null, StatisticTag.NONE);

            Item[] gotItems = new Item[item.DestTypes.Length];
            for (int i = gotItems.Length - 1; i >= 0; i--) {
                VCGiveItems.ItemFormula formula = item.DestTypes[i];
                // A formula such as C*2 with 15 held gives 30; fractional results are rounded to
                // the nearest integer.
                gotItems[i] = new Item(formula.Item,
                    Mathf.RoundToInt((float) formula.Count.Evaluate(new Expression.Arg("L", _player.level),
                         new Expression.Arg("C", amount))));
            }

            if (_player.IsCurrent()) {
                UIDialog.ShowQueued(MessageTitle,
                    MessageDescription.GetText(item.SourceType.name.CapitalLocalize()),
                    gotItems, new UIDialog.ButtonInfo(MessageConfirm,
                        () => {
                            // Nothing is added until the confirm button runs this callback.
                            _player.Items.AddItems(gotItems, null, StatisticTag.NONE);
                        }, UIDialog.ButtonType.Default, true));
            } else {
                _player.Items.AddItems(gotItems, null, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.Hidden);
            }
        }
    }

    [System.Serializable]
    public class ItemExchange {
        [ItemDataSelector]
        public ItemData SourceType;

        public VCGiveItems.ItemFormula[] DestTypes = new VCGiveItems.ItemFormula[0];
    }

    [System.Serializable]
    public class ExchangePack : VCPackBase {
        public ItemExchange[] Items = new ItemExchange[0];
    }
}
