/*
 * Drop target that opens the sale window for the dropped building.
 */
using Mimenia.SDK.Entities;

public class SaleHousesButton : HousesButton
{
    public override void PointerUp(EntityBase entity)
    {
        UISaleBuilding.Show(entity);
        base.PointerUp(entity);
    }
}
