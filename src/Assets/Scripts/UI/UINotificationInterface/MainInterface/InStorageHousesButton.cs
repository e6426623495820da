/*
 * Drop target that opens the move-to-storage window for the dropped building.
 */
using Mimenia.SDK.Entities;

public class InStorageHousesButton : HousesButton
{
    public override void PointerUp(EntityBase entity)
    {
        UIMoveBuildingsInStorage.Show(entity);
        base.PointerUp(entity);
    }
}
