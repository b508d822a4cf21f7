/// <summary>
/// A yes/no placement verdict alongside three int counts, one per rejection kind.
/// </summary>
public struct PlacementResult
{
    public bool canBePlaced;
    public int outOfGrid;
    public int positionsAlreadyOccupied;
    public int incompatibleConnections;
}
