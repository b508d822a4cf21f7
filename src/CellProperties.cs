using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Full Description of a cell in the grid
/// </summary>
public struct CellProperties
{
    public Vector3Int gridAddress;
    public Vector3 worldPosition;

    /// <summary>
    /// Just refers to the fact that the cell is off limits, 
    /// The world's borders or if any machine occupies it
    /// </summary>
    public bool isFree;
    public bool isBelt;
    public bool toOccupy;

    /// <summary>
    /// If the occupation has been set true to this cell, this is the machine it will hold once is occupied
    /// </summary>
    public MachineBase machineInCell;

    public Dictionary<Vector3, ConnectPointBase> connections;

    public CellInputOutput cellInputOutput;

    public CellProperties(Vector3Int _gridAddress, Vector3 _worldPosition)
    {
        gridAddress = _gridAddress;
        worldPosition = _worldPosition;
        isFree = true;
        isBelt = false;
        toOccupy = false;
        machineInCell = null;
        // Connection points are keyed by their Vector3 position, so floating-point keys must match
        // exactly.
        connections = new Dictionary<Vector3, ConnectPointBase>();
        cellInputOutput = new CellInputOutput();
    }
}
