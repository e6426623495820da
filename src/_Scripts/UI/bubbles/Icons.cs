/// <summary>
/// Icon identifiers, starting with noone at value zero.
/// </summary>
public enum Icons
{
    noone,
    wip,
    area,
    hand,
    handPoint,
    citizen,
    people,
    basket,
    CancelButton
}
