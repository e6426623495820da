/// <summary>
/// Implemented by objects that react to a long press.
/// </summary>
public interface IClickChargeable
{
    void OnLongPress();
}
