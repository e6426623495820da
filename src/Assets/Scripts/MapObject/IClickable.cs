/// <summary>
/// Implemented by objects that react to a single tap.
/// </summary>
public interface IClickable
{
    void OnTap();
}
