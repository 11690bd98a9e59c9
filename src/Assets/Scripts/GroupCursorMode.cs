/// <summary>
/// The two looks of the group cursor: plain cursor or gantry.
/// </summary>
public enum GroupCursorMode
{
    cursor,
    gantry
}
