/*
 * Adds the game object of the first existing Vehicle that is an instance of VehicleType to the
 * root's UI targets and refreshes camera restrictions; when no vehicle matches, it just completes.
 */
using System;
using Mimenia.SDK.Tutorial;

public class TutorialActionSelectVehicle : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Targets/SelectVehicle";

    [TypeSerialisedFilter(typeof(Vehicle), false)]
    public TypeSerialized VehicleType;

    protected override void Begin()
    {
        var vehicle = Vehicle.Existing.Find(t => VehicleType.Type.IsInstanceOfType(t));

        if (vehicle != null)
        {
            Root.UITargets.Add(vehicle.gameObject);
            GameCamera.UpdateRestrictions();
        }

        Complete();
    }
}
