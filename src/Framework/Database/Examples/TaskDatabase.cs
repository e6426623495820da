/*
 * Task database holding quest entries plus per-category settings made of editable formulas. The
 * formulas price tasks, size orders and choose rewards. Each Expression field lists its named
 * arguments with sample values and descriptions. Lookups cast the stored entries to TaskData and
 * filter them by category or by reward item.
 */
using Mimenia.SDK.Quests;
using UnityEngine;
using System;
using System.Collections.Generic;

public class TaskDatabase : Database
{
    /// <summary>
    /// Formula set for one QuestType; nothing here enforces a single entry per category in
    /// Settings.
    /// </summary>
    [Serializable]
    public class CategorySettings
    {
        public QuestType Category;

        /// <summary>
        /// With R=1 and L=1 (1^1.3 is 1), the default price is 50 + 25*(3 + 1) = 150.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskPrice = new Expression("50 + 25*(R*3+L^1.3)");

        /// <summary>
        /// With L=1 the default size is 3 + 0.5*1 = 3.5.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskSize = new Expression("3 + 0.5*(L^0.5)");

        /// <summary>
        /// By default the number of task positions is capped at a constant 4.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskPositionsMax = new Expression("4");


        /// <summary>
        /// By default the count is the item's share of the order's estimated price divided by its
        /// unit price. With the sample values PF=100, S=1, SF=4 and P=10 it gives 100*1/(4*10) =
        /// 2.5.
        /// </summary>
        [ExpressionArgument("SF", 4, "Общее количество места в заказе")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("E", 10, "Опыт текущего товара")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [ExpressionArgument("P", 10, "Цена текущего товара")]
        [ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        public Expression TaskItemCount = new Expression("PF * S / (SF * P)");

        /// <summary>
        /// Starts with empty formula text; per its tooltip, it overrides the estimated unit price.
        /// </summary>
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("E", 10, "Опыт текущего товара")]
        [ExpressionArgument("P", 10, "Цена текущего товара")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
        public Expression TaskPositionPrice = new Expression(string.Empty);

        /// <summary>
        /// Empty by default; per its tooltip, it weights random item selection and setting it can
        /// cause slowdowns.
        /// </summary>
        [ExpressionArgument("W", 1, "Вес товара")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("C", 1, "Количество данного товара на складе")]
        [ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
        [Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
        public Expression TaskWeightFormula = new Expression(string.Empty);

        /// <summary>
        /// Currency rewards for this category, each with its own value formula.
        /// </summary>
        public List<CurrencyReward> CurrencyRewards = new List<CurrencyReward>();

        /// <summary>
        /// With R=1 the default probability is 0.25 + 0.25 = 0.5.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("P", 65, "Общая цена заказа.")]
        [ExpressionArgument("PF", 75, "Расчетная цена заказа.")]
        public Expression ItemDropProbability = new Expression("0.25 + R*0.25");

        /// <summary>
        /// With R=1 the default reward size is 2 + 2 = 4.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        public Expression RewardSize = new Expression("2 + R * 2");

        /// <summary>
        /// One reward position by default.
        /// </summary>
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        public Expression RewardPositionsMax = new Expression("1");

        /// <summary>
        /// By default each rewarded item has a count of 1, whatever the arguments.
        /// </summary>
        [ExpressionArgument("P", 10, "Цена текущего товара")]
        [ExpressionArgument("SF", 4, "Общее количество места в заказе")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("E", 10, "Опыт текущего товара")]
        [ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
        [ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        public Expression RewardItemCount = new Expression("1");

        [ExpressionArgument("P", 10, "Цена текущего товара")]
        [ExpressionArgument("E", 10, "Опыт текущего товара")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
        [Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
        public Expression RewardPositionPrice = new Expression(string.Empty);

        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("C", 1, "Количество данного товара на складе")]
        [ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
        [ExpressionArgument("W", 1, "Вес товара")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
        public Expression RewardWeightFormula = new Expression(string.Empty);
    }

    /// <summary>
    /// One currency item paired with a formula for its value.
    /// </summary>
    [Serializable]
    public class CurrencyReward
    {
        public ItemData Type;
        /// <summary>
        /// The default value is price times count, so P=10 and C=1 give 10.
        /// </summary>
        [ExpressionArgument("C", 1, "Количество текущих товаров")]
        [ExpressionArgument("l", 1, "Уровень товара")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        [ExpressionArgument("P", 10, "Цена текущего товара")]
        [ExpressionArgument("E", 10, "Опыт текущего товара")]
        public Expression PriceFormula = new Expression("P * C");

        public QuestRewardVisibility Visibility = QuestRewardVisibility.Normal;

        /// <summary>
        /// The parameterless constructor keeps the defaults above.
        /// </summary>
        public CurrencyReward()
        {
        }

        /// <summary>
        /// Replaces the default formula with the given text.
        /// </summary>
        public CurrencyReward(ItemData _item, string _expression)
        {
            Type = _item;
            PriceFormula = new Expression(_expression);
        }
    }

    /// <summary>
    /// Per-category formula sets as configured in the inspector.
    /// </summary>
    public List<CategorySettings> Settings = new List<CategorySettings>();

    /// <summary>
    /// Looks up through the base indexer and casts; an entry that is not TaskData throws
    /// InvalidCastException.
    /// </summary>
    public TaskData this[int id] { get { return (TaskData)base[id]; } }

    public List<DatabaseEntry> GetByCategory(QuestType cat)
    {
        // FindAll returns a new list, which is empty when nothing matches.
        return entries.FindAll(e => ((TaskData)e).Category == cat);
    }

    public List<DatabaseEntry> GetByCategory(params QuestType[] cat)
    {
        // Matches any of the given categories; passing no categories returns an empty list.
        return entries.FindAll(e => cat.Contains(((TaskData)e).Category));
    }

    public List<TaskData> GetProducers(ItemData _item)
    {
        List<TaskData> result = new List<TaskData>();
        // The foreach casts every entry to TaskData, so a non-task entry throws; the result keeps
        // database order.
        foreach (TaskData task in entries)
        {
            if (task.RewardList.GetItems().Contains(_item))
                result.Add(task);
        }
        return result;
    }

    /// <summary>
    /// Shared access goes through DataManager rather than through a field of its own.
    /// </summary>
    public static TaskDatabase instance { get { return DataManager.tasks; } }

    public override string GetCategory(byte _index)
    {
        // The byte index is read as a QuestType; a value with no named member prints as its
        // number.
        return ((QuestType)_index).ToString();
    }
}
