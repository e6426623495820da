/*
 * Confirmation window for buying a train. Open accepts only an EntityTrain and hands its price to
 * the UINeedItem base with the BUY statistic tag; pressing OK unlocks the train and closes the
 * window.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIBuyTrain : UINeedItem
{

    [SerializeField]
    Text title;
    [SerializeField]
    Text question;

    EntityTrain entityTrain;

    string tittleTag = "buy_train";
    string questionTag = "buy_train_question";

    public override void OnOpen()
    {
        base.OnOpen();
        title.text = tittleTag.Localize();
        question.text = questionTag.Localize();
    }

    public override void OkButtonClick()
    {
        entityTrain.Unlock();
        Close(false);
    }

    public override bool Open(EntityBase _entity)
    {
        entityTrain = _entity as EntityTrain;
        // A non-train entity fails the open before any item is set.
        if (entityTrain == null)
            return false;

        SetItems(ItemLight.AsItems(entityTrain.Price), StatisticTag.BUY, _entity.ViewGameObject);
        return base.Open(_entity);
    }
}
