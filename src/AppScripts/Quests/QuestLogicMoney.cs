/*
 * An objective that asks for money relative to the player's income: it sums, over producers with a
 * recipe for the given currency, the item count of that recipe. The sum and a click count are both
 * scaled by Koef and kept in JSON.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

[Serializable]
public class ObjectiveMoney : Objective
{
    [Tooltip("Коэфициент для расчета необходимого количества денег. 1.0 означает ровно столько, сколько игрок получает дохода со всех своих зданий")]
    public float Koef = 1f;
    [NonSerialized]
    public int Progress;
    public int Required { get; private set; }
    public int ClickCount { get; private set; }

    public void Generate(ItemData _currencyType)
    {
        var eps = Player.Current.Entities.GetEntities<EntityProducer>();
         int i = 0;
        int clickCount = 0;
        foreach (var ep in eps)
        {
            var recipe = ep.jobs.Settings.GetRecipe(_currencyType);
            if (recipe == null) continue;
            i += (int) recipe.Item.Count;
            clickCount += 1;
        }
        Progress = 0;
        // Rounds up to whole hundreds: a sum of 250 with Koef 1 gives 2.5, then 3, so 300.
        Required = Mathf.CeilToInt(i * Koef * 0.01f) * 100;
        // Three producers with a recipe and Koef 0.5 give 1.5, rounded up to 2.
        ClickCount = Mathf.CeilToInt(clickCount * Koef);
    }

    public override JsonObject Serialize()
    {
        var o = base.Serialize();
        o["p"] = Progress;
        o["m"] = Required;
        o["c"] = ClickCount;
        return o;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        Required = _data.Get("m", 0);
        Progress = _data.Get("p", 0);
        // A missing or non-positive click count is recomputed from every producer, whether or not
        // it has a recipe.
        ClickCount = _data.Get("c", -1);
        if (ClickCount <= 0)
        {
            ClickCount = Mathf.CeilToInt(
                Player.Current.Entities.GetEntities<EntityProducer>().Count * Koef
                );
        }
    }
}
