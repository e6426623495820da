// a condition that may also not matter
public enum TriLogic
{
    Any,
    Yes,
    No
}
