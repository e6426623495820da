/// <summary>
/// Whether a floating UI element is placed in world space or in rect space.
/// </summary>
public enum UISpace
{
    WorldSpace,
    RectSpace
}
