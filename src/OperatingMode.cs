/// <summary>
/// Four modes pinned to explicit values 0 to 3, keeping int casts stable.
/// </summary>
public enum OperatingMode
{
    visual = 0,
    moving = 1,
    stopped = 2,
    building = 3
}
