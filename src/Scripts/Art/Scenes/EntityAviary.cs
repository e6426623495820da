/*
 * Creates view objects for all yard units, then moves each one to its yard position.
 */
using UnityEngine;

public class EntityAviary : EntityYard
{
    protected override void OnViewEnable()
    {
        foreach (var animal in Units)
        {
            animal.ViewObjectCreate();
        }

        foreach (var animal in Units)
        {
            animal.ViewObjectWorldPosition = GetYardPosition(animal);
        }
    }
}
