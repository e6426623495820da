/// <summary>
/// Names a training animation; SowFields is its only value.
/// </summary>
public enum TraningAnimationEnum
{
    SowFields
}
