/// <summary>
/// Four animation states, declared in the order idle, grow, harvest, ready.
/// </summary>
public enum FarmBarmAnimState
{
    idle,
    grow,
    harvest,
    ready
}
