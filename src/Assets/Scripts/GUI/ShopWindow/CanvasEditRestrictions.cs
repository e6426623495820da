/// <summary>
/// Holds one GameCamera.Restrictions value made by casting the raw number 64.
/// </summary>
public static class CanvasEditRestrictions
{
    public const GameCamera.Restrictions CanEditBuildingState = (GameCamera.Restrictions)64;
}
