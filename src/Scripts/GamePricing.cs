/*
 * Turns remaining time and coin amounts into gem prices from designer-set tables. A lookup picks a
 * table row by threshold. The row yields a fixed price or evaluates its expression. Quest or
 * category formulas may then rescale that base price, and subscribed handlers may adjust it by
 * reference. Every static entry point reads the component stored in OnEnable, so an enabled
 * instance must exist before any price is requested. Batches of jobs add up their prices and take
 * a mass discount chosen per category.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

[ExecuteInEditMode]
public class GamePricing : MonoBehaviour
{
    /// <summary>
    /// One table row: Value is the upper bound this row covers, and Price is used unless Expression
    /// is defined.
    /// </summary>
    [Serializable]
    public class ValuePrice
    {
        public int Value;
        public int Price;
        [ExpressionArgument("V", 1, "Выходное значение")]
        [ExpressionArgument("L", 1, "Уровень игрока")]
        public Expression Expression = new Expression(string.Empty);

        /// <summary>
        /// With an expression set, it gets L = current player level and V = the looked-up value,
        /// and the result is rounded to the nearest int.
        /// </summary>
        public int GetFinalPrice(float _value)
        {
            return Expression.IsDefined()
                       ? Mathf.RoundToInt((float)Expression.Evaluate(
                           new Expression.Arg("L", Player.Current.level), new Expression.Arg("V", _value)))
                       : Price;
        }
    }

    static GamePricing instance;

    /// <summary>
    /// Handlers get the price by reference and may overwrite it; with several subscribed, each sees
    /// the value left by the one before.
    /// </summary>
    public delegate void SpeedUpPriceDelegate(ref int _price);

    public static event Action PriceCalculationModified;

    static SpeedUpPriceDelegate coinPriceCalculate;
    static SpeedUpPriceDelegate timePriceCalculate;

    /// <summary>
    /// Custom accessors so that every subscribe or unsubscribe also signals
    /// PriceCalculationModified.
    /// </summary>
    public static event SpeedUpPriceDelegate CoinPriceCalculate
    {
        add
        {
            coinPriceCalculate += value;
            PriceCalculationModified.Execute();
        }
        remove
        {
            coinPriceCalculate -= value;
            PriceCalculationModified.Execute();
        }
    }

    public static event SpeedUpPriceDelegate TimePriceCalculate
    {
        add
        {
            timePriceCalculate += value;
            PriceCalculationModified.Execute();
        }
        remove
        {
            timePriceCalculate -= value;
            PriceCalculationModified.Execute();
        }
    }

    [Tooltip("Преобразование времени в рубины")]
    public List<ValuePrice> TimeToGems = new List<ValuePrice>();
    public Expression[] CategoryFormula = new Expression[0];
    public Expression[] QuestFormula = new Expression[0];

    public Expression MassDiscountDefault = new Expression("0.2");
    public Expression[] CategoryMassDiscount = new Expression[0];

    [Tooltip("Преобразование монет в рубины")]
    public List<ValuePrice> CoinToGems = new List<ValuePrice>();

    /// <summary>
    /// Undefined formulas become null here, so the lookups below can skip them with a null check.
    /// </summary>
    void OnEnable()
    {
        instance = this;
        for (var i = CategoryFormula.Length - 1; i >= 0; i--)
        {
            if (CategoryFormula[i] != null && !CategoryFormula[i].IsDefined())
            {
                CategoryFormula[i] = null;
            }
        }

        for (var i = QuestFormula.Length - 1; i >= 0; i--)
        {
            if (QuestFormula[i] != null && !QuestFormula[i].IsDefined())
            {
                QuestFormula[i] = null;
            }
        }
    }

    /// <summary>
    /// Rows are scanned in list order and the first whose Value is at least _value wins, so rows
    /// need rising Value; e.g. rows 60 and 3600 with _value 100 pick the 3600 row. Values above
    /// every row fall back to the last row, and an empty list or a value of zero or less costs 0.
    /// </summary>
    public static int FindValue(List<ValuePrice> _source, float _value)
    {
        if (_source.Count == 0 || _value <= 0)
        {
            return 0;
        }

        for (var i = 0; i < _source.Count; i++)
        {
            if (_value <= _source[i].Value)
            {
                return _source[i].GetFinalPrice(_value);
            }
        }

        return _source.Last().GetFinalPrice(_value);
    }

    /// <summary>
    /// Remaining time is _endTime minus the SDK clock, so an end time already passed gives 0 before
    /// handlers run.
    /// </summary>
    public static int SpeedUpPrice(long _endTime)
    {
        var price = FindValue(instance.TimeToGems, _endTime - Mimenia.SDK.Tools.Clocks.time);
        if (timePriceCalculate != null)
        {
            timePriceCalculate(ref price);
        }

        return price;
    }

    public static int SpeedUpPrice(long _endTime, QuestType _quest)
    {
        var price = FindValue(instance.TimeToGems, _endTime - Mimenia.SDK.Tools.Clocks.time);
        // Formula arrays are indexed by the enum's byte value and need an entry for each value
        // used; the formula receives the base price as X.
        var formula = instance.QuestFormula[(byte)_quest];
        price = formula == null || !formula.IsDefined()
                    ? price
                    : formula.EvaluateToInt(new Expression.Arg[] { new Expression.Arg("X", price) });

        if (timePriceCalculate != null)
        {
            timePriceCalculate(ref price);
        }

        return price;
    }

    public static int SpeedUpPrice(long _endTime, EntityCategory _category)
    {
        var price = FindValue(instance.TimeToGems, _endTime - Mimenia.SDK.Tools.Clocks.time);
        var formula = instance.CategoryFormula[(byte)_category];
        price = formula == null || !formula.IsDefined()
                    ? price
                    : formula.EvaluateToInt(new Expression.Arg[] { new Expression.Arg("X", price) });

        if (timePriceCalculate != null)
        {
            timePriceCalculate(ref price);
        }

        return price;
    }

    /// <summary>
    /// A null job costs 0; otherwise the queue's current job is priced with the owning entity's
    /// category formula.
    /// </summary>
    public static int SpeedUpPrice(ComponentJobQueueData _job)
    {
        return _job == null ? 0 : SpeedUpPrice(_job.GetCurrentJob(), _job.Entity.EntityDataActual.Category);
    }

    /// <summary>
    /// Sums each job's price, then applies the mass discount: a total of 100 with discount 0.2
    /// gives floor(100 * 0.8) = 80. Totals of 0.1 or less return 0, and a discount above 1 is
    /// clamped to 0 rather than going negative.
    /// </summary>
    public static int SpeedUpPrice(ComponentJobQueueData[] _jobs)
    {
        var final = 0f;
        for (var i = _jobs.Length - 1; i >= 0; i--)
        {
            final += SpeedUpPrice(_jobs[i]);
        }

        return final <= 0.1f ? 0 : Mathf.Max(0, Mathf.FloorToInt(final * (1 - MassSpeedUpDiscount(_jobs))));
    }

    public static int SpeedUpPrice(EntityJob _job, EntityCategory _entity)
    {
        return _job == null ? 0 : SpeedUpPrice(_job.endingTime, _entity);
    }


    public static int CoinPrice(int _coinCount)
    {
        var price = FindValue(instance.CoinToGems, _coinCount);
        if (coinPriceCalculate != null)
        {
            coinPriceCalculate(ref price);
        }

        return price;
    }

    /// <summary>
    /// Takes the category of the last non-null job, scanning from the end; null, empty or all-null
    /// arrays give no discount.
    /// </summary>
    public static float MassSpeedUpDiscount(ComponentJobQueueData[] _jobs)
    {
        if (_jobs == null || _jobs.Length == 0)
        {
            return 0;
        }

        for (var i = _jobs.Length - 1; i >= 0; i--)
        {
            if (_jobs[i] != null)
            {
                return MassSpeedUpDiscount(_jobs, _jobs[i].Entity.EntityDataActual.Category);
            }
        }

        return 0;
    }

    /// <summary>
    /// Uses the category's own formula when defined, else MassDiscountDefault; NUM is the array
    /// length, null entries included. The result is the fraction taken off, not the multiplier.
    /// </summary>
    public static float MassSpeedUpDiscount(ComponentJobQueueData[] _jobs, EntityCategory _category)
    {
        if (_jobs == null)
        {
            return 0;
        }

        var formula = instance.CategoryMassDiscount[(byte)_category];
        return (float)(formula != null && formula.IsDefined() ? formula : instance.MassDiscountDefault).Evaluate(new Expression.Arg("NUM", (double)_jobs.Length));
    }
}
