/// <summary>
/// Clickable and clicker layer numbers, and their combined raycast mask.
/// </summary>
public static class LayersManager
{
    public const int clickableLayer = 8;
    public const int clickerLayer = 9;
    public const int clickable = 1 << clickableLayer | 1 << clickerLayer;
}
